/*
 * Runs one particle layer each frame over a raw byte buffer read as Particle1556488 records, the
 * first layer.ParticlesCount of which are live. Update ages each live particle with
 * ProcessLifeTime. While a particle is before its current keyframe's start, StepParticle blends
 * its RGBA color, width and rotation and moves it under the layer's gravity. Once it is past,
 * NextKeyFrame sets fresh per-second rates toward the next keyframe or ends the particle, and
 * ended particles are replaced by the last one. Each emitter context then converts accumulated
 * seconds into new particles, built by InitParticle, given rates by NextKeyFrame and aged by the
 * time since their birth.
 */
#pragma warning disable CS0659
namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;

    using Evtero.Utils;

    public class LayerUpdater1556664 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; Update steps through ParticlesData in records of this same
        /// size.
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                unsafe
                {
                    return sizeof(Particle1556488);
                }
            }
        }

        /// <summary>
        /// Builds a new particle from the emitter and keyframe 0. delta is the fraction of the
        /// current frame that has passed since its birth: near 0 for a birth at the frame's end and
        /// near 1 for one at its start.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle1556488* particle, float delta)
        {
            // Step #1: Get lifetime of particle
            float factor = 1f - random.NextFloat() * 2f;

            ref var emitter = ref layer.Emitter;

            // Each factor of 1 − 2·NextFloat spreads a value around its base. Example: LifeTime 3,
            // LifeTimeVariance 1 and NextFloat 0.75 give factor −0.5 and a lifetime of 2.5
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Step #2: Generate emit position
            {
                Vector2D delta2;
                // This is a linear blend between the emitter's current and previous positions.
                // Example: Position (4, 4), PrevPosition (0, 0) and delta 0.5 give EmitPosition
                // (2, 2).
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
                Vector2D.Multiply(in delta2, delta, out delta2);
                Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
            }

            // Generate a position around the emitter
            Vector2D position;
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // Each axis gets uniform jitter within ±PositionVariance for draws in 0..1 and is
            // shifted by the emitter's position relative to origin, all before the transform.
            factor = random.NextFloat();
            position.X += (factor * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            factor = random.NextFloat();
            position.Y += (factor * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 coefficients are applied, so the local offset is rotated, scaled or
            // skewed; the world offset comes from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Step #3: Get direction of particle
            factor = 1f - random.NextFloat() * 2f;
            // Angle is in degrees and AngleVariance spreads it both ways. Example: Angle 0 gives
            // cos 1 and sin 0, so with an identity transform the particle starts along +X at its
            // speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * factor), out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Scaling the unit direction by speed stores a velocity in units per second.
            factor = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * factor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Step #4: Get rotational direction of particle
            {
                factor = 1f - random.NextFloat() * 2f;
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;

                factor = 1f - random.NextFloat() * 2f;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;
            }

            // Step #5: Get color of particle
            factor = 1f - random.NextFloat() * 2f;
            // Red, green, blue and alpha each take an independent draw around keyframe 0's color.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;

            factor = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;

            factor = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

            factor = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

            // Step #6: Get size of particle
            factor = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;

            // Step #7: Get rotation of particle
            factor = 1f - random.NextFloat() * 2f;
            // Rotate starts at keyframe 0's value plus variance; NextKeyFrame then gives it a
            // per-second rate.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * factor;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds and everything below works in seconds. Example: 16
            // ms becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;

            // Converts a particle's leftover seconds into the frame fraction that InitParticle
            // expects.
            float timeInSecondsReV = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned for as long as raw particle pointers are in use.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle1556488*)data;

                // A single stack-allocated context is filled once per call and shared by all
                // StepParticle calls in this update.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Fills context Gravity from the environment's Gravity and the layer scale; this
                // must happen before any particle is stepped.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Slots 0 to ParticlesCount − 1 are live, and the count can shrink during this
                // loop as particles end.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Move last particle to this particle
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Copies the last live particle into slot i to keep the live range
                            // packed; i-- makes the loop revisit slot i for that copy. When i is
                            // the last slot, it copies onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting the frame time offsets the second ProcessLifeTime on
                            // this slot, so the particle is aged only once this frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Don't forget to count down index!
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;

                // The effective cap is the lower of ParticleLimit and Capacity; because of the
                // unsigned cast, a negative ParticleLimit also yields Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;

                // EmissionRate is measured against accumulated seconds, so it is the number of
                // seconds between particles; values of 0 or less turn emission off.
                float emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterCtx = ref emitterContexts[i];

                        float elapsedTimeFrm = (emitterCtx.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeFrm < 0) continue;

                        // Duration −1 lets the context emit with no age limit; otherwise it stops
                        // once its age passes Duration.
                        if (emitterEnv.Duration == -1 || elapsedTimeFrm <= emitterEnv.Duration)
                        {
                            float substractedFrameTime;

                            // Flashing
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                            {
                                // The window is set as fractions of the context's LifeTime.
                                // Example: LifeTime 2 with 0.5 and 1 emits only from age 1 to 2
                                // seconds; outside it, EmitCount keeps its old value.
                                float startEmitTime = emitterEnv.StartEmitTimePercent * emitterCtx.LifeTime;
                                float endEmitTime = emitterEnv.EndEmitTimePercent * emitterCtx.LifeTime;

                                if (emitterCtx.ElapsedTime < startEmitTime || emitterCtx.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Example: EmissionRate 0.05, EmitCount 0.02 and a 0.1-second frame
                            // total 0.12, spawning two particles with leftovers 0.07 and 0.02 and
                            // saving 0.02.
                            substractedFrameTime = emitterCtx.EmitCount + timeInSeconds;

                            while (substractedFrameTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                substractedFrameTime -= emissionRate;

                                // The leftover is the particle's age at the end of this frame;
                                // divided by the frame length, it sets where on the emitter's path
                                // the particle starts.
                                InitParticle(random, layer, ref emitterCtx, origin, transform,
                                    &particles[layer.ParticlesCount], substractedFrameTime * timeInSecondsReV);
                                // Advances the fresh particle from keyframe 0 to 1 and sets its
                                // rates toward keyframe 1.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // If the leftover already reaches the next keyframe's start, the
                                // particle is not counted and its slot is overwritten by the next
                                // spawn.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, substractedFrameTime))
                                {
                                    // Stepping by the leftover places the particle where one born
                                    // at that moment would be now.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], substractedFrameTime);

                                    layer.ParticlesCount++;
                                }
                            }

                            // Check if we can emit in this frame too
                            if (substractedFrameTime >= emissionRate)
                            {
                                // Reached only when the particle cap halted the loop; the
                                // remainder keeps less than one interval of backlog. Example: 0.17
                                // with EmissionRate 0.05 leaves about 0.02.
                                substractedFrameTime %= emissionRate;
                            }

                            emitterCtx.EmitCount = substractedFrameTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the seconds, then reports whether the age is still below the current keyframe's
        /// StartTimePercent times LifeTime. Example: LifeTime 4 and StartTimePercent 0.25 stay true
        /// until age 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1556488* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Add elapsed time
            particle->ElapsedTime += timeInSeconds;

            // Update state
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // context Gravity combines the layer scale with the environment's Gravity through
            // Vector2D.Multiply.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Integrates one particle: properties move at their per-second rates, gravity changes
        /// velocity, and the new velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle1556488* particle, float timeInSeconds)
        {
            // Update state parameters
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotate changes by DeltaRotate per second, the same way as color and size.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Process physics
            Vector2D deltaDirection = Vector2D.Zero;
            // Gravity is the only acceleration in this step. Example: context Gravity (0, −10),
            // Direction (0, 0) and 0.1 seconds give Direction (0, −1) and move Position by −0.1 on
            // Y.
            deltaDirection.X = deltaDirection.X + context->Gravity.X;
            deltaDirection.Y = deltaDirection.Y + context->Gravity.Y;

            particle->Direction.X += deltaDirection.X * timeInSeconds;
            particle->Direction.Y += deltaDirection.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is kept as EmitPosition plus the local offset, matching InitParticle.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Switches this instance to the next keyframe. Returns false if next doesn't available.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556488* particle)
        {
            // At the last keyframe, a looping emitter restarts the particle's age and its keyframe
            // index. Without loopback, or with no lifetime, the particle is removed.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // End of frame
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // Looping sets both index and age to 0 before the index is advanced below, so the
                // particle moves from keyframe 0 to 1 with fresh rates.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left pick which properties change until the next
            // one; a cleared flag sets that rate to 0 and the value holds.
            var prevFrame = keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = prevFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            var nextFrame = keyframes[particle->KeyFrameIndex];
            // Each rate is (target + variance − current) divided by the seconds left until the
            // next keyframe begins, so each property lands on its target at that moment. Example:
            // Rotate 0 heading to 90 with 2 seconds left gives DeltaRotate 45 per second.
            float factor = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;
            float target;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Color.R;
                particle->DeltaColorR = (target + nextFrame.ColorVariance.R * variance - particle->ColorR) * factor;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Color.G;
                particle->DeltaColorG = (target + nextFrame.ColorVariance.G * variance - particle->ColorG) * factor;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Color.B;
                particle->DeltaColorB = (target + nextFrame.ColorVariance.B * variance - particle->ColorB) * factor;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Color.A;
                particle->DeltaColorA = (target + nextFrame.ColorVariance.A * variance - particle->ColorA) * factor;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Size.X;
                particle->DeltaSizeX = (target + nextFrame.SizeVariance.X * variance - particle->SizeX) * factor;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                target = nextFrame.Rotate;
                particle->DeltaRotate = (target + nextFrame.RotateVariance * variance - particle->Rotate) * factor;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // Returning true keeps the particle live; its age is then checked again against the
            // new keyframe.
            return true;
        }
    }
}
