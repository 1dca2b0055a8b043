/*
 * Advances one particle layer each frame with no child layer. Live particles are aged, their color
 * and size follow keyframe segments, and those past their last keyframe are swap-removed.
 * Particles never move after spawning, because StepParticle only rebuilds the render position from
 * the fixed emit point and offset. Each emitter context then spends accumulated time on new
 * particles at a fixed interval, and InitParticle blends each new particle's starting color toward
 * the context's own color.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater269729792 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads ParticlesData as a packed array of this
        /// struct.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle1294336); } }

        /// <summary>
        /// Seeds a new particle. The `1 - 2r` draws spread each base value by up to plus or minus
        /// its variance, and they are taken in a fixed order that ties results to the random seed.
        /// delta is the fraction of the frame after the emission moment and places the particle
        /// between the context's previous and current positions.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294336* particle, float delta)
        {
            Vector2D randomPosition, position;
            ref Emitter emitter = ref layer.Emitter;

            float variance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. (0,0) now, (8,0)
            // before and delta 0.5 give (4,0).
            Vector2D remPosition = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out remPosition);
            Vector2D.Multiply(in remPosition, delta, out remPosition);
            Vector2D.Add(in emitterContext.Position, in remPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            randomPosition.X = random.NextFloat();
            position.X += (randomPosition.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomPosition.Y = random.NextFloat();
            position.Y += (randomPosition.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position is a rotated and scaled
            // offset from EmitPosition. No velocity is set, and StepParticle never changes this
            // offset.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Each channel is a linear blend of keyframe 0 and the emitter context's color by
            // ColorInheritance, with variance added after blending. E.g. keyframe R 1, context R
            // 0.2 and inheritance 0.25 give 1 * 0.75 + 0.2 * 0.25 = 0.8.
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Size is not inherited; it is keyframe 0's size plus variance.
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
        }

        /// <summary>
        /// Runs one frame in two phases: first live particles are advanced or removed, then
        /// emitters add new ones. frameTime is in milliseconds and is converted to seconds.
        /// </summary>
        public override void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float delta = frameTime * 0.001f;
            float deltaInverse = 1.0f / delta;

            layer.ElapsedTime += delta;

            fixed (byte* bytes = layer.ParticlesData)
            {
                Particle1294336* particles = (Particle1294336*)bytes;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // its target keyframe's start; only then are its color and size stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], delta);
                    }
                    else
                    {
                        // The segment is over. A dead particle is replaced by the last live one,
                        // and an advanced particle has delta taken back. i-- reruns the slot, so
                        // the moved-in particle gets its frame, or the advanced one is re-aged by
                        // delta once against its new keyframe.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= delta;
                        }

                        i--;

                        continue;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission stops at whichever is smaller, the configured limit or the layer
                // capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the seconds between two emissions of one context. Zero
                // or negative ends the frame with no emission, after the particle updates have
                // already run.
                float emissionRateInverse = environment.EmissionRate;

                if (emissionRateInverse <= 0)
                {
                    return;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];
                    float ElapsedTime = context.ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (ElapsedTime < 0)
                    {
                        continue;
                    }

                    // A Duration of -1 means no limit. When set, the emit window is a fraction of
                    // the context's LifeTime. A context skipped by any of these checks keeps its
                    // old EmitCount, so that time is not banked.
                    if (environment.Duration != -1 && ElapsedTime > environment.Duration)
                    {
                        continue;
                    }

                    if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                    {
                        float start = environment.StartEmitTimePercent * context.LifeTime;
                        float end = environment.EndEmitTimePercent * context.LifeTime;

                        if (context.ElapsedTime < start || context.ElapsedTime > end)
                        {
                            continue;
                        }
                    }

                    // EmitCount carries unspent time. E.g. interval 0.01, EmitCount 0.002 and
                    // delta 0.016 give 0.018: one particle is emitted with 0.008 left, at frame
                    // fraction 0.5, and 0.008 is carried over.
                    float remainingTime = context.EmitCount + delta;

                    while (remainingTime >= emissionRateInverse && layer.ParticlesCount < particleLimit)
                    {
                        remainingTime -= emissionRateInverse;

                        // The remaining time is how long before the frame end this particle was
                        // born; as a fraction of delta it places the emit point on the emitter's
                        // path.
                        InitParticle(
                            random, layer, ref emitterContexts[i], in origin, in transform,
                            &particles[layer.ParticlesCount], remainingTime * deltaInverse);

                        // Sets the first segment's deltas from the new starting values; its result
                        // is handled by the loop below.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // A particle whose segment ends within the leftover time moves on to
                        // its next keyframe as a live particle does, and it is not counted
                        // only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, remainingTime);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept == true)
                        {
                            // The partial step applies only the leftover time's color and size
                            // change before the particle is counted.
                            StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], remainingTime);

                            layer.ParticlesCount++;
                        }
                    }

                    // A full interval can remain only when the particle limit stopped the loop. It
                    // is cut below one interval so no burst follows; e.g. 0.025 with interval 0.01
                    // becomes 0.005.
                    if (remainingTime >= emissionRateInverse)
                    {
                        remainingTime %= emissionRateInverse;
                    }

                    emitterContexts[i].EmitCount = remainingTime;
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before the start of the keyframe it
        /// is heading to, at StartTimePercent of its LifeTime.
        /// </summary>
        protected bool ProcessLifeTime(Particle1294336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            
        }

        /// <summary>
        /// Applies linear color and size change over timeInSeconds. RenderSizeX and RenderPosition
        /// are recomputed from SizeX and the unchanging emit point and offset, so render values
        /// carry no offsets of their own.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294336* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves to the next keyframe and sets per-second deltas so flagged channels reach its
        /// values, plus fresh variance, at its start time; returns false only when the particle
        /// should die.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294336* particle)
        {
            // At the last keyframe the particle either dies or, with Loopback, restarts from
            // keyframe 0 with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // After a loop the particle keeps its current color and size; only the index and
                // age restart, so the new segment runs from those values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which channels animate; unflagged
            // channels get zero delta and hold. Random draws happen only for flagged channels, so
            // the flags shift the random sequence.
            ref KeyFrame2 last = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = last.UpdateFlags;

            particle->KeyFrameIndex++;

            float inverseDeltaTime, variance, color;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // E.g. LifeTime 3, target StartTimePercent 1 and age 1 give 1 / 2 = 0.5, so SizeX
            // going from 4 to 10 gets DeltaSizeX 3 per second.
            inverseDeltaTime = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.R;
                particle->DeltaColorR = (color + keyFrame.ColorVariance.R * variance - particle->ColorR) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.G;
                particle->DeltaColorG = (color + keyFrame.ColorVariance.G * variance - particle->ColorG) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.B;
                particle->DeltaColorB = (color + keyFrame.ColorVariance.B * variance - particle->ColorB) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.A;
                particle->DeltaColorA = (color + keyFrame.ColorVariance.A * variance - particle->ColorA) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * variance - particle->SizeX) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
