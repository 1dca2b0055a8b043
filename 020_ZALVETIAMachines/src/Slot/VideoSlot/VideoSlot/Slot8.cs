using Evtero.Content;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	/// <summary>
	/// Machine 8's slot, which its plug-in creates. No file holds a class of its own for it, so it is the
	/// common touchable slot of the older video slot, with nothing added.
	/// </summary>
	public class Slot8 : TouchableSlot
	{
		public Slot8(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
			: base(game, commonContentManager, dispatcher)
		{
		}
	}
}
