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

        /// <summary>
        /// The entry point. Updaters generated before the scale argument override one of the
        /// shorter forms instead, which this one falls back to.
        /// </summary>
        public virtual void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
            => Update(layer, random, in origin, in transform, frameTime);

        public virtual void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
            => Update(layer, random, origin, transform, frameTime);

        public virtual void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime)
            => throw new System.NotSupportedException(GetType().Name + " overrides no Update.");
    }
}
