/*
 * Advances one particle layer per frame and emits new particles into it, for particles that track
 * red, green and alpha color plus a single size component. Update first ages every live particle
 * in place, moving it on to its next keyframe or removing it by swapping the last live particle
 * into its slot. It then visits each emitter context, adds the frame time to an accumulator and
 * spends that time in fixed emission intervals, one new particle per interval, up to a particle
 * limit. Each new particle goes through InitParticle, NextKeyFrame, ProcessLifeTime and
 * StepParticle in that order. Live particles go through ProcessLifeTime and StepParticle, and
 * NextKeyFrame runs whenever one passes a keyframe.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Every method that touches particles reads raw pointers into the layer's byte buffer as
    /// Particle1228872, so all of them must agree on that one struct type.
    /// </summary>
    public class LayerUpdater1228920 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as a packed array of this struct, so this byte size is the
        /// stride of each slot.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1228872);

        /// <summary>
        /// Fills a free slot from the layer's Emitter and its first keyframe; delta is the leftover
        /// emission time as a share of the frame, which Update passes in. Color and size deltas are
        /// not set here, which is why Update calls NextKeyFrame right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1228872* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            // For NextFloat in [0,1) this gives (-1,1], so each base value varies by up to plus or
            // minus its variance; each field takes its own draw in this fixed order, so reordering
            // the draws changes the results for a given seed.
            float rnd = 1f - random.NextFloat() * 2f;

            // Example: LifeTime 2, variance 0.5 and rnd -0.4 give a lifetime of 1.8 seconds.
            particle->LifeTime = emitter.LifeTime +
                emitter.LifeTimeVariance * rnd;

            // Index 0 at age 0 marks the start; NextKeyFrame then moves the index to 1, the first
            // target keyframe.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D step = new Vector2D();
            // EmitPosition is pulled from Position toward PrevPosition by delta: Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give step (-2.5,0) and EmitPosition (7.5,0), so
            // particles emitted in one frame spread along the emitter's path instead of stacking.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out step);
            Vector2D.Multiply(in step, delta, out step);
            Vector2D.Add(in emitterContext.Position, in step, out particle->EmitPosition);

            // The emitter function gives a shape offset; each axis then gets a uniform spread of
            // plus or minus PositionVariance and the emitter's offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var outputPosition);
            position.X = random.NextFloat();
            outputPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;
            outputPosition.X += emitter.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            outputPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;
            outputPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, so the offset is rotated, scaled or
            // sheared but not moved; Position stays relative to EmitPosition, which StepParticle
            // needs for its radial direction.
            particle->Position.X = transform.A * outputPosition.X + transform.B * outputPosition.Y;
            particle->Position.Y = transform.C * outputPosition.X + transform.D * outputPosition.Y;

            // RenderPosition is the absolute drawn point; StepParticle rebuilds it from the same
            // sum on every step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1f - random.NextFloat() * 2f;
            // Angle is in degrees; the unit direction goes through the same matrix as the
            // position, so the launch follows the layer's orientation, and the varied speed then
            // scales it into a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd),
                out float cosVal, out float sinVal);
            particle->Direction.X = transform.A * cosVal + transform.B * sinVal;
            particle->Direction.Y = transform.C * cosVal + transform.D * sinVal;

            rnd = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            // Init radial accel
            rnd = 1f - random.NextFloat() * 2f;
            // These accelerations are fixed for the particle's whole life and are applied on every
            // StepParticle call.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            // Init tanngential accel
            rnd = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            // Init the first color & size
            // color R
            rnd = 1f - random.NextFloat() * 2f;
            // With no keyframes each channel defaults to 1 with no variance, yet the draw above is
            // still taken, so the random sequence stays the same length.
            particle->ColorR = 0 >= layer.KeyFrames.Length ? 1f : layer.KeyFrames[0].Color.R;
            particle->ColorR += 0 >= layer.KeyFrames.Length ? 0f : layer.KeyFrames[0].ColorVariance.R * rnd;

            // color G
            rnd = 1f - random.NextFloat() * 2f;
            particle->ColorG = 0 >= layer.KeyFrames.Length ? 1f : layer.KeyFrames[0].Color.G;
            particle->ColorG += 0 >= layer.KeyFrames.Length ? 0f : layer.KeyFrames[0].ColorVariance.G * rnd;

            // color A
            rnd = 1f - random.NextFloat() * 2f;
            particle->ColorA = 0 >= layer.KeyFrames.Length ? 1f : layer.KeyFrames[0].Color.A;
            particle->ColorA += 0 >= layer.KeyFrames.Length ? 0f : layer.KeyFrames[0].ColorVariance.A * rnd;

            // size x
            rnd = 1f - random.NextFloat() * 2f;
            // Only the X size is tracked; StepParticle copies it into RenderSizeX.
            particle->SizeX = 0 >= layer.KeyFrames.Length ? 1f : layer.KeyFrames[0].Size.X;
            particle->SizeX += 0 >= layer.KeyFrames.Length ? 0f : layer.KeyFrames[0].SizeVariance.X * rnd;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are advanced before any are emitted, so a
        /// particle born this frame is aged only by its own leftover time and not again by the full
        /// frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // timeInSeconds
            float tsec = frameTime * 0.001f;
            // Turns leftover emission seconds into the frame share that InitParticle uses for its
            // position along the path.
            float tsecI = 1f / tsec;
            layer.ElapsedTime += tsec;
            // Pinning keeps the pointer into ParticlesData valid while particles are read and
            // written in place.
            fixed (byte* dp = layer.ParticlesData)
            {
                Particle1228872* particles = (Particle1228872*)dp;
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);
                // ParticlesCount is read on each pass because removals shrink it inside the loop.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    bool validParticle = ProcessLifeTime(&particles[i], layer.KeyFrames, tsec);
                    if (validParticle)
                    {
                        StepParticle(in layer.PhysicsEnvironment, environmentContext, &particles[i], tsec);
                    }
                    else
                    {
                        // A particle past its target keyframe either ends here or is retargeted
                        // and rerun through this same slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle moves into slot i; it has not been updated
                            // yet this frame, and particle order is not kept. When i is already
                            // the last slot it copies onto itself and the loop ends.
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking tsec back off cancels the add the retry's ProcessLifeTime
                            // makes, so the frame time counts only once; after a Loopback reset
                            // the retry leaves the age at 0.
                            particles[i].ElapsedTime -= tsec;
                        }
                        // Stepping i back makes the for loop revisit the same slot.
                        --i;
                    }
                }

                // emit particles from layer emitter function
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The environment's limit is capped at the layer's Capacity, so the emission
                // writes at ParticlesCount stay below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // A zero or negative rate switches emission off, and emitter contexts are then not
                // aged either.
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        // update emitter context timeInSeconds
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The age advances before the Duration test, and a Duration of -1 means
                        // the context never stops.
                        float emitterTime = emitterContext.ElapsedTime += tsec;
                        // A context that failed its probability roll never emits over time.
                        if (emitterTime < 0) continue;

                        // skip emitter which exceeded duration
                        if (emitterEnvironment.Duration == -1f || emitterTime <= emitterEnvironment.Duration)
                        {
                            // skip emitter which is not invoked right now
                            if ((emitterEnvironment.StartEmitTimePercent != 0f
                                || emitterEnvironment.EndEmitTimePercent != 1f)
                                && (emitterContext.ElapsedTime < emitterEnvironment.StartEmitTimePercent
                                * emitterContext.LifeTime
                                || emitterContext.ElapsedTime > emitterEnvironment.EndEmitTimePercent
                                * emitterContext.LifeTime))
                            {
                                // Percents scale the context's LifeTime: Start 0.25, End 0.75 and
                                // LifeTime 4 allow emission only while its age is between 1 and 3;
                                // the full 0 to 1 window skips this test.
                                continue;
                            }

                            // emit particles
                            // Instead of modulating using the '%' operator, we will use if
                            // and a subsequent while loop to avoid potential multiple divisions, and
                            // instead use only subtractions. This produces a speed gain.
                            float ec = emitterContext.EmitCount + tsec;
                            // ec counts seconds and emissionRate acts as seconds per particle: a
                            // stored 0.005, frame 0.016 and rate 0.02 give ec 0.021, one particle,
                            // and 0.001 carried over.
                            while (ec >= emissionRate
                                && layer.ParticlesCount < particleLimit)
                            {
                                ec -= emissionRate;
                                // After the subtraction, ec is how long ago in this frame the
                                // particle was due, so it is placed back along the path by ec *
                                // tsecI and later aged by ec.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform,
                                    &particles[layer.ParticlesCount], ec * tsecI);
                                // The particle is built in the free slot at ParticlesCount and
                                // counted only once it proves live, otherwise the next pass reuses
                                // the slot; NextKeyFrame's result is ignored here, leaving index 0
                                // when there is nothing to target.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool validParticle = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, ec);
                                while (!validParticle && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    validParticle = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (validParticle)
                                {
                                    // Stepping by the same ec moves a particle that was due
                                    // earlier in the frame further along.
                                    StepParticle(in layer.PhysicsEnvironment, environmentContext,
                                        &particles[layer.ParticlesCount], ec);
                                    ++(layer.ParticlesCount);
                                }
                            }

                            // We can have yet emit count, rearrange in this case. The area within this if
                            // should be a rare event in usual situations, but is really helpful in extreme cases.
                            if (ec >= emissionRate)
                            {
                                // Reached when the limit stopped the loop: rate 0.1 and ec 0.35
                                // keep 0.05, so a backlog does not burst out once slots free up.
                                ec %= emissionRate;
                            }

                            // Finally, assign emit count
                            emitterContext.EmitCount = ec;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// KeyFrameIndex names the keyframe being moved toward, so the particle is valid until its
        /// age reaches that keyframe's StartTimePercent times LifeTime; the time is added first, so
        /// it counts even when the result is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1228872* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Color and size move linearly by the per-second deltas that NextKeyFrame set, for example
        /// DeltaColorA -0.5 over 0.02 seconds lowers alpha by 0.01. Velocity is updated before
        /// position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle1228872* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            Vector2D resultAcceleration = Vector2D.Zero;
            Vector2D Norm = default;

            // At the exact emit point there is no outward direction to normalize, so acceleration
            // stays zero there.
            if (0 != particle->Position.X || 0 != particle->Position.Y)
            {
                Vector2D.Normalize(in particle->Position, out Norm);
                // (Norm.Y, -Norm.X) is perpendicular to the outward direction; a positive
                // RadialAccel pushes away from EmitPosition.
                Vector2D tangental = new Vector2D(Norm.Y, -Norm.X);
                Norm.X *= particle->RadialAccel;
                Norm.Y *= particle->RadialAccel;
                tangental.X *= particle->TangentialAccel;
                tangental.Y *= particle->TangentialAccel;
                resultAcceleration.X = Norm.X + tangental.X;
                resultAcceleration.Y = Norm.Y + tangental.Y;
            }

            // Velocity takes this step's acceleration before position uses it, so the change acts
            // within the same step.
            particle->Direction.X += resultAcceleration.X * timeInSeconds;
            particle->Direction.Y += resultAcceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the particle at the keyframe after its current one and sets per-second deltas
        /// that reach that keyframe's value, with variance, right at its start time. It returns
        /// false when the particle should end, and the deltas are then left as they were.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle1228872* particle)
        {
            // With fewer than two keyframes, or no lifetime, the particle ends even with Loopback,
            // as there is no index 1 to target.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With Loopback the cycle restarts at keyframe 0 at age 0, so a looping particle
                // repeats its keyframe path.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, but the target values come from the one
            // being entered; a channel whose flag is clear holds steady for the whole segment.
            var updateFlags = keyframe.UpdateFlags;
            ++particle->KeyFrameIndex;

            // The inverse of the time left to the target: start 0.5, LifeTime 2 and age 0.2 give
            // 1/0.8 = 1.25, so a color going from 0.2 to 1 gets a delta of 0.8 * 1.25 = 1 per
            // second.
            float timedLimit = 1f / ((keyframes[particle->KeyFrameIndex].StartTimePercent
                * particle->LifeTime) - particle->ElapsedTime);

            float rnd;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float color = keyframes[particle->KeyFrameIndex].Color.R;
                // The target is jittered once per segment by its variance, then the gap from the
                // current value is spread over the time left.
                particle->DeltaColorR = (color + keyframes[particle->KeyFrameIndex].ColorVariance.R * rnd - particle->ColorR) * timedLimit;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float color = keyframes[particle->KeyFrameIndex].Color.G;
                particle->DeltaColorG = (color + keyframes[particle->KeyFrameIndex].ColorVariance.G * rnd - particle->ColorG) * timedLimit;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float color = keyframes[particle->KeyFrameIndex].Color.A;
                particle->DeltaColorA = (color + keyframes[particle->KeyFrameIndex].ColorVariance.A * rnd - particle->ColorA) * timedLimit;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                // Size follows the same rule, on X only.
                particle->DeltaSizeX = ((keyframes[particle->KeyFrameIndex].Size.X
                    + keyframes[particle->KeyFrameIndex].SizeVariance.X * rnd) - particle->SizeX) * timedLimit;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            
            return true;
        }

    }
}
