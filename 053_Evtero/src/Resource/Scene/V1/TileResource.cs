/*
 * Describes a sprite tile that adds horizontal and vertical alignment to the sprite description.
 */
namespace Evtero.Resource.Scene.V1
{
	public class TileResource : SpriteSceneObjectResource
	{
		public Evtero.Renderers.HAlignment HorizontalAlignment { get; set; }
		public Evtero.Renderers.VAlignment VerticalAlignment { get; set; }
	}
}
