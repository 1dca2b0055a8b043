/*
 * Describes a placed object that names the particle settings it shows.
 */
namespace Evtero.Resource.Scene.V1
{
	public class ParticlesSceneObjectResource : PlaceHolderResource
	{
		public string ParticlesName { get; set; }
	}
}
