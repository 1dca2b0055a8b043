/*
 * Steps one particle layer per frame using Particle1556488 records that carry red, green, blue and
 * alpha, horizontal size and rotation. Live particles are aged and moved through keyframes, then
 * either stepped or swap-removed; after that each emitter context releases new particles until the
 * clamped limit is reached. There is no acceleration of any kind, so each particle travels in a
 * straight line along the direction it was emitted with. NextKeyFrame computes per-second deltas
 * that StepParticle adds, and ProcessLifeTime ends each keyframe span by comparing ElapsedTime
 * with the target keyframe's start.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// ParticleSize is the byte size of Particle1556488, the stride used to read records out of
    /// ParticlesData.
    /// </summary>
    public class LayerUpdater1556504 : LayerUpdater
    {
        /// <inheritdoc />
        public override unsafe int ParticleSize => sizeof(Particle1556488);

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
            in Matrix2D transform, Particle1556488 *particle, float delta)
        {
            Vector2D position, emitterOffset = default;

            ref Emitter emitter = ref layer.Emitter;

            // init lifetime
            float percent = 1.0f - random.NextFloat() * 2f;
            // Lifetime is the base value plus a symmetric variance: a draw of 0 adds the whole
            // variance, 0.5 adds none, and 1 subtracts it.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;

            // init key frames
            particle->KeyFrameIndex = 0;
            // Starting at index 0 with zero elapsed time lets the NextKeyFrame call made after
            // emission target keyframe 1.
            particle->ElapsedTime = 0;

            // init emit position
            Vector2D emitterPosition;

            // EmitPosition lies between the current and previous emitter positions by factor
            // delta, which is larger for particles released earlier in the frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPosition);
            Vector2D.Multiply(in emitterPosition, delta, out emitterPosition);
            Vector2D.Add(in emitterContext.Position, in emitterPosition, out particle->EmitPosition);

            // init position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            emitterOffset.X = random.NextFloat();
            position.X += (emitterOffset.X * 2f - 1f) * emitter.PositionVariance.X;
            // The emitter's position relative to the effect origin is added before the transform,
            // so it is rotated and scaled together with the shape point.
            position.X += emitter.EmitterPosition.X - origin.X;

            emitterOffset.Y = random.NextFloat();
            position.Y += (emitterOffset.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position stays an offset from EmitPosition; only the 2×2 part of the transform is
            // applied, with no translation.
            particle->Position.X = (transform.A * position.X) + (transform.B * position.Y);
            particle->Position.Y = (transform.C * position.X) + (transform.D * position.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            percent = 1.0f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * percent), out float cos,
                out float sin);

            // Direction is the transformed unit vector from the varied angle. With no speed factor
            // and no acceleration in this updater, it is the particle's fixed velocity.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // init ColorR
            percent = 1.0f - random.NextFloat() * 2f;
            // Every animated property starts at keyframe 0's value plus variance, so KeyFrames
            // needs at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * percent;

            // init ColorG
            percent = 1.0f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * percent;

            // init ColorB
            percent = 1.0f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * percent;

            // init ColorA
            percent = 1.0f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * percent;

            // init SizeX
            percent = 1.0f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;

            // init Rotate
            percent = 1.0f - random.NextFloat() * 2f;
            // Rotation follows the same pattern as colour: Rotate 30, variance 10 and draw 0.1
            // give percent 0.8 and a starting value of 38.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * percent;
        }

        /// <inheritdoc />
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // The millisecond frame time is converted to seconds, the unit of every lifetime and
            // keyframe time.
            float deltaTime = frameTime * 0.001f;
            float rateOverDelta = 1f / deltaTime;

            layer.ElapsedTime += deltaTime;

            // The buffer stays pinned while raw pointers walk it, across removals and writes into
            // new slots.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle1556488 *particles = (Particle1556488 *)data;
                PhysicsEnvironmentContext *physics = stackalloc PhysicsEnvironmentContext[1];

                physics->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

                // ParticlesCount can shrink inside the loop, so the bound is read again on every
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physics, particles + i, deltaTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // A particle that has no keyframe left is removed by moving the last
                            // live record into slot i; the order of particles is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This takes back the frame's aging so that the repeated
                            // ProcessLifeTime call lands on the same elapsed time, now checked
                            // against the new target keyframe.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // The slot is processed again. After a loopback reset the elapsed time
                        // goes to −deltaTime here and back to 0 on the recheck.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The clamp keeps new particles from being written at or beyond Capacity, even
                // when ParticleLimit is larger or negative before the cast.
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float rate = environment.EmissionRate;

                // EmissionRate is the interval in seconds between emissions, and a rate of zero or
                // less emits nothing.
                if (rate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        // The context clock advances every frame, before the duration and window
                        // checks that may skip emission.
                        float elapsedTime = emitter.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration −1 means emit indefinitely. Once the clock passes Duration, the
                        // context emits no more and its EmitCount stays as it was.
                        if (environment.Duration == -1 || elapsedTime <= environment.Duration)
                        {
                            // With the full 0 to 1 window there is nothing to check. Otherwise, a
                            // LifeTime of 4 with a 0.25 to 0.5 window limits emission to clock
                            // times from 1 to 2 seconds.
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

                            // With EmitCount 0.004, a frame of 0.016 and rate 0.01, count is 0.02.
                            // Two particles are emitted, with leftovers 0.01 and 0, and the stored
                            // remainder is 0.
                            float count = emitter.EmitCount + deltaTime;

                            // The loop stops when less than one interval is left or the live count
                            // reaches the limit.
                            while (count >= rate && layer.ParticlesCount < (uint)limit)
                            {
                                count -= rate;

                                InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount,
                                    count * rateOverDelta);
                                // The result is ignored; ProcessLifeTime and the loop below decide
                                // whether the new particle is kept.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, count);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // Only a kept particle is stepped by its leftover time and
                                // counted. Otherwise the slot stays free and the next emission
                                // overwrites it.
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physics, particles + layer.ParticlesCount,
                                        count);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This branch is reached only when the limit stopped the loop. The
                            // remainder drops the extra intervals, so 0.023 with rate 0.005 keeps
                            // 0.003.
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
        /// Ages the particle and returns true while it is still before the target keyframe's start
        /// time, StartTimePercent × LifeTime. For example, with LifeTime 2 and start 0.75, elapsed
        /// 1.4 is true and elapsed 1.5 is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1556488 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Nothing is prepared for this layer type, since StepParticle here reads no gravity or
        /// context values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext *context)
        {
        }

        /// <summary>
        /// Adds each keyframe delta scaled by the step time to its property, refreshes RenderSizeX,
        /// and moves the particle along Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext *context, Particle1556488 *particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Acceleration stays zero, so Direction never changes and Position grows linearly; a
            // velocity of (5,0) over 0.2 s moves the particle by 1.
            Vector2D acceleration = Vector2D.Zero;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // RenderPosition is rebuilt from EmitPosition and the new offset, so the two never
            // drift apart.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle1556488 *particle)
        {
            // Returns false at the last keyframe unless loopback restarts the particle at keyframe
            // 0 with zero elapsed time. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With at least two keyframes a restart always has keyframe 1 as its target; a
                // lifetime of zero or less would leave no span to animate.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 start = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which properties change toward the next
            // one. Draws happen only for flagged properties, in the fixed order R, G, B, A, size,
            // rotation.
            ParticlesFlags flags = start.UpdateFlags;
            particle->KeyFrameIndex++;

            float rate;
            float percent;
            float value;

            ref KeyFrame2 end = ref keyframes[particle->KeyFrameIndex];

            // rate is one over the seconds left until the target keyframe starts. With alpha 1
            // fading to 0 over 0.5 s, rate is 2 and DeltaColorA is −2, which reaches 0 when the
            // span ends.
            rate = 1.0f / (end.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                value = end.Color.R;
                particle->DeltaColorR = (value + end.ColorVariance.R * percent - particle->ColorR) * rate;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                value = end.Color.G;
                particle->DeltaColorG = (value + end.ColorVariance.G * percent - particle->ColorG) * rate;
            }
            else
            {
                particle->DeltaColorG = 0;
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

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                value = end.Color.A;
                // Alpha gets its own variance draw, so particles sharing a keyframe can end the
                // span at slightly different opacities.
                particle->DeltaColorA = (value + end.ColorVariance.A * percent - particle->ColorA) * rate;
            }
            else
            {
                particle->DeltaColorA = 0;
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

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                percent = 1.0f - random.NextFloat() * 2f;
                // The rotation delta carries Rotate to the target keyframe's rotation plus its
                // variance over exactly the remaining span.
                particle->DeltaRotate = (end.Rotate + end.RotateVariance * percent - particle->Rotate) * rate;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Reaching this point means a new span was set up, and Update may then keep the
            // particle alive.
            return true;
        }
    }
}
