/*
 * Describes placed text: its font by name, the string, clipping, where its dimensions come from,
 * and its horizontal and vertical alignment.
 */
namespace Evtero.Resource.Scene.V1
{
	public class TextSceneObjectResource : PlaceHolderResource
	{
		public string FontName { get; set; }
		public string Text { get; set; }
		public bool Clip { get; set; }
		public Evtero.Renderers.StretchMode DimensionSource { get; set; }
		public Evtero.Renderers.HAlignment HorizontalAlignment { get; set; }
		public Evtero.Renderers.VAlignment VerticalAlignment { get; set; }
	}
}
