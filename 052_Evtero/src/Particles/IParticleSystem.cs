/*
 * Exposes the live particle count and the backing array so that a renderer can read particles
 * without simulating them.
 */
namespace Evtero.Particles
{
    public interface IParticleSystem
    {
        int ParticleCount { get; }

        Particle[] Particles { get; }
    }
}
