/*
 * Advances one particle layer each frame, tracking red, green and blue colour channels, a
 * horizontal size and an animation frame. Every particle falls under a directional gravity.
 * TransformPhysicsParameters works out the gravity once per Update into a shared context. Update
 * then steps the live particles in the packed ParticlesData buffer, moves a particle to its next
 * keyframe when a segment ends and removes it when none is left. Each emitter context then turns
 * its accumulated seconds into new particles at the buffer's end. A new particle passes through
 * InitParticle, NextKeyFrame and ProcessLifeTime in that order, and through StepParticle only when
 * it is kept.
 */
using Evtero.Utils;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5357752 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle; Update treats ParticlesData as a packed array of this struct.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5357576);

        /// <summary>
        /// Sets up a new particle at keyframe 0. Every variance uses a draw r as 1 - 2r, so r = 0.5
        /// gives 0 and the base value exactly. delta is the fraction of the frame that passed after
        /// emission. layer.KeyFrames must hold at least one entry, because index 0 is read.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5357576* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float t = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            // Calculate the real emit position (lerped with delta)
            Vector2D emitPosition, tmp;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: emitter moving
            // from (0, 0) last frame to (10, 0) now, with delta 0.3, emits at (7, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);
            // Calculate the position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out tmp);
            emitPosition.X = random.NextFloat();
            tmp.X += (emitPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            tmp.X += emitter.EmitterPosition.X - origin.X;
            emitPosition.Y = random.NextFloat();
            tmp.Y += (emitPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            tmp.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the offset is passed through the 2x2 transform [A B; C D]; EmitPosition is used
            // as it is.
            particle->Position.X = transform.A * tmp.X + transform.B * tmp.Y;
            particle->Position.Y = transform.C * tmp.X + transform.D * tmp.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Calculate the direction
            t = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The direction turns with the same transform and is then scaled
            // by the random speed, giving a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            t = 1.0f - random.NextFloat() * 2.0f;
            float velocity = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;
            // Calculate original color
            t = 1.0f - random.NextFloat() * 2.0f;
            // Each channel gets its own draw from keyframe 0's colour and variance, so the three
            // channels vary independently.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;
            // Calculate original size
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            // Calculate original frame
            t = 1.0f - random.NextFloat() * 2.0f;
            // The frame and frame speed start random; NextKeyFrame may replace FrameSpeed with an
            // interpolation rate.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;
            // Calculate the frame velocity
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // Convert the frameTime from milliseconds to seconds
            float timeInSeconds = frameTime * 0.001f;
            // Converts a new particle's leftover seconds into a fraction of this frame for
            // InitParticle.
            float invtimeInSeconds = 1.0f / timeInSeconds;
            // Increase the layer total elapsed time
            layer.ElapsedTime += timeInSeconds;

            // Pins the array so the pointer stays valid for the rest of Update.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle5357576* buffer = (Particle5357576*)pParticlesData;

                // Calculate the physic parameters
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is computed once here, before any StepParticle call, so every particle
                // this frame, old or new, uses the same value.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);
                // Step particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // When a segment ends, the particle moves to the next keyframe and the same
                    // slot runs again, with this frame's time taken back first so it is added once.
                    if (ProcessLifeTime(&buffer[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[i]))
                        {
                            layer.ParticlesCount--;
                            // The last particle takes the freed slot, so buffer order is not kept;
                            // the retry then processes that moved particle.
                            buffer[i] = buffer[layer.ParticlesCount];
                        }
                        else
                        {
                            // Example: LifeTime 4 and target percent 0.25 put the target at 1.0 s.
                            // At 0.995 s a 0.01 s frame reaches 1.005, so the keyframe changes,
                            // the time goes back to 0.995 here, and the retry adds the 0.01 again.
                            // After a loopback this gives -0.01, which the retry returns to 0.
                            buffer[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }
                // Emit the new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // Emission is capped at the smaller of ParticleLimit and Capacity; a negative
                // ParticleLimit turns into a huge uint, so Capacity applies then.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // EmissionRate means seconds per particle. Zero or less stops only emission, since
                // existing particles were stepped above.
                if (emissionRate <= 0.0f)
                {
                    return;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0)
                    {
                        continue;
                    }
                    // Check the total elapsed time
                    if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                    {
                        // Duration -1 means no time limit. A context skipped here or by the checks
                        // around it keeps its EmitCount unchanged.
                        continue;
                    }
                    // Check the emit time
                    if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                    {
                        // The window is measured against the context's LifeTime: LifeTime 10 with
                        // percents 0.2 and 0.4 emits only between 2 s and 4 s.
                        float startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
                        {
                            continue;
                        }
                    }

                    // Seconds carried from earlier frames plus this frame. Example: rate 0.004,
                    // carried 0.001 and a 0.01 s frame give 0.011; two particles come out with
                    // 0.007 and 0.003 left, and 0.003 is stored.
                    float countOfEmits = emitterContext.EmitCount + timeInSeconds;
                    while (countOfEmits >= emissionRate && layer.ParticlesCount < particleLimit)
                    {
                        countOfEmits -= emissionRate;
                        // Init a new particle
                        InitParticle(random, layer, ref emitterContext, origin, transform, &buffer[layer.ParticlesCount], countOfEmits * invtimeInSeconds);
                        // Moves the new particle from keyframe 0 to 1 and sets its colour, size
                        // and frame rates.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, countOfEmits);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            // Step the partiicle
                            StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[layer.ParticlesCount], countOfEmits);
                            // A particle that is not kept is not counted, and its slot is
                            // overwritten by the next emission.
                            layer.ParticlesCount++;
                        }
                    }

                    if (countOfEmits >= emissionRate)
                    {
                        // Only the particle limit can stop the loop with time still at or above
                        // the rate; the modulo keeps just the part below one interval, so 0.011 %
                        // 0.004 leaves 0.003 rather than a backlog.
                        countOfEmits %= emissionRate;
                    }

                    emitterContext.EmitCount = countOfEmits;
                }
            }
        }

        /// <summary>
        /// The segment's end is the target keyframe's StartTimePercent times the particle's
        /// LifeTime, in seconds since the particle started; returns true while the particle is
        /// short of it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5357576* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Scale 'Directional gravity (x, y)'
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5357576* particle, float timeInSeconds)
        {
            // Each channel and the size change linearly at NextKeyFrame's rates; Frame advances at
            // FrameSpeed.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // Step velocity
            Vector2D acceleration = Vector2D.Zero;
            // Gravity is the only acceleration. Example: context Gravity (0, 98) over a 0.016 s
            // step adds 1.568 to Direction.Y.
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // Step position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // RenderPosition is the emit point plus the current offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Advances to the next keyframe and sets per-second rates that bring each flagged property
        /// to the target value plus variance exactly at the target time. The flags are read from
        /// the keyframe being left. Returns false when the particle has to be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5357576* particle)
        {
            // The last keyframe ends the particle unless Loopback is on and it has a lifetime.
            // Fewer than two keyframes end it too.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    // Loopback goes back to keyframe 0 with zero time but keeps the current
                    // colours, size and frame, so the new cycle starts from them.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 start = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = start.UpdateFlags;
            particle->KeyFrameIndex++;

            float t, variance, targetColor;
            ref KeyFrame2 target = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left before the target. Example: target at 2.0 s and
            // elapsed 1.5 s give t = 2, so ColorR going from 0.2 to 1.0 gets DeltaColorR 1.6 per
            // second and arrives after 0.5 s.
            t = 1.0f / (target.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                targetColor = target.Color.R;
                particle->DeltaColorR = (targetColor + target.ColorVariance.R * variance - particle->ColorR) * t;
            }
            else
            {
                // An unflagged channel keeps its value through this segment.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                targetColor = target.Color.G;
                particle->DeltaColorG = (targetColor + target.ColorVariance.G * variance - particle->ColorG) * t;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                targetColor = target.Color.B;
                particle->DeltaColorB = (targetColor + target.ColorVariance.B * variance - particle->ColorB) * t;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (target.Size.X + target.SizeVariance.X * variance - particle->SizeX) * t;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // A single draw serves both branches: as the target frame variance when Frame is
            // flagged, or otherwise as a new random emitter frame speed.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (target.Frame + target.FrameVariance * variance - particle->Frame) * t;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
