/*
 * Describes a placed widget that names the style it draws with.
 */
namespace Evtero.Resource.Scene.V1
{
	public class WidgetResource : PlaceHolderResource
	{
		public string Style { get; set; }
	}
}
