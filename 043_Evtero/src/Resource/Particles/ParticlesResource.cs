/*
 * Groups particle layers into one resource; the constructor stores the given array reference
 * unchecked.
 */
namespace Evtero.Resource.Particles;

public class ParticlesResource
{
	public readonly ParticleLayerResource[] Layers;

	public ParticlesResource(ParticleLayerResource[] layers)
	{
		Layers = layers;
	}
}
