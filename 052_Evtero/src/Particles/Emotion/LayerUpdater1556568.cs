/*
 * Ages and spawns one layer's particles each frame, for a particle with red, green, blue, alpha,
 * width and rotation that also feels radial and tangential acceleration. Update ages live
 * particles through ProcessLifeTime and StepParticle, and lets NextKeyFrame retarget or end those
 * that reach a keyframe. It then emits new particles per emitter context through InitParticle.
 * Each particle keeps its own RadialAccel and TangentialAccel, drawn once at birth. StepParticle
 * turns them into a push along and across the particle's offset from EmitPosition.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1556568 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as Particle1556552 slots of this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1556552);
        /// <summary>
        /// Draws every random value in a fixed order from the shared random; adding or moving a
        /// draw changes all later values for the same seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556552* particle, float delta)
        {
            Vector2D velocity;
            ref var emitter = ref layer.Emitter;
            var r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            var delta2 = new Vector2D();
            // Places the particle back along the emitter's path by the frame fraction delta: 0 is
            // the current position, 1 the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
            // Emit's vector becomes the starting offset from EmitPosition after jitter, the
            // emitter offset from origin and the 2x2 transform are applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out velocity);
            delta2.X = random.NextFloat();
            velocity.X += (delta2.X * 2 - 1.0f) * emitter.PositionVariance.X;
            velocity.X += emitter.EmitterPosition.X - origin.X;
            delta2.Y = random.NextFloat();
            velocity.Y += (delta2.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
            velocity.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * velocity.X + transform.B * velocity.Y;
            particle->Position.Y = transform.C * velocity.X + transform.D * velocity.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Direction is not multiplied by a speed here, so it starts as the transformed unit
            // vector at Angle plus or minus AngleVariance degrees.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Drawn once and kept for life; StepParticle applies these along and across the
            // particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Each channel, width and rotation start from keyframe 0 with its own variance, so
            // KeyFrames must hold at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // e.g. frameTime 16 becomes a step of 0.016, used for every live particle this frame.
            var delta = frameTime * 0.001f;
            var deltaR = 1.0f / delta;
            layer.ElapsedTime += delta;
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1556552*)particlesData;
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta; false means the target keyframe's start time was
                    // reached.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last live particle fills slot i.
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's delta so the revisit below adds it only once.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Processes slot i again, now holding either the moved particle or this
                        // one with its next target.
                        --i;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The smaller of ParticleLimit and Capacity bounds how many slots can be live.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                var emissionRate = emitter.EmissionRate;
                // EmissionRate is the time between particles; a value of zero or less stops all
                // emission.
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        var timeInSeconds = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (timeInSeconds < 0) continue;
                        // A context stops emitting once its elapsed time passes Duration, unless
                        // Duration is -1.
                        if (emitter.Duration == -1 || timeInSeconds <= emitter.Duration)
                        {
                            // For a window other than 0 to 1, emission runs only between those
                            // fractions of the context's LifeTime.
                            if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                            {
                                var a = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                var b = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b)
                                {
                                    continue;
                                }
                            }

                            // Leftover time from earlier frames plus this frame; each loop pass
                            // spends one EmissionRate on one particle.
                            var currentTime = emitterContext.EmitCount + delta;
                            while (currentTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                currentTime -= emissionRate;
                                // currentTime * deltaR is the share of the frame since this
                                // particle was due, used to place it along the emitter's path.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, currentTime * deltaR);
                                // Moves the target from keyframe 0 to 1 and sets the first deltas;
                                // the loop below decides whether the particle is kept.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, currentTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Advances the new particle by its leftover time, so particles
                                    // made in one frame are spread out rather than stacked.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], currentTime);
                                    ++layer.ParticlesCount;
                                }
                            }
                            // Reached only when the particle limit stopped emission; the remainder
                            // keeps just the part below one EmissionRate.
                            if (currentTime >= emissionRate)
                            {
                                currentTime %= emissionRate;
                            }
                            emitterContext.EmitCount = currentTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and returns true while ElapsedTime is below the target keyframe's
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1556552* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Leaves the context untouched; StepParticle here reads nothing from it.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// Moves every value by its per-second delta, then updates velocity before position so the
        /// new Direction is used in the same step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1556552* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            Vector2D radialAccel = Vector2D.Zero;
            Vector2D inverted = new Vector2D();
            // A zero offset has no direction, so a particle exactly at EmitPosition gets no
            // acceleration this step.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // With offset (3, 4) the unit vector is (0.6, 0.8) and its perpendicular is (0.8,
                // -0.6); positive RadialAccel pushes away from EmitPosition and TangentialAccel
                // pushes along the perpendicular.
                Vector2D.Normalize(in particle->Position, out inverted);
                Vector2D invertedNormal = new Vector2D(inverted.Y, -inverted.X);
                inverted.X *= particle->RadialAccel;
                inverted.Y *= particle->RadialAccel;
                invertedNormal.X *= particle->TangentialAccel;
                invertedNormal.Y *= particle->TangentialAccel;
                radialAccel.X = inverted.X + invertedNormal.X;
                radialAccel.Y = inverted.Y + invertedNormal.Y;
            }
            // e.g. RadialAccel 10 at offset (3, 4) with no tangential part adds (6, 8) times the
            // step to Direction.
            particle->Direction.X += radialAccel.X * timeInSeconds;
            particle->Direction.Y += radialAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets the next keyframe as the target and per-second deltas for each flagged value;
        /// returns false at the last keyframe unless Loopback holds with at least two keyframes and
        /// a positive life.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556552* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Looping restarts the life at keyframe 0 and time 0; Update's delta correction
                // then brings ElapsedTime back to 0 on the revisit.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref var currentFrame = ref keyframes[particle->KeyFrameIndex];
            // UpdateFlags of the keyframe being left decide which values change on the way to the
            // next one; clear flags zero the delta.
            var flags = currentFrame.UpdateFlags;
            ++particle->KeyFrameIndex;
            ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
            float r;
            // Reciprocal of the time left until the next keyframe; e.g. StartTimePercent 0.5,
            // LifeTime 4 and ElapsedTime 1 leave 1 second, so each delta equals the full change.
            var timeToNextKeyFrame = 1 / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.R;
                particle->DeltaColorR = (c + nextFrame.ColorVariance.R * r - particle->ColorR) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.G;
                particle->DeltaColorG = (c + nextFrame.ColorVariance.G * r - particle->ColorG) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.B;
                particle->DeltaColorB = (c + nextFrame.ColorVariance.B * r - particle->ColorB) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.A;
                particle->DeltaColorA = (c + nextFrame.ColorVariance.A * r - particle->ColorA) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * r - particle->SizeX) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                // Rotation eases toward the next keyframe's Rotate plus variance; e.g. from 0 to
                // 90 over 2 seconds gives DeltaRotate 45.
                particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * r - particle->Rotate) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }

    }
}
