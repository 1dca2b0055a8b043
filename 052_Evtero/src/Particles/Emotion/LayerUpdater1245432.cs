/*
 * Advances one layer of particles per frame and emits new ones. Each particle has a position, a
 * velocity and ColorB, ColorA and SizeX values that change between keyframes. Update first ages
 * every live particle with ProcessLifeTime and then moves it to its next keyframe segment with
 * NextKeyFrame, or removes it. It integrates the survivors with StepParticle, using gravity
 * prepared by TransformPhysicsParameters. It then lets each emitter context spawn particles from
 * accumulated time: InitParticle builds each one, which is then caught up by its leftover time
 * within the frame. Within a segment, values change linearly: NextKeyFrame computes per-second
 * rates and StepParticle applies them.
 */
using Evtero.Utils;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

#pragma warning disable CS0809, CS0169

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1245432 : LayerUpdater
    {
        public unsafe override int ParticleSize => sizeof(Particle1245256);

        /// <summary>
        /// Fills a fresh particle slot from the emitter settings and keyframe 0. delta is the
        /// leftover time divided by the frame time, which is the share of this frame since the
        /// particle's birth. It places the particle between the emitter's current and previous
        /// positions. The random values are drawn in a fixed order, so reordering the draws changes
        /// every particle a given seed produces.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1245256* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitOffset = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta. With PrevPosition
            // (0,0), Position (10,0) and delta 0.25, the particle starts at (7.5,0). Particles
            // born earlier in the frame therefore sit nearer where the emitter was, so a moving
            // emitter spreads its output along its path instead of bunching it at one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
            Vector2D.Multiply(in emitOffset, delta, out emitOffset);
            Vector2D.Add(in emitterContext.Position, in emitOffset, out particle->EmitPosition);
            // The local offset is the emitter shape's sample plus a per-axis jitter of up to
            // PositionVariance, shifted by the emitter's offset from origin. It stays relative to
            // EmitPosition, which is added back only for RenderPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);
            rnd = random.NextFloat();
            position.X += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            position.Y += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s. invTimeInSeconds later turns
            // each new particle's leftover time into the share of the frame that InitParticle
            // interpolates with.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle1245256* particles = (Particle1245256*)particlesData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Swap-remove: the last particle is copied into slot i and the count
                            // shrinks. Order is not kept, but a removal costs one copy. If i was
                            // the last slot, it copies onto itself and the loop then ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame was already added to ElapsedTime, and the repeat of
                            // ProcessLifeTime for this slot adds it again, so subtracting it here
                            // keeps the total right. After a loopback, NextKeyFrame set
                            // ElapsedTime to 0, so it goes to -timeInSeconds and then back to 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Both branches revisit slot i. It now holds either the moved-in particle,
                        // which has not been processed this frame, or the same particle on its
                        // next segment, whose end may also have been passed.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context emits with no time limit; otherwise
                        // it stops once its elapsed time passes Duration. A skipped context keeps
                        // its EmitCount unchanged, so skipped time builds no backlog.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime =
                                emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime =
                                emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries leftover time from earlier frames, and emissionRate is
                        // the time between particles. With EmitCount 0.002, a 0.016 s frame and
                        // rate 0.005, emittedTime is 0.018. The loop emits three particles with
                        // leftovers 0.013, 0.008 and 0.003, the first being the oldest, and 0.003
                        // is kept.
                        float emittedTime = emitterContext.EmitCount + timeInSeconds;
                        while (emittedTime >= emissionRate &&
                               layer.ParticlesCount < particleLimit)
                        {
                            emittedTime -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emittedTime * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emittedTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emittedTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped the loop. The backlog is
                        // cut below one interval so it does not burst out in later frames: 0.018
                        // with rate 0.005 becomes 0.003.
                        if (emittedTime >= emissionRate)
                        {
                            emittedTime %= emissionRate;
                        }

                        emitterContext.EmitCount = emittedTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age. Returns true while the age is below the start time of
        /// the keyframe at KeyFrameIndex, which is the keyframe the particle is heading to. That
        /// start time is the keyframe's StartTimePercent times the particle's own LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1245256* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1245256* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D radialVector = new Vector2D();
            // Radial and tangential acceleration need a direction away from the emit point, which
            // a zero offset lacks. A particle sitting exactly on that point gets only gravity.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out radialVector);
                Vector2D tangentialVector = new Vector2D(radialVector.Y, -radialVector.X);
                radialVector.X *= particle->RadialAccel;
                radialVector.Y *= particle->RadialAccel;
                tangentialVector.X *= particle->TangentialAccel;
                tangentialVector.Y *= particle->TangentialAccel;
                radialVector.X = radialVector.X + tangentialVector.X;
                radialVector.Y = radialVector.Y + tangentialVector.Y;
            }
            radialVector.X = radialVector.X + context->Gravity.X;
            radialVector.Y = radialVector.Y + context->Gravity.Y;

            particle->Direction.X += radialVector.X * timeInSeconds;
            particle->Direction.Y += radialVector.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle onto its next keyframe segment, and returns false when there is none.
        /// The flags of the keyframe being left choose which values change during the segment. Each
        /// chosen value gets a rate that brings it to the next keyframe's value, plus a random
        /// share of its variance, exactly when that keyframe starts.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1245256* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags particlesFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            // Time left in the segment is the target keyframe's start minus the particle's current
            // age. Example: a target start of 0.5 in a 2 s life is 1 s, and an age of 0.2 s leaves
            // 0.8 s. Moving ColorB from 0.2 to 1.0 then gives a rate of 1.0 per second.
            float invTimeLeft = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd;
            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.B;
                particle->DeltaColorB = ((value + keyFrame.ColorVariance.B * rnd) - particle->ColorB) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.A;
                particle->DeltaColorA = ((value + keyFrame.ColorVariance.A * rnd) - particle->ColorA) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                particle->DeltaSizeX = ((keyFrame.Size.X + keyFrame.SizeVariance.X * rnd) - particle->SizeX) * invTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }
}
