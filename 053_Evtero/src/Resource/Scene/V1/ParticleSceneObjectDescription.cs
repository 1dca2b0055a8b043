/*
 * Placement description that adds only the name of a particle system, under the key particles.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class ParticleSceneObjectDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "particles")]
        public string ParticlesName;
    }
}
