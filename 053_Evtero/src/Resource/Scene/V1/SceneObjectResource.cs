/*
 * Base of the scene object descriptions, carrying only a string Id.
 */
namespace Evtero.Resource.Scene.V1
{
	public class SceneObjectResource
	{
		public string Id { get; set; }
	}
}
