/*
 * Advances one particle layer by one frame. It ages each live particle, moves it through its
 * keyframes and physics, and removes the ones that have finished; it then emits new particles from
 * each emitter context. Particles are Particle1130568 records packed in the pinned ParticlesData
 * buffer, and the first ParticlesCount slots are live. Update drives the flow: InitParticle seeds
 * a record, NextKeyFrame sets per-second deltas toward the next keyframe, ProcessLifeTime tests
 * whether the current keyframe span is still open, and StepParticle applies the deltas plus
 * radial, tangential and gravity acceleration. Only red, blue and horizontal size animate, and
 * nothing scales the initial direction by a speed.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// ParticleSize is the byte size of one Particle1130568, the stride at which Update reads
    /// records out of ParticlesData.
    /// </summary>
    public class LayerUpdater1130712 : LayerUpdater
    {
        /// <inheritdoc />
        public override unsafe int ParticleSize => sizeof(Particle1130568);

        /// <summary>
        /// Initializes a new particle simulation.
        /// </summary>
        /// <param name="random">The random number generator to use to initialize the particle simulation.</param>
        /// <param name="layer">The <see cref="Layer" /> containing the parameters required to simulate the particle.</param>
        /// <param name="emitterContext">The <see cref="EmitterContext" /> containing an internal state of the emitter for this particle.</param>
        /// <param name="origin">The origin of the effect.</param>
        /// <param name="transform">The transformation matrix to apply on effects transform parameters.</param>
        /// <param name="particle">The particle to initialize.</param>
        /// <param name="delta">The factor used to interpolate the emit position between the previous and the current emitter position.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle1130568 *particle, float delta)
        {
            Vector2D position, emitterOffset = default;

            ref Emitter emitter = ref layer.Emitter;

            // init lifetime
            float percent = 1.0f - random.NextFloat() * 2f;
            // percent = 1 − 2·draw, so a draw of 0 adds the full variance, 0.5 adds none and 1
            // subtracts it. For example, LifeTime 2, variance 0.5 and draw 0.25 give percent 0.5
            // and a lifetime of 2.25 seconds. Every varied property below uses the same pattern.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;

            // init key frames
            particle->KeyFrameIndex = 0;
            // Index 0 with zero elapsed time is the state the NextKeyFrame call made right after
            // emission expects, so that its first span targets keyframe 1.
            particle->ElapsedTime = 0;

            // init emit position
            Vector2D emitterPosition;

            // EmitPosition = Position + (PrevPosition − Position)·delta. Delta 0 emits at the
            // current emitter position and delta 1 at the previous one, so particles released
            // earlier in the frame sit nearer where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPosition);
            Vector2D.Multiply(in emitterPosition, delta, out emitterPosition);
            Vector2D.Add(in emitterContext.Position, in emitterPosition, out particle->EmitPosition);

            // init position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            emitterOffset.X = random.NextFloat();
            // The jitter spans ±PositionVariance per axis; a draw of 0.75 with variance 10 adds
            // +5.
            position.X += (emitterOffset.X * 2f - 1f) * emitter.PositionVariance.X;
            // The emitter's own position relative to the effect origin is added before the
            // transform, so this offset is rotated and scaled along with the shape point.
            position.X += emitter.EmitterPosition.X - origin.X;

            emitterOffset.Y = random.NextFloat();
            position.Y += (emitterOffset.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2×2 matrix is applied as X' = A·x + B·y and Y' = C·x + D·y with no translation,
            // because Position stays relative to EmitPosition.
            particle->Position.X = (transform.A * position.X) + (transform.B * position.Y);
            particle->Position.Y = (transform.C * position.X) + (transform.D * position.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            percent = 1.0f - random.NextFloat() * 2f;
            // The angle and its variance are in degrees and are converted before cosine and sine.
            // The unit vector then goes through the same matrix, so the length of Direction comes
            // only from the transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * percent), out float cos,
                out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // init radial acceleration
            percent = 1.0f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * percent;

            // init tangential acceleration
            percent = 1.0f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * percent;

            // init ColorR
            percent = 1.0f - random.NextFloat() * 2f;
            // Starting colour and size come from keyframe 0 plus its variance, which means
            // KeyFrames needs at least one entry; NextKeyFrame then aims these values at keyframe
            // 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * percent;

            // init ColorB
            percent = 1.0f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * percent;

            // init SizeX
            percent = 1.0f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;
        }

        /// <inheritdoc />
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds while all simulation times are in seconds, so 16 ms
            // becomes 0.016.
            float deltaTime = frameTime * 0.001f;
            float rateOverDelta = 1f / deltaTime;

            layer.ElapsedTime += deltaTime;

            // Pinning ParticlesData keeps every pointer below valid for the whole update,
            // including the swap-removal and the writes to new slots.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle1130568 *particles = (Particle1130568 *)data;
                PhysicsEnvironmentContext *physics = stackalloc PhysicsEnvironmentContext[1];

                physics->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

                // The loop bound is re-read on each pass because removals shrink ParticlesCount
                // while the loop runs.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physics, particles + i, deltaTime);
                    }
                    else
                    {
                        // The keyframe span has ended. The particle either moves to its next
                        // keyframe or, when NextKeyFrame refuses, is removed by copying the last
                        // live record into its slot, which does not keep slot order.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the frame's aging so that re-running ProcessLifeTime on
                            // the slot adds deltaTime only once, against the new target. For
                            // example, elapsed 0.5 drops to 0.484 here and returns to 0.5.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Slot i is revisited. It holds either the same particle with a new target
                        // keyframe or the record moved from the end, which has not been aged yet
                        // this frame. A particle that passes several short keyframes keeps looping
                        // here until a span is open.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the number of seconds between emissions, since each new
                // particle consumes rate from the accumulated time; a rate of zero or less turns
                // emission off.
                float rate = environment.EmissionRate;

                if (rate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        float elapsedTime = emitter.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        if (environment.Duration == -1 || elapsedTime <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float min = environment.StartEmitTimePercent * emitter.LifeTime;
                                float max = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < min || emitter.ElapsedTime > max)
                                {
                                    // we are out of the emit range
                                    continue;
                                }
                            }

                            // count is the time left unspent from earlier frames plus this frame's
                            // time. With count 0.016 and rate 0.005, three particles are emitted,
                            // with leftovers 0.011, 0.006 and 0.001 and delta factors 0.6875,
                            // 0.375 and 0.0625.
                            float count = emitter.EmitCount + deltaTime;

                            while (count >= rate && layer.ParticlesCount < (uint)limit)
                            {
                                count -= rate;

                                InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount,
                                    count * rateOverDelta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by the leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, count);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physics, particles + layer.ParticlesCount,
                                        count);
                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop can only exit with count ≥ rate when the particle limit
                            // stopped it. The remainder throws away that backlog, so 0.023 with
                            // rate 0.005 keeps 0.003.
                            if (count >= rate)
                            {
                                count %= rate;
                            }

                            emitter.EmitCount = count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle, then reports whether it is still before the start time of the
        /// keyframe it is heading for. For example, with LifeTime 2 and a target StartTimePercent
        /// of 0.5, elapsed 0.9 returns true and elapsed 1.0 returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1130568 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext *context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Advances a particle by timeInSeconds. It adds the keyframe deltas, adds acceleration to
        /// Direction, and then moves Position by the new Direction. For example, Direction 0,
        /// gravity 10 and a step of 0.1 give Direction 1 and a move of 0.1.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext *context, Particle1130568 *particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D acceleration = Vector2D.Zero;

            // The radial and tangential terms need a direction away from EmitPosition; at exactly
            // zero offset there is none, so only gravity applies.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normalized);

                var tangent = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                acceleration.X = normalized.X + tangent.X;
                acceleration.Y = normalized.Y + tangent.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle1130568 *particle)
        {
            // At the last keyframe the particle ends unless Loopback restarts it at keyframe 0
            // with elapsed time 0. Fewer than two keyframes or a lifetime of zero or less ends it
            // even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 start = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = start.UpdateFlags;
            particle->KeyFrameIndex++;

            float rate;
            float percent;
            float value;

            ref KeyFrame2 end = ref keyframes[particle->KeyFrameIndex];

            // rate is the inverse of the seconds left until the target keyframe. For example,
            // ColorR 0.2 aiming at 1.0 with 0.4 s left gives rate 2.5 and DeltaColorR 2.0, and 0.4
            // s of steps adds exactly 0.8.
            rate = 1.0f / (end.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                value = end.Color.R;
                particle->DeltaColorR = (value + end.ColorVariance.R * percent - particle->ColorR) * rate;
            }
            else
            {
                // A property not flagged by the start keyframe keeps its value for the whole span.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                value = end.Color.B;
                particle->DeltaColorB = (value + end.ColorVariance.B * percent - particle->ColorB) * rate;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (end.Size.X + end.SizeVariance.X * percent - particle->SizeX) * rate;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
