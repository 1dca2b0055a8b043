/*
 * Describes placed video by name and whether it loops.
 */
namespace Evtero.Resource.Scene.V1
{
	public class VideoSceneObjectResource : PlaceHolderResource
	{
		public string VideoName { get; set; }
		public bool Loop { get; set; }
	}
}
