/*
 * Simulates particles on the CPU. Step converts the millisecond frame time to seconds, ages and
 * moves every live particle, removes dead ones, and emits new ones at a fixed interval while the
 * duration allows. InitParticle randomises a new particle from the base settings and their
 * variances, and it precomputes per-second deltas so that colour, size and rotation reach their
 * end values when the lifetime runs out. StepParticle integrates one particle and reports whether
 * it is still alive; Step uses that result both to drop particles and to reject new ones. The
 * automatic emission interval is computed only in Begin, so Begin must run again after lifetime or
 * capacity changes.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles
{
    public class ParticleSystem : AbstractParticleSystem
    {
        private readonly Random _random;
        /// <summary>
        /// Seconds accumulated toward the next emission. Step spends whole intervals and carries
        /// the remainder over to the next frame.
        /// </summary>
        private float _emitCount;
        /// <summary>
        /// Seconds since the last Begin, compared with Duration.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// Emission interval in milliseconds, used when EmissionRate is zero.
        /// </summary>
        private float _autoEmissionRate;

        public ParticleSystem(Random random, int particlesCount)
            : base(particlesCount)
        {
            _random = random;
        }

        public override void Begin()
        {
            _elapsedTime = 0.0f;
            _emitCount = 0.0f;
            ParticlesCount = 0;
            if (Particles.Length > 0)
            {
                // Spaces emissions so that particles of average lifetime fill the array.
                // InitParticle draws the lifetime variance from [0,1), so the mean lifetime is
                // LifeTime plus half the variance. For example, LifeTime 2, variance 1 and 100
                // slots give 25 ms per particle. With zero capacity the previous interval is kept.
                _autoEmissionRate = (LifeTime + LifeTimeVariance * 0.5f) / Particles.Length * 1000.0f;
            }
        }

        public override void Step(float frameTime)
        {
            // Callers pass milliseconds, while every simulation value is per second.
            var currentFrameTime = (frameTime * 0.001f);
            _elapsedTime += currentFrameTime;
            for (var index = 0; index < ParticlesCount; index++)
            {
                if (!StepParticle(ref Particles[index], currentFrameTime))
                {
                    // The last live particle replaces the dead one, and the index steps back so
                    // the moved particle is updated in this same frame; particle order is
                    // therefore not preserved.
                    Particles[index] = Particles[ParticlesCount - 1];
                    ParticlesCount--;
                    index--;
                }
            }

            // With Duration at -1, emission never stops. Otherwise it stops once the elapsed
            // seconds reach Duration, while existing particles keep stepping until they die.
            if (Duration == -1.0f || _elapsedTime < Duration)
            {
                _emitCount += currentFrameTime;
                // EmissionRate is treated as the interval in milliseconds between particles, not
                // as a count; it is converted to seconds to match _emitCount.
                var emitRate = (EmissionRate != 0.0f ? EmissionRate : _autoEmissionRate) * 0.001f;
                if (emitRate > 0.0f)
                {
                    while (_emitCount >= emitRate && ParticlesCount < Particles.Length)
                    {
                        _emitCount -= emitRate;
                        InitParticle(ref Particles[ParticlesCount]);
                        // The new particle is advanced by the time left over after its emission,
                        // so particles emitted in one frame are staggered rather than stacked. For
                        // example, 60 ms with a 25 ms interval emits two particles, stepped by 35
                        // ms and 10 ms. If the leftover exceeds a particle's lifetime, it is not
                        // counted and its slot is reused.
                        if (StepParticle(ref Particles[ParticlesCount], _emitCount))
                        {
                            ParticlesCount++;
                        }
                    }
                }

                // Time is still owed here only when the array filled up. The remainder is cut
                // below one interval so that the backlog does not burst out once slots free up.
                if (_emitCount >= emitRate)
                {
                    _emitCount %= emitRate;
                }
            }
        }

        /// <summary>
        /// Returns false once the remaining lifetime drops below zero, leaving the rest of the
        /// particle untouched. Otherwise it first adds the accelerations to the velocity in
        /// Direction, then moves the particle by the updated velocity.
        /// </summary>
        protected bool StepParticle(ref Particle particle, float timeInSeconds)
        {
            particle.LifeTime -= timeInSeconds;

            if (particle.LifeTime >= 0.0f)
            {
                var radial = Vector2D.Zero;
                // Radial acceleration points along the offset from the emit position. At the emit
                // point itself there is no direction, so both the radial and the tangential terms
                // stay zero.
                if (particle.Position.X != 0.0f || particle.Position.Y != 0.0f)
                {
                    Vector2D.Normalize(in particle.Position, out radial);
                }
                // Perpendicular to the radial direction, so tangential acceleration swirls
                // particles around the emit position.
                var tangential = new Vector2D(radial.Y, -radial.X);
                Vector2D.Multiply(in radial, particle.RadialAccel, out radial);
                Vector2D.Multiply(in tangential, particle.TangentialAccel, out tangential);

                var effect = default(Vector2D);
                Vector2D.Add(in tangential, in radial, out effect);
                Vector2D.Add(in Gravity, in effect, out effect);
                Vector2D.Multiply(in effect, timeInSeconds, out effect);
                Vector2D.Add(in particle.Direction, in effect, out particle.Direction);

                Vector2D.Multiply(in particle.Direction, timeInSeconds, out effect);
                Vector2D.Add(in particle.Position, in effect, out particle.Position);

                var deltaColor = default(ColorF);
                ColorF.Multiply(in particle.DeltaColor, timeInSeconds, out deltaColor);
                ColorF.Add(in particle.Color, in deltaColor, out particle.Color);

                particle.Rotate += particle.DeltaRotate * timeInSeconds;

                particle.Size += particle.DeltaSize * timeInSeconds;

                particle.Frame += timeInSeconds * particle.FrameSpeed;

                return true;
            }
            return false;
        }

        protected void InitParticle(ref Particle particle)
        {
            // Each deltaFaktor is a fresh draw in (-1, 1], so a variance spreads a value evenly on
            // both sides of its base.
            var deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            // EmitPosition is fixed in world space at emission. Position starts at zero and holds
            // only the offset travelled since, which the renderer adds back.
            particle.EmitPosition.X = PositionVariance.X * deltaFaktor + EmitterPosition.X + WorldEmitterPosition.X;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            particle.EmitPosition.Y = PositionVariance.Y * deltaFaktor + EmitterPosition.Y + WorldEmitterPosition.Y;

            particle.Position = Vector2D.Zero;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            MathHelper.CosSin(
                MathHelper.ToRadians(Angle + AngleVariance * deltaFaktor),
                out particle.Direction.X,
                out particle.Direction.Y);

            // The world transform is applied to the direction before the speed scaling.
            Matrix2D.Multiply(in WorldEmitterTransform, in particle.Direction, out particle.Direction);

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            Vector2D.Multiply(in particle.Direction, Speed + SpeedVariance * deltaFaktor, out particle.Direction);

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            particle.RadialAccel = RadialAccel + RadialAccelVariance * deltaFaktor;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            particle.TangentialAccel = TangentialAccel + TangentialAccelVariance * deltaFaktor;

            // Unlike the other settings, the lifetime variance only adds, giving a lifetime in
            // [LifeTime, LifeTime + variance).
            particle.LifeTime = LifeTime + LifeTimeVariance * (float)_random.NextDouble();

            var colorDelta =
                new ColorF(
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f);

            var startColor = default(ColorF);
            ColorF.Multiply(in StartColorVariance, in colorDelta, out startColor);
            ColorF.Add(in startColor, in StartColor, out startColor);

            colorDelta =
                new ColorF(
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f,
                    1.0f - (float)_random.NextDouble() * 2.0f);

            var endColor = default(ColorF);
            ColorF.Multiply(in EndColorVariance, in colorDelta, out endColor);
            ColorF.Add(in endColor, in EndColor, out endColor);
            ColorF.Sub(in endColor, in startColor, out endColor);
            // Deltas are per second, so after the particle's lifetime of stepping its colour
            // reaches the randomised end colour. The same holds for size and rotation below.
            ColorF.Divide(in endColor, particle.LifeTime, out particle.DeltaColor);
            particle.Color = startColor;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            var startSize = StartSize + StartSizeVariance * deltaFaktor;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            var endSize = EndSize + EndSizeVariance * deltaFaktor;

            particle.Size = startSize;
            particle.DeltaSize = (endSize - startSize) / particle.LifeTime;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            var startRotate = StartRotate + StartRotateVariance * deltaFaktor;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            var endRotate = EndRotate + EndRotateVariance * deltaFaktor;

            particle.Rotate = startRotate;
            particle.DeltaRotate = (endRotate - startRotate) / particle.LifeTime;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            particle.Frame = StartFrame + StartFrameVariance * deltaFaktor;

            deltaFaktor = 1.0f - (float)_random.NextDouble() * 2.0f;
            particle.FrameSpeed = FrameSpeed + FrameSpeedVariance * deltaFaktor;
        }
    }
}
