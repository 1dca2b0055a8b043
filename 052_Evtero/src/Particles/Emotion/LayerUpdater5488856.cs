/*
 * Advances one particle layer by one frame. Live particles are aged, carried from keyframe to
 * keyframe and moved by radial, tangential and gravity accelerations, and ended ones are removed.
 * Then each emitter context emits new particles at the emission interval. Update drives it:
 * ProcessLifeTime tells whether a particle is still before its next keyframe, NextKeyFrame sets
 * the per-second rates that carry it there, and StepParticle applies rates and physics. Particles
 * sit in the layer's pinned byte buffer as Particle5488712 records, the first ParticlesCount of
 * them live. A new particle needs InitParticle, then NextKeyFrame, before aging, as only
 * NextKeyFrame fills its rates.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5488856 : LayerUpdater
    {
        /// <summary>
        /// Update casts the layer's byte buffer to Particle5488712 records, so this size is what
        /// lets a buffer hold a given number of particles.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills the fixed and starting fields of the particle at the given slot but leaves its
        /// per-second rates unset. delta is the caller's leftover time divided by the frame time,
        /// so it runs from 0 for a particle emitted at the end of the frame to 1 for one emitted at
        /// its start.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D rawDir;
            ref Emitter emitter = ref layer.Emitter;
            // A draw v becomes 1 - 2v, so v from 0 to 1 gives a factor from 1 down to -1. For
            // example, v = 0.25 gives 0.5, and LifeTime 2 with variance 1 yields 2.5 seconds.
            float invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;

            // Get the random lifetime within the range

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * invRandMaxTimesTwoMinusOne;

            // ProcessLifeTime compares ElapsedTime with the start of the keyframe at
            // KeyFrameIndex, so both must start at zero before NextKeyFrame advances the index.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Compute the catch up emit position between the previous and the current emitter position

            Vector2D timeVector;

            // The new position slides back toward PrevPosition in proportion to delta. With
            // Position (10,0), PrevPosition (0,0) and delta 0.5, EmitPosition is (5,0), where the
            // emitter was halfway through the frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out timeVector);
            Vector2D.Multiply(in timeVector, delta, out timeVector);

            Vector2D.Add(in emitterContext.Position, in timeVector, out particle->EmitPosition);

            // Get the position and direction of particle which is position/direction of emitter + position/direction of emitter function

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out rawDir);

            // Each axis gets its own draw. With variance 4 and v = 0.75 the offset is (0.75*2-1)*4
            // = 2.
            float randValue = random.NextFloat();

            rawDir.X += (randValue * 2 - 1) * emitter.PositionVariance.X;
            // Subtracting origin makes the offset relative to origin before the matrix is applied.
            rawDir.X += emitter.EmitterPosition.X - origin.X;

            randValue = random.NextFloat();

            rawDir.Y += (randValue * 2 - 1) * emitter.PositionVariance.Y;
            rawDir.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is used, so Position is an offset from EmitPosition,
            // and RenderPosition adds the two.
            particle->Position.X = transform.A * rawDir.X + transform.B * rawDir.Y;
            particle->Position.Y = transform.C * rawDir.X + transform.D * rawDir.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Angle and its variance are in degrees and become radians only here.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * invRandMaxTimesTwoMinusOne), out float cosine, out float sine);

            // The same matrix rotates the unit direction. No speed factor is applied, so this
            // transformed unit vector is the starting velocity that StepParticle integrates.
            particle->Direction.X = transform.A * cosine + transform.B * sine;
            particle->Direction.Y = transform.C * cosine + transform.D * sine;

            // Get the random acceleration of the particle

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Both accelerations act along and across the particle's offset from EmitPosition in
            // StepParticle, not along its velocity.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * invRandMaxTimesTwoMinusOne;

            // Get the random color, size and the frame of the particle

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Every channel and property below takes its own draw in a fixed order. Reordering
            // them changes which random value each gets for the same generator state.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Only the X size is kept per particle, and StepParticle copies it to RenderSizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // When the frame flag is set, NextKeyFrame replaces this FrameSpeed with a rate that
            // reaches the next keyframe's frame.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * invRandMaxTimesTwoMinusOne;
        }

        /// <summary>
        /// Runs in two passes, first aging, advancing and removing live particles, then emitting
        /// new ones per emitter context. Both passes share the random generator and the one physics
        /// context built here.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // The 0.001 scale turns frameTime into seconds. Its reciprocal turns a leftover time
            // into the fraction of the frame passed to InitParticle as delta.
            float timeInSeconds = frameTime * 0.001f;
            float inverseLifeTime = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesData;
                // One context on the stack per call carries the layer's total elapsed time and the
                // gravity scaled for this call.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not reached its next keyframe, so it is simply
                    // moved for the whole frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-removal moves the last live particle into slot i, so particle
                            // order is not kept. If i was the last slot, it copies onto itself and
                            // the loop then ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time is taken back because the repeated ProcessLifeTime call
                            // adds it again. For example, elapsed 1.05 becomes 1.04 with a 0.01 s
                            // frame and returns to 1.05 against the new keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is examined again, either holding the swapped-in particle or the
                        // same particle at its new keyframe. A particle that passes several
                        // keyframes in one frame walks through them one by one before it moves.
                        i--;
                    }
                }

                // Called once per frame, before any emitter context emits.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The limit is clamped to Capacity, so emission never writes a slot at or beyond
                // Capacity.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // With a rate of zero or less, no context's ElapsedTime or EmitCount advances.
                if (emissionRate > 0)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        float time = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;

                        // A Duration of -1 means the context emits with no time limit. Otherwise
                        // it stops once its elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1f || time <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped only for the full 0-to-1 window. Outside
                            // the window, EmitCount is left unchanged, so no backlog builds up.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float minEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float maxEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
                                    continue;
                            }

                            // EmitCount carries leftover seconds between frames. With 0.01 left, a
                            // 0.016 s frame and an interval of 0.01, temp is 0.026, which emits
                            // two particles and leaves 0.006.
                            float temp = emitterContext.EmitCount + timeInSeconds;

                            while (temp >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                temp -= emissionRate;

                                // Each particle is aged by the temp left after its own interval.
                                // In the example, the first gets 0.016, so its delta of 1 puts it
                                // at PrevPosition, and the second gets 0.006, giving a delta of
                                // 0.375.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], temp * inverseLifeTime);
                                // Sets the rates toward keyframe 1 before the particle is aged.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, temp);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // ParticlesCount grows only for a kept particle. A dropped one
                                    // leaves its slot to be overwritten by the next emission.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], temp);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This applies only when the limit stopped the loop. The backlog is
                            // cut to under one interval, so 0.035 with an interval of 0.01 keeps
                            // 0.005 instead of bursting later.
                            if (temp >= emissionRate)
                                temp %= emissionRate;

                            emitterContext.EmitCount = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time, then tests it against the next keyframe's start. With LifeTime 2 and
        /// StartTimePercent 0.5, this returns true until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Only gravity is scaled, and it is written into the shared context used by every
            // StepParticle call in this frame.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies one time step: linear rates from NextKeyFrame to color, size and frame, then the
        /// accelerations to velocity and velocity to position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // Update values

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Each channel moves at the fixed rate NextKeyFrame computed, so it lands on its
            // target when the next keyframe starts.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Update directions and positions

            Vector2D forceOfSuction = Vector2D.Zero;
            Vector2D direction;

            // Radial and tangential accelerations need a direction away from EmitPosition. A
            // particle exactly at its emit point gets gravity only.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out direction);

                // (y, -x) is perpendicular to the offset. For example, the offset (1,0) gives the
                // tangent (0,-1).
                Vector2D tangent = new Vector2D(direction.Y, -direction.X);

                // A positive radial acceleration pushes away from EmitPosition, and a negative one
                // pulls toward it.
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                forceOfSuction.X = direction.X + tangent.X;
                forceOfSuction.Y = direction.Y + tangent.Y;
            }

            forceOfSuction.X += context->Gravity.X;
            forceOfSuction.Y += context->Gravity.Y;

            // Velocity is updated first and position then uses the new velocity. Swapping these
            // steps changes every trajectory.
            particle->Direction.X += forceOfSuction.X * timeInSeconds;
            particle->Direction.Y += forceOfSuction.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Advances the particle to the next keyframe and sets per-second rates that reach that
        /// keyframe's values, with variance, exactly when it starts. It returns false only when the
        /// particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe, the particle is removed, or restarted at keyframe 0 when
            // Loopback is set. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // A restart keeps the current color, size and frame. It goes straight on to set
                // rates toward keyframe 1, so values are never reset to keyframe 0.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which properties animate toward the next
            // one.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float inverseLifeTime, randMaxTimesTwoMinusOne, value, g, b, a;

            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
            // These are seconds left until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2, 0.8 remain.
            float remainTimeInPercent = nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            inverseLifeTime = 1.0f / remainTimeInPercent;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                value = nextFrame.Color.R;

                // Continuing that example, going from 1 to a target of 0 over 0.8 s gives a rate
                // of -1.25 per second.
                particle->DeltaColorR = (value + nextFrame.ColorVariance.R * randMaxTimesTwoMinusOne - particle->ColorR) * inverseLifeTime;
            }
            else
            {
                // With the flag clear, the channel holds its current value until the next
                // keyframe.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                g = nextFrame.Color.G;

                particle->DeltaColorG = (g + nextFrame.ColorVariance.G * randMaxTimesTwoMinusOne - particle->ColorG) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                b = nextFrame.Color.B;

                particle->DeltaColorB = (b + nextFrame.ColorVariance.B * randMaxTimesTwoMinusOne - particle->ColorB) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;
                a = nextFrame.Color.A;

                particle->DeltaColorA = (a + nextFrame.ColorVariance.A * randMaxTimesTwoMinusOne - particle->ColorA) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * randMaxTimesTwoMinusOne - particle->SizeX) * inverseLifeTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This draw is taken whether or not the frame flag is set, so each call uses the same
            // number of draws in its frame step.
            randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // The frame flag set means Frame is driven to the next keyframe's frame in the
                // remaining time.
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * randMaxTimesTwoMinusOne - particle->Frame) * inverseLifeTime;
            }
            else
            {
                // Otherwise FrameSpeed goes back to the emitter's speed with a fresh variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randMaxTimesTwoMinusOne;
            }

            return true;
        }
    }
}
