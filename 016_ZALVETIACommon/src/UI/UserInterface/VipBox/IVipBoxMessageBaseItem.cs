/*
 * Declares a message item exposing a layout group and a multiline text node.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
	public interface IVipBoxMessageBaseItem
	{
		LinearLayoutGroupNode Blob { get; }
		MultilineBitmapTextNode OutputText { get; }
	}
}
