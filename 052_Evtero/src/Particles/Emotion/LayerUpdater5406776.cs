namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;
    using Evtero.Utils;

    /// <summary>
    /// Particle updater whose particles carry ColorG, ColorA, SizeX and Frame; each value starts
    /// from key frame 0 plus a random variance and then moves linearly toward the next key frame's
    /// randomized target.
    /// </summary>
    public class LayerUpdater5406776 : LayerUpdater
    {
        /// <summary>
        /// Gets the size, in bytes, of the particle structure.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5406728);

        /// <summary>
        /// Initializes a particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5406728* particle, float delta)
        {
            Vector2D vec;

            // Sets up the particle life time.
            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat into a signed factor; with LifeTime 2 and LifeTimeVariance 0.5 the
            // lifetime ends up between 1.5 and 2.5 seconds, assuming NextFloat returns values in
            // [0, 1].
            float number = 1.0F - (random.NextFloat() * 2.0F);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * number);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;

            // Interpolates the particle emit position.
            Vector2D step = default;
            // Interpolates between the emitter's previous and current positions by the leftover
            // emit time, so a moving emitter spreads its particles along its path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out step);
            Vector2D.Multiply(in step, delta, out step);
            Vector2D.Add(in emitterContext.Position, in step, out particle->EmitPosition);

            // Sets up the particle position.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vec);
            number = random.NextFloat();
            vec.X += ((number * 2.0F) - 1.0F) * emitter.PositionVariance.X;
            vec.X += emitter.EmitterPosition.X - origin.X;
            number = random.NextFloat();
            vec.Y += ((number * 2.0F) - 1.0F) * emitter.PositionVariance.Y;
            vec.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform applies; the translation comes from EmitPosition,
            // which is added back into RenderPosition.
            particle->Position.X = (transform.A * vec.X) + (transform.B * vec.Y);
            particle->Position.Y = (transform.C * vec.X) + (transform.D * vec.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Sets up the particle direction.
            number = 1.0F - (random.NextFloat() * 2.0F);
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * number)), out float cos, out float sin);
            // Direction goes through the same matrix as the position offset, so a rotated effect
            // also turns its emission angle.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Sets up the particle speed.
            number = 1.0F - (random.NextFloat() * 2.0F);
            // Scaling the unit direction by the speed makes Direction a velocity in units per
            // second.
            number = emitter.Speed + (emitter.SpeedVariance * number);
            particle->Direction.X *= number;
            particle->Direction.Y *= number;

            // Sets up the remaining properties.
            // ColorG
            number = 1.0F - (random.NextFloat() * 2.0F);
            // Key frame 0 must exist; nothing here checks for an empty KeyFrames array.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * number;

            // ColorA
            number = 1.0F - (random.NextFloat() * 2.0F);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * number;

            // SizeX
            number = 1.0F - (random.NextFloat() * 2.0F);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * number;

            // Frame
            number = 1.0F - (random.NextFloat() * 2.0F);
            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * number);

            // FrameSpeed
            number = 1.0F - (random.NextFloat() * 2.0F);
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * number);
        }

        /// <summary>
        /// Updates the given particles layer.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; a zero frameTime makes the inverse infinite.
            float timeInSeconds = frameTime * 0.001F;
            float timeInSecondsInverted = 1.0F / timeInSeconds;

            // Updates the elapsed time.
            layer.ElapsedTime += timeInSeconds;

            // ParticlesData must hold at least Capacity * ParticleSize bytes, because it is read
            // as an array of Particle5406728.
            fixed (byte* pointer = layer.ParticlesData)
            {
                Particle5406728* particles = (Particle5406728*)pointer;
                
                // Caches the environment context.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);
                
                // Manages all the particles.
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
                    // Checks if the current particle is still alive.
                    if (ProcessLifeTime(&particles[index], layer.KeyFrames, timeInSeconds))
                    {
                        // Iterates the particle state.
                        StepParticle(in layer.PhysicsEnvironment, environmentContext, &particles[index], timeInSeconds);
                        continue;
                    }

                    // If there are no more nexts keys, kills the particle.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[index]))
                    {
                        // Removes the dead particle by swapping its contents with the last
                        // particle.
                        layer.ParticlesCount--;
                        // Moving the last particle into the freed slot keeps the live ones packed
                        // in O(1), at the cost of their order.
                        particles[index] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[index].ElapsedTime -= timeInSeconds;
                    }

                    // The index points back to this exactly point: a dead particle's slot now
                    // holds the last particle, and a particle on a new key frame gets the frame
                    // time taken back above once more and is stepped by the full frame.
                    index--;
                }

                // Runs once per frame, before any Emit call.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Caches the particle emitter fields.
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Limited to Capacity, so writing at index ParticlesCount stays inside the buffer.
                uint maxLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxLimit > layer.Capacity)
                {
                    maxLimit = (uint)layer.Capacity;
                }

                // Gets the current emit rate.
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emitRate = emitterEnvironment.EmissionRate;
                // A rate of zero or less disables emission and keeps the while loop below from
                // running forever.
                if (emitRate > 0.0F)
                {
                    // Iterate over all the particles emitters and performs an emit action
                    // if necessary.
                    for (int current = 0; current < layer.EmittersCount; current++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[current];
                        // The emitter's clock advances even on frames where it is skipped, so the
                        // window checks see its real age.
                        float currentTime = emitterContext.ElapsedTime = emitterContext.ElapsedTime + timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (currentTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means no time limit.
                        if (emitterEnvironment.Duration != -1.0F && currentTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // Checks if the emitter must emit using the configured lifetime
                        // percent.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            // Checks if the emitter has reached a scheduled
                            // emit time.
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount accumulates seconds and emitRate is the interval between
                        // particles; a rate of 0.01 with 0.016 s plus 0.005 carried over emits two
                        // particles and keeps 0.001.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        Particle5406728* particle;

                        // Emits all particles.
                        while (emitCount >= emitRate && layer.ParticlesCount < maxLimit)
                        {
                            // The remaining emitCount is how long ago within this frame the
                            // particle was born; it drives both the interpolation and the catch-up
                            // step.
                            emitCount -= emitRate;
                            particle = &particles[layer.ParticlesCount];

                            // Initializes the particle.
                            // Again, we use the particle count as the index.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particle, emitCount * timeInSecondsInverted);
                            // Sets up the deltas toward key frame 1; the result is ignored.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

                            // Performs the last update using the overflowed emit count.
                            // This is necessary since the particle has already performed
                            // and update and must be in the same simulated time state as
                            // the other particles.
                            bool kept = ProcessLifeTime(particle, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, environmentContext, particle, emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        
                        // Reached only when the limit stopped the loop; the modulo drops the
                        // backlog to avoid a burst later.
                        if (emitCount >= emitRate)
                        {
                            // Cleanups the emitCount time, so the emit count
                            // won't overflow on every frame.
                            emitCount %= emitRate;
                        }

                        // Stores the emit count for the next frames computation.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the given particle life time and returns whether the particle is still
        /// alive or not.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5406728* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Transforms the given physic environment parameters into their scaled values and
        /// stores the values to the given environment context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Changes the particle state based upon the current key frame.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5406728* particle, float timeInSeconds)
        {
            // The deltas are per-second rates, so each value lands on its target at the end of the
            // segment.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += (timeInSeconds * particle->FrameSpeed);
            
            // Computes the resulting direction.
            Vector2D dir = Vector2D.Zero;
            
            particle->Direction.X += dir.X * timeInSeconds;
            particle->Direction.Y += dir.Y * timeInSeconds;
            
            // Advances the particle position.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Computes the state of the next key frame for the given particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5406728* particle)
        {
            // Checks if the key frame index has reached maximum. This means the particle
            // must restart its animation. A particle with no lifetime is killed instead.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Kills the particle.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0F;
            }

            // Computes the elapsed time until the next key frame.
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float delta, value, colorVariance;
            ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];
            // The time left until the next key frame; LifeTime 2, StartTimePercent 0.5 and elapsed
            // 0.25 gives 1 / 0.75. A next key frame at or before now makes the divisor zero or
            // negative.
            delta = 1.0F / ((keyFrame2.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

            // The flags come from the key frame being left; when a flag is clear, that value is
            // held constant.
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0F - (random.NextFloat() * 2.0F);
                colorVariance = keyFrame2.Color.G;
                particle->DeltaColorG = (colorVariance + (keyFrame2.ColorVariance.G * value) - particle->ColorG) * delta;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0F - (random.NextFloat() * 2.0F);
                colorVariance = keyFrame2.Color.A;
                particle->DeltaColorA = (colorVariance + (keyFrame2.ColorVariance.A * value) - particle->ColorA) * delta;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0F - (random.NextFloat() * 2.0F);
                particle->DeltaSizeX = (keyFrame2.Size.X + (keyFrame2.SizeVariance.X * value) - particle->SizeX) * delta;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }
            
            // Drawn unconditionally, so the random sequence does not depend on the Frame flag.
            value = 1.0F - (random.NextFloat() * 2.0F);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame2.Frame + (keyFrame2.FrameVariance * value) - particle->Frame) * delta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * value);
            }

            return true;
        }
    }
}
