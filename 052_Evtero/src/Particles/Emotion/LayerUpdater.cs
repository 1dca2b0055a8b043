using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updaters choose the particle byte layout; ParticleSize sets the buffer size per particle
    /// slot.
    /// </summary>
    public abstract class LayerUpdater
    {
        public abstract int ParticleSize { get; }

        public abstract void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime);
    }
}
