/*
 * Advances one particle layer each frame, tracking a horizontal size and an animation frame. Each
 * particle also carries its own radial and tangential acceleration, measured from its emit point.
 * Update first steps the live particles in the packed ParticlesData buffer, moving a particle to
 * its next keyframe when a segment ends and removing it when none is left. It then lets each
 * emitter context turn its accumulated seconds into new particles at the end of the buffer. A new
 * particle goes through InitParticle, NextKeyFrame and ProcessLifeTime in that order, and through
 * StepParticle only if it is kept; all of them change the particle in place through a pointer.
 */
using Evtero.Utils;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5243000 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle; Update reads ParticlesData as a packed array of this struct.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5242952);

        /// <summary>
        /// Prepares a new particle at keyframe 0. A draw r becomes 1 - 2r for every variance, so r
        /// = 0.75 gives -0.5, and Speed 100 with SpeedVariance 20 then gives 90. delta is the share
        /// of this frame that has passed since the particle's emission. layer.KeyFrames needs at
        /// least one entry, because index 0 is read.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242952* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float t = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            // Calculate the real emit position (lerped with delta)
            Vector2D emitPosition, tmp;
            // Interpolates back along the emitter's path: EmitPosition = Position + (PrevPosition
            // - Position) * delta, so delta 0.5 places it halfway between this frame's and last
            // frame's emitter positions.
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
            // The 2x2 transform [A B; C D] rotates and scales only this offset, so it also sets
            // where radial acceleration points from.
            particle->Position.X = transform.A * tmp.X + transform.B * tmp.Y;
            particle->Position.Y = transform.C * tmp.X + transform.D * tmp.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Calculate the direction
            t = 1.0f - random.NextFloat() * 2.0f;
            // Angle in degrees, rotated by the same transform and scaled by the random speed, so
            // Direction is a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            t = 1.0f - random.NextFloat() * 2.0f;
            float velocity = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;
            // Calculate the accel
            t = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential accelerations are drawn once per particle and used unchanged
            // by every StepParticle call.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;
            // Calculate original size
            t = 1.0f - random.NextFloat() * 2.0f;
            // The starting size and frame come from keyframe 0 plus variance; FrameSpeed is the
            // emitter's random rate until NextKeyFrame replaces it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            // Calculate original frame
            t = 1.0f - random.NextFloat() * 2.0f;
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
            // Converts a leftover time in seconds into a fraction of this frame for InitParticle.
            float invtimeInSeconds = 1.0f / timeInSeconds;
            // Increase the layer total elapsed time
            layer.ElapsedTime += timeInSeconds;

            // Keeps the byte array pinned while particles are accessed through the pointer.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle5242952* buffer = (Particle5242952*)pParticlesData;

                // Calculate the physic parameters
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                // One context serves every StepParticle call in this frame.
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);
                // Step particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and is true while the particle is still
                    // short of its target keyframe time; only then does it move.
                    if (ProcessLifeTime(&buffer[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[i]))
                        {
                            // The last particle moves into the freed slot, so buffer order
                            // changes, and the retry below handles that moved particle in this
                            // pass.
                            layer.ParticlesCount--;
                            buffer[i] = buffer[layer.ParticlesCount];
                        }
                        else
                        {
                            // Example: LifeTime 2 and target percent 0.5 give a target at 1.0 s. A
                            // particle at 0.99 s in a 0.016 s frame reaches 1.006, changes
                            // keyframe, is set back to 0.99 here, and then reaches 1.006 again on
                            // the retry. After a loopback the time was reset to 0, so this leaves
                            // -0.016, which the retry cancels.
                            buffer[i].ElapsedTime -= timeInSeconds;
                        }
                        // The retry also runs after a successful NextKeyFrame. The particle is
                        // then processed again after its frame time is taken back, so a particle that
                        // crosses a keyframe advances its time once in one frame.
                        i--;
                    }
                }
                // Emit the new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // cast to uint becomes huge, so Capacity wins then.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // EmissionRate is seconds between particles. A rate of zero or less returns here,
                // after the existing particles were stepped, so only new emission stops.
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
                        // -1 marks an unlimited Duration. A context past its Duration, like any
                        // skipped one, leaves its EmitCount as stored.
                        continue;
                    }
                    // Check the emit time
                    if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                    {
                        // The bounds scale with the context's LifeTime: LifeTime 2 with percents
                        // 0.1 and 0.5 allows emission only from 0.2 s to 1.0 s.
                        float startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
                        {
                            continue;
                        }
                    }

                    // Seconds carried from earlier frames plus this frame. Example: rate 0.01,
                    // carried 0.004 and a 0.016 s frame give 0.02, so two particles are emitted
                    // with 0.01 and 0 s left, and 0 is stored.
                    float countOfEmits = emitterContext.EmitCount + timeInSeconds;
                    while (countOfEmits >= emissionRate && layer.ParticlesCount < particleLimit)
                    {
                        countOfEmits -= emissionRate;
                        // Init a new particle
                        InitParticle(random, layer, ref emitterContext, origin, transform, &buffer[layer.ParticlesCount], countOfEmits * invtimeInSeconds);
                        // Moves the fresh particle from keyframe 0 to 1, sets its rates, and
                        // replaces the FrameSpeed that InitParticle drew.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]);
                        // A particle that would already be past a keyframe moves on to its next
                        // keyframe as a live particle does, and it is not counted only when
                        // NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, countOfEmits);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            // Step the partiicle
                            StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[layer.ParticlesCount], countOfEmits);
                            // Only a kept particle increases the count; otherwise the next
                            // emission reuses this slot.
                            layer.ParticlesCount++;
                        }
                    }

                    if (countOfEmits >= emissionRate)
                    {
                        // Only the limit can leave countOfEmits at or above the rate; the modulo
                        // keeps just the fraction below one interval so no backlog bursts out
                        // later, e.g. 0.025 % 0.01 keeps 0.005.
                        countOfEmits %= emissionRate;
                    }

                    emitterContext.EmitCount = countOfEmits;
                }
            }
        }

        /// <summary>
        /// The segment ends at the target keyframe's StartTimePercent times the particle's
        /// LifeTime, measured in seconds from the particle's start; true means it has not reached
        /// that time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5242952* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        { }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242952* particle, float timeInSeconds)
        {
            // Size changes at NextKeyFrame's rate, while Frame moves at FrameSpeed, which is
            // either an interpolation rate or the emitter's random speed.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // Step velocity
            Vector2D acceleration = Vector2D.Zero;
            // Position is the offset from EmitPosition, so radial acceleration acts along it and
            // tangential acceleration acts at a right angle to it. A zero offset has no direction,
            // so that step uses zero acceleration. Example: offset (3, 4) normalizes to (0.6, 0.8)
            // with tangent (0.8, -0.6); RadialAccel 10 and TangentialAccel 5 give (6 + 4, 8 - 3) =
            // (10, 5).
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialAccel;
                Vector2D.Normalize(in particle->Position, out radialAccel);
                Vector2D tangResult = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangResult.X *= particle->TangentialAccel;
                tangResult.Y *= particle->TangentialAccel;
                acceleration.X = (radialAccel.X + tangResult.X);
                acceleration.Y = (radialAccel.Y + tangResult.Y);
            }

            // Velocity is updated before position, so the position step already uses the new
            // velocity.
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
        /// Advances to the next keyframe and sets per-second rates that reach the target's values
        /// plus random variance exactly at the target time. The keyframe being left decides,
        /// through its flags, which properties change. Returns false when the particle has to end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242952* particle)
        {
            // With fewer than two keyframes, even an empty array, there is no next keyframe and
            // the particle ends. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    // Loopback restarts the cycle at keyframe 0 with zero time but keeps current
                    // values, so the next segment continues from them.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 start = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = start.UpdateFlags;
            particle->KeyFrameIndex++;

            float t, variance;
            ref KeyFrame2 target = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left to the target. Example: target at 1.5 s and elapsed
            // 0.5 s give t = 1, so Frame 2 heading to 12 gets FrameSpeed 10 per second.
            t = 1.0f / (target.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (target.Size.X + target.SizeVariance.X * variance - particle->SizeX) * t;
            }
            else
            {
                // An unflagged size stays constant for this segment.
                particle->DeltaSizeX = 0;
            }

            // One draw is used for both branches: it becomes the target frame variance when Frame
            // is flagged, and otherwise a new random emitter frame speed.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (target.Frame + target.FrameVariance * variance - particle->Frame) * t;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            return true;
        }
    }
}
