/*
 * Runs one particle layer each frame over a raw byte buffer read as Particle1245256 records, of
 * which the first layer.ParticlesCount are live. Update first ages every live particle with
 * ProcessLifeTime. While a particle is short of its current keyframe's start, StepParticle moves
 * it and blends its blue, alpha and width. Once it is past, NextKeyFrame sets new per-second rates
 * toward the following keyframe or ends the particle, and an ended particle is replaced by the
 * last one. Then each emitter context turns accumulated time into new particles, built by
 * InitParticle, given rates by NextKeyFrame and aged for the part of the frame since their birth.
 */
#pragma warning disable CS0659
namespace Evtero.Particles.Emotion
{
    using System;
    using System.Runtime.CompilerServices;

    using Evtero.Utils;

    public class LayerUpdater1245304 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update indexes ParticlesData in steps of this same
        /// size.
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                unsafe
                {
                    return sizeof(Particle1245256);
                }
            }
        }

        /// <summary>
        /// Fills a new particle from the layer's emitter and keyframe 0. delta is the fraction of
        /// the frame since the particle's birth. Each factor drawn as 1 − 2·NextFloat spreads a
        /// value on both sides of its base, between base − variance and base + variance for draws
        /// in 0..1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle1245256* particle, float delta)
        {
            // Step #1: Get lifetime of particle
            float factor = 1f - random.NextFloat() * 2f;

            ref var emitter = ref layer.Emitter;

            // Example: LifeTime 2 and LifeTimeVariance 0.5 with NextFloat 0.25 give factor 0.5 and
            // a lifetime of 2.25 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;
            // Starts at keyframe 0 with no age; Update calls NextKeyFrame right after, which moves
            // the particle to keyframe 1 and sets its rates.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Step #2: Generate emit position
            {
                Vector2D delta2;
                // EmitPosition lies on the emitter's path during this frame: delta 0 is the
                // current position and delta 1 the previous one. Example: Position (10, 0),
                // PrevPosition (0, 0) and delta 0.25 give (7.5, 0), so particles born earlier in
                // the frame trail behind.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
                Vector2D.Multiply(in delta2, delta, out delta2);
                Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
            }

            // Generate a position around the emitter
            Vector2D position;
            // The offset from the emitter shape is local; the random spread, the emitter's
            // position relative to origin and the transform are applied next.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            factor = random.NextFloat();
            // (factor·2 − 1) maps a draw in 0..1 to −1..1, so each axis moves by at most
            // PositionVariance.
            position.X += (factor * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            factor = random.NextFloat();
            position.Y += (factor * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 coefficients A, B, C and D are applied, so the local offset is rotated,
            // scaled or skewed; the world offset comes from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is EmitPosition plus the local Position; StepParticle keeps the same
            // rule after each step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Step #3: Get direction of particle
            factor = 1f - random.NextFloat() * 2f;
            // Angle and AngleVariance are in degrees. Example: Angle 90 with no variance gives cos
            // 0 and sin 1, so under an identity transform the particle heads along +Y at its
            // speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * factor), out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            factor = 1f - random.NextFloat() * 2f;
            // Scaling the unit direction by speed makes Direction a velocity in units per second,
            // which StepParticle multiplies by elapsed seconds.
            float speed = emitter.Speed + emitter.SpeedVariance * factor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Step #4: Get rotational direction of particle
            {
                factor = 1f - random.NextFloat() * 2f;
                // RadialAccel pushes along the particle's offset from EmitPosition and
                // TangentialAccel across it; StepParticle applies both.
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;

                factor = 1f - random.NextFloat() * 2f;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;
            }

            // Step #5: Get color of particle
            factor = 1f - random.NextFloat() * 2f;
            // Only the blue and alpha channels and the width are tracked for this particle type,
            // each starting at keyframe 0's value plus its own random variance.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

            factor = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

            // Step #6: Get size of particle
            factor = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
        }

        /// <summary>
        /// frameTime is in milliseconds and is converted to seconds once; all lifetimes, rates and
        /// velocities below use seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;

            // This reciprocal turns a leftover time in seconds into the fraction of this frame
            // that InitParticle uses to place a particle on the emitter's path.
            float timeInSecondsReV = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the buffer keeps the particle pointers valid for the whole update; none of
            // them may be used outside the fixed block.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle1245256*)data;

                // One physics context lives on the stack for this call and is shared by every
                // StepParticle below.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still before its current keyframe's start.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Move last particle to this particle
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle is copied into slot i, which keeps live
                            // particles packed at the front without shifting; order is not kept.
                            // The i-- below makes the loop revisit slot i for the moved particle.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking the frame time back off lets the repeated pass on slot i add
                            // it again without aging the particle twice. Example: after looping
                            // back to age 0, the subtraction gives −t and the rerun brings the age
                            // back to 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Don't forget to count down index!
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;

                // The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // wraps to a large unsigned value and so also ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;

                // EmissionRate is compared with accumulated seconds, so it acts as the interval
                // between particles; zero or less turns off emission for the layer.
                float emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterCtx = ref emitterContexts[i];

                        float elapsedTimeFrm = (emitterCtx.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeFrm < 0) continue;

                        // Duration −1 removes the age limit; otherwise the context stops emitting
                        // once its age passes Duration.
                        if (emitterEnv.Duration == -1 || elapsedTimeFrm <= emitterEnv.Duration)
                        {
                            float substractedFrameTime;

                            // Flashing
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                            {
                                // Emission only happens while the context's age lies between these
                                // fractions of its LifeTime; outside the window EmitCount is left
                                // as it was. Example: LifeTime 4 with 0.25 and 0.5 emits only from
                                // age 1 to 2 seconds.
                                float startEmitTime = emitterEnv.StartEmitTimePercent * emitterCtx.LifeTime;
                                float endEmitTime = emitterEnv.EndEmitTimePercent * emitterCtx.LifeTime;

                                if (emitterCtx.ElapsedTime < startEmitTime || emitterCtx.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries the leftover time from earlier frames. Example:
                            // EmissionRate 0.1, EmitCount 0.03 and a 0.25-second frame give 0.28,
                            // which spawns particles with leftovers 0.18 and 0.08 and stores 0.08.
                            substractedFrameTime = emitterCtx.EmitCount + timeInSeconds;

                            while (substractedFrameTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                substractedFrameTime -= emissionRate;

                                // The leftover after subtracting is how long ago within this frame
                                // the particle was born; it sets both its place on the path and
                                // how far it is aged.
                                InitParticle(random, layer, ref emitterCtx, origin, transform,
                                    &particles[layer.ParticlesCount], substractedFrameTime * timeInSecondsReV);
                                // Moves the fresh particle from keyframe 0 to 1 and sets its rates
                                // toward keyframe 1.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, substractedFrameTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // The slot at ParticlesCount is counted only if the particle is
                                // kept; otherwise the next spawn overwrites it.
                                if (kept)
                                {
                                    // Stepping by the leftover puts the particle where it would be
                                    // had it been born at its exact time.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], substractedFrameTime);

                                    layer.ParticlesCount++;
                                }
                            }

                            // Check if we can emit in this frame too
                            if (substractedFrameTime >= emissionRate)
                            {
                                // Reached only when the particle cap stopped the loop; the modulo
                                // keeps less than one interval of backlog, so emission does not
                                // burst once room frees up. Example: 0.35 with EmissionRate 0.1
                                // becomes about 0.05.
                                substractedFrameTime %= emissionRate;
                            }

                            emitterCtx.EmitCount = substractedFrameTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: LifeTime 2 at a keyframe whose StartTimePercent is 0.5 returns true until the
        /// age reaches 1 second; the time is added even when false is returned.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1245256* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Add elapsed time
            particle->ElapsedTime += timeInSeconds;

            // Update state
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Nothing for now
        }

        /// <summary>
        /// Integrates one particle for the given seconds: properties move by their per-second
        /// rates, then velocity is updated before position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle1245256* particle, float timeInSeconds)
        {
            // Update state parameters
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // Process physics
            Vector2D deltaDirection = Vector2D.Zero;

            {
                // Near the emit point the offset has no usable direction, so the radial and
                // tangential pushes are skipped instead of normalizing a near-zero vector.
                const float epsilon = 1e-05f;

                if (Math.Abs(particle->Position.X) > epsilon || Math.Abs(particle->Position.Y) > epsilon)
                {
                    Vector2D displacement;
                    Vector2D.Normalize(in particle->Position, out displacement);

                    // (y, −x) is perpendicular to the offset. Example: offset (3, 4) normalizes to
                    // (0.6, 0.8), whose perpendicular is (0.8, −0.6).
                    Vector2D v2 = new Vector2D(displacement.Y, -displacement.X);
                    displacement.X *= particle->RadialAccel;
                    displacement.Y *= particle->RadialAccel;

                    v2.X *= particle->TangentialAccel;
                    v2.Y *= particle->TangentialAccel;

                    // Sum & return
                    deltaDirection.X = displacement.X + v2.X;
                    deltaDirection.Y = displacement.Y + v2.Y;
                }
            }

            // Velocity changes first and the new velocity then moves the position, so acceleration
            // takes effect in this same step.
            particle->Direction.X += deltaDirection.X * timeInSeconds;
            particle->Direction.Y += deltaDirection.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Switches this instance to the next keyframe. Returns false if next doesn't available.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1245256* particle)
        {
            // At the last keyframe, a looping particle restarts at keyframe 0 with its age reset.
            // Otherwise it is removed. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // End of frame
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left choose which properties change during the
            // coming span; a cleared flag sets that rate to 0, so the value holds.
            var prevFrame = keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = prevFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            var nextFrame = keyframes[particle->KeyFrameIndex];
            // factor is one over the seconds left until the next keyframe starts, so each rate
            // brings its value to the target plus variance exactly then. Example: ColorA 1 heading
            // to 0 with 1 second left gives DeltaColorA −1 per second.
            float factor = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;
            float target;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                target = nextFrame.Color.B;
                particle->DeltaColorB = (target + nextFrame.ColorVariance.B * variance - particle->ColorB) * factor;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                target = nextFrame.Color.A;
                particle->DeltaColorA = (target + nextFrame.ColorVariance.A * variance - particle->ColorA) * factor;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                target = nextFrame.Size.X;
                particle->DeltaSizeX = (target + nextFrame.SizeVariance.X * variance - particle->SizeX) * factor;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
