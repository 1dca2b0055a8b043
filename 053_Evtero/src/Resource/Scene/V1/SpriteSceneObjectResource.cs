/*
 * Describes a placed sprite by name and frame index; the nine-patch description adds nothing to
 * it.
 */
namespace Evtero.Resource.Scene.V1
{
	public class SpriteSceneObjectResource : PlaceHolderResource
	{
		public string SpriteName { get; set; }
		public int Frame { get; set; }
	}
	public class NinePatchResource : SpriteSceneObjectResource
	{
	}
}
