/*
 * Simulates one layer of particles that act as emitters for other layers. Update runs once per
 * frame: it ages and moves the existing particles, removes those that run out, and spawns new ones
 * from the layer's emitter contexts. Update calls ProcessLifeTime and NextKeyFrame to move a
 * particle from one keyframe to the next, StepParticle to integrate its color, size and motion,
 * and InitParticle to create particles. Each live particle drives the birth layer's emitter
 * context at the same index, refreshed every frame. A particle that ends hands its final state to
 * a new emitter context in the death layer. Particles are stored as raw structs in the layer's
 * byte buffer, and a removed particle is replaced by the last one.
 */
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Works on Particle7585864 structs and KeyFrame2 keyframes. Every per-particle helper takes a
    /// raw pointer into the layer's particle buffer, so callers must keep that buffer pinned while
    /// they call them, as Update does with its fixed block.
    /// </summary>
    public class LayerUpdater2138293743 : LayerUpdater
    {
        /// <inheritdoc />
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Initiale particle properties from the emitter.
        /// </summary>
        /// <param name="random">The random number generator to use during initialization.</param>
        /// <param name="layer">The layer that contains the emitter.</param>
        /// <param name="emitterContext">The emitter contextual information.</param>
        /// <param name="origin">The origin coordinates of the particle system.</param>
        /// <param name="transform">The scale transformation for position value</param>
        /// <param name="particle">The pointer to the particle to initialize.</param>
        /// <param name="delta">The delta milliseconds.</param>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            // emitPosition holds the spawn offset before the matrix is applied. The direction is
            // derived from this untransformed offset, and only afterwards mapped through the same
            // matrix.
            Vector2D emitPosition, emitDirection;
            Vector2D randomVector2;
            float randomValue;
            ref Emitter emitter = ref layer.Emitter;

            // Each random factor here is 1 - 2u, where u comes from NextFloat, so u = 0.25 gives
            // 0.5 and u = 0.75 gives -0.5. Each variance therefore spreads the value both above
            // and below its base.
            randomValue = 1f - random.NextFloat() * 2f;
            // For example, LifeTime 2 with LifeTimeVariance 0.5 and a factor of 0.5 gives a
            // lifetime of 2.25.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;

            // Initialize key frames.
            particle->KeyFrameIndex = 0;
            // ElapsedTime is the particle's total age. ProcessLifeTime compares it with
            // StartTimePercent * LifeTime of the target keyframe. Index 0 here is advanced to 1 by
            // the NextKeyFrame call that follows every InitParticle in Update.
            particle->ElapsedTime = 0;

            // Initialize phyciscs system parameters.

            // Emit position caculations.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D directionDelta);
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 anchors at
            // the current context position and delta 1 at the previous one. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, the anchor is (7.5,0). This spreads particles
            // spawned within one frame along the parent's path.
            Vector2D.Multiply(in directionDelta, delta, out directionDelta);
            // EmitPosition stays fixed for the particle's life. Motion changes only the local
            // Position offset, and the drawn position is the anchor plus that offset.
            Vector2D.Add(in emitterContext.Position, in directionDelta, out particle->EmitPosition);

            // The layer's emitter function chooses the base spawn offset. Update calls its Prepare
            // once per frame, before any particle is emitted.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

            randomVector2.X = random.NextFloat();
            // Uniform jitter of up to PositionVariance.X either way, then a shift by the emitter
            // position relative to origin. With a variance of 4 and u = 0.75, the offset grows by
            // 2.
            emitPosition.X += (randomVector2.X * 2f - 1f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            randomVector2.Y = random.NextFloat();
            emitPosition.Y += (randomVector2.Y * 2f - 1f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part A B / C D of the matrix is applied. There is no translation,
            // because EmitPosition already carries the anchor.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition is set here so that a particle has a drawable position even before
            // StepParticle first runs on it.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction caculations.
            emitDirection.X = emitPosition.X + emitter.DirectionOrigin.X;
            // The direction points away from the point at minus DirectionOrigin, through the spawn
            // offset. A DirectionOrigin of zero makes particles fly radially out from the emitter
            // centre.
            emitDirection.Y = emitPosition.Y + emitter.DirectionOrigin.Y;
            // A zero vector is left unnormalized, which avoids a division by zero. Such a particle
            // then starts with only its inherited speed.
            if (emitDirection.X != 0 || emitDirection.Y != 0)
                Vector2D.Normalize(in emitDirection, out emitDirection);

            // The matrix is applied after normalization, so a matrix that scales also changes this
            // vector's length before speed multiplies it.
            particle->Direction.X = transform.A * emitDirection.X + transform.B * emitDirection.Y;
            particle->Direction.Y = transform.C * emitDirection.X + transform.D * emitDirection.Y;

            // Speed caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            // The speed is a base value plus or minus its variance, and it multiplies the
            // transformed unit direction. Direction is used as the velocity in StepParticle.
            float speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // RadialAccel caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            // RadialAccel acts along the particle's offset from its anchor in StepParticle.
            // TangentialAccel acts at right angles to that offset.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            // TangentialAccel caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;

            // Speed inheritance caculations.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // A fraction of the context's Direction, which Update copies from the parent
            // particle's velocity, is added after the speed scaling. With SpeedInheritance 0.5 and
            // a parent velocity of (10,0), (5,0) is added.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // This is a linear blend between the first keyframe's color and the context color.
            // With keyframe R 1, context R 0.2 and ColorInheritance 0.5, R becomes 0.6 before the
            // variance is added.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            // Size caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size is inherited the same way as color, through SizeInheritance.
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            // RenderSizeX starts equal to SizeX. StepParticle recopies it every step before the
            // turbulence adjustment, so that adjustment never builds up in SizeX.
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomValue;
            particle->RenderSizeY = particle->SizeY;

            // Frame caculations.
            randomValue = 1f - random.NextFloat() * 2f;
            // The starting frame comes from the first keyframe. NextKeyFrame may replace
            // FrameSpeed right after this.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1f - random.NextFloat() * 2f;
            // This emitter-based FrameSpeed survives only if the first keyframe's Frame flag is
            // off. Otherwise NextKeyFrame recomputes it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        /// <inheritdoc />
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds, inverseTimeInSeconds;
            // frameTime is in milliseconds. For example, 16 ms gives 0.016 s and an inverse of
            // 62.5. The inverse turns leftover emission time into the 0..1 delta used by
            // InitParticle.
            timeInSeconds = frameTime * 0.001f;
            inverseTimeInSeconds = 1f / timeInSeconds;

            // This layer clock scrolls the turbulence sampling position in StepParticle.
            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte buffer lets it be read as an array of particle structs. All
            // pointers below are valid only inside this block.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                // for fast accessibility
                Particle7585864* particles = (Particle7585864*)particlesPtr;

                // update particles
                Layer birthLayer = layer.BirthLayer, deathLayer = layer.DeathLayer;

                // physics context
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // The physics context lives on the stack for this call only and is shared by every
                // StepParticle call in this frame.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled by the scene scale once per frame, not once per
                // particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // false means the particle's age has reached the start time of the keyframe it
                    // is heading to.
                    if (!ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        // false means there is no next keyframe and no loopback, so the particle
                        // ends here.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // remove emitter [i] from birthLayer
                            birthLayer.RemoveEmitter(i);

                            // emit a new emitter to the deathLayer, which will spawn new particles
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            // EmitCount carries the leftover emission time between frames, so zero
                            // means no time is banked.
                            emitterContext.EmitCount = 0; // Normal emission takes precedence over initial emission.
                            emitterContext.LifeTime = particles[i].LifeTime;

                            // If the random value exceeds the emission probability, the emitter's elapsed time starts at float.MinValue instead of zero.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                            // This is swap-remove: the last particle moves into slot i, so
                            // particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This cancels the time added above, because slot i is checked again
                            // through i--. Without it the same frame would age the particle twice.
                            // After a loopback reset the age ends up back at 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is revisited, holding either the particle moved in from the end
                        // or the same particle aimed at its next keyframe. This repeats until the
                        // particle fits inside a keyframe window or ends.
                        i--;
                        continue;
                    }

                    // step particle forward
                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);

                    // update emitter contexts
                    ref EmitterContext emitterContext2 = ref birthLayer.EmitterContexts[i];
                    // PrevPosition takes the old position before it is overwritten. This gives the
                    // child emitter the path it moved along this frame, which InitParticle uses to
                    // spread its spawns.
                    emitterContext2.PrevPosition = emitterContext2.Position;
                    emitterContext2.Position = particles[i].RenderPosition;
                    emitterContext2.Direction = particles[i].Direction;
                    emitterContext2.Color.R = particles[i].ColorR;
                    emitterContext2.Color.G = particles[i].ColorG;
                    emitterContext2.Color.B = particles[i].ColorB;
                    emitterContext2.Color.A = particles[i].ColorA;
                    emitterContext2.Size.X = particles[i].RenderSizeX;
                    emitterContext2.Size.Y = particles[i].RenderSizeY;
                }

                // emit new particles
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // If ParticleLimit exceeds the buffer capacity, it is clamped down, so writes at
                // particles[ParticlesCount] stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                particleLimit = (particleLimit > layer.Capacity) ? layer.Capacity : particleLimit;

                // spawn initial particles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitters[i];

                    // The initial burst is emitted all at once, up to the particle limit. Whatever
                    // does not fit stays in EmitParticleCount and is retried in a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 anchors the particle at the context's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        // This sets the deltas toward the second keyframe. These particles are
                        // neither aged nor stepped this frame; that starts with the next Update.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Since the initial particles do not require lifetime handling and physics simulation, they can be output directly to the next layer.
                        ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();
                        emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext1.PrevPosition = emitterContext1.Position;
                        emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext1.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        // The new child context gets its own initial burst from the birth layer's
                        // settings.
                        emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext1.EmitCount = 0; // Normal emission takes precedence over initial emission.
                        emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;

                        // If the random value exceeds the emission probability, the emitter's elapsed time starts at float.MinValue instead of zero.
                        emitterContext1.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                        // The slot is committed only after its birth emitter is added, which keeps
                        // particle i and birth context i in step.
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // new particles emitting, emit form emitters
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between emitted particles. A value
                // of 0 or below turns off emission over time.
                float emissionTime = emitterEnvironment.EmissionRate;
                if (emissionTime > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitters[i];
                        // startTime is the context's age after this frame is added.
                        float startTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (startTime < 0) continue;
                        // A Duration of -1 means the emitter keeps emitting without limit.
                        if (emitterEnvironment.Duration == -1 || startTime <= emitterEnvironment.Duration)
                        {
                            float localElapsedTime;

                            // control particle emission within a certain time range
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                // The window is measured against the context's LifeTime, which is
                                // the parent particle's lifetime. With 0.2 and 0.8 and a lifetime
                                // of 2, emission happens only between 0.4 s and 1.6 s of context
                                // age.
                                float startTimeScale = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTimeScale = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTimeScale || emitterContext.ElapsedTime > endTimeScale)
                                    continue;
                            }

                            // Banked time plus this frame's time decides how many particles are
                            // due this frame.
                            localElapsedTime = emitterContext.EmitCount + timeInSeconds;
                            // For example, with emissionTime 0.01, banked time 0 and a frame of
                            // 0.025, the first particle is left with 0.015 (delta 0.6) and the
                            // second with 0.005 (delta 0.2). The remaining 0.005 is banked.
                            while (localElapsedTime >= emissionTime && layer.ParticlesCount < particleLimit)
                            {
                                localElapsedTime -= emissionTime;

                                // After the subtraction, localElapsedTime is how long the particle
                                // has existed by the end of the frame. The ratio to the frame time
                                // places older particles nearer the context's previous position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], localElapsedTime * inverseTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, localElapsedTime);
                                // A particle whose leftover age already passes keyframes is moved
                                // through them. If NextKeyFrame ends it, the count is not
                                // increased, so the slot is simply overwritten by the next spawn.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // emit a new emitter to the birthLayer, which will spawn new particles
                                    ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step, so the child
                                    // emitter sees the movement during the particle's leftover
                                    // age.
                                    emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // The particle is stepped by its own age instead of the whole
                                    // frame, to match the moment it was born.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], localElapsedTime);

                                    emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterContext1.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    emitterContext1.EmitCount = localElapsedTime - timeInSeconds;
                                    emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;

                                    // If the random value exceeds the emission probability, the emitter's elapsed time starts at float.MinValue instead of zero.
                                    emitterContext1.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop can stop at the particle limit with time still owed. The
                            // modulo drops whole missed intervals, so they do not pile up into a
                            // burst later; for example 0.035 with emissionTime 0.01 becomes 0.005.
                            if (localElapsedTime >= emissionTime) localElapsedTime %= emissionTime;
                            emitterContext.EmitCount = localElapsedTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Modify the life time of the specified particle.
        /// </summary>
        /// <param name="particle">The pointer of the specified particle.</param>
        /// <param name="keyFrames">The key frame structure array.</param>
        /// <param name="timeInSeconds">The delta time.</param>
        /// <returns>True if the specified particle is alive, otherwise false.</returns>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime is the particle's total age since spawn or since its last loopback, not
            // its time within the current keyframe.
            particle->ElapsedTime += timeInSeconds;
            // KeyFrameIndex points at the target keyframe. With LifeTime 2 and a target
            // StartTimePercent of 0.5, the particle stays in this segment until its age reaches
            // 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Convert simple physics system parameters to context parameters related to scene scaling ratios.
        /// </summary>
        /// <param name="environment">The source parameters.</param>
        /// <param name="scale">The scale of the scene.</param>
        /// <param name="context">The destination physics system parameters context.</param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // gravity and wind
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            // Gravity and wind are scaled here, while the other physics settings are read unscaled
            // from the environment in StepParticle.
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Transform the specified particle according to sime physics properties.
        /// </summary>
        /// <param name="physicsEnvironment">The physics system properties context.</param>
        /// <param name="context">The physics environment context.</param>
        /// <param name="particle">The pointer of the specified particle context.</param>
        /// <param name="timeInSeconds">The delta time (secounds).</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            // update particle
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Color, size and frame move linearly using the per-second deltas that NextKeyFrame
            // set for the current keyframe segment.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is reset from SizeX on every step, before turbulence adds its offset
            // further down.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            ///// step physics
            Vector2D acceleration = Vector2D.Zero;

            // radial acceleration
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // The radial direction is the particle's unit offset from its anchor. It is
                // skipped at the anchor itself, where normalizing would divide by zero.
                Vector2D.Normalize(in particle->Position, out Vector2D radial);
                // (y, -x) turns the radial direction a quarter turn, so radial (1,0) gives
                // tangential (0,-1).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            // gravity
            acceleration.X += context->Gravity.X;
            // Gravity is a constant acceleration, already scaled by the scene scale.
            acceleration.Y += context->Gravity.Y;

            // magnetic
            Vector2D winding = new Vector2D((physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);
            // The magnetic pull grows with the distance between the particle's world position,
            // anchor plus offset, and MagneticPoint, scaled by MagneticForce.
            Vector2D.Add(in acceleration, in winding, out acceleration);

            // air resistance
            Vector2D airResistance = new Vector2D(-particle->Direction.X, -particle->Direction.Y) * physicsEnvironment.AirResistance;
            // Air resistance is linear drag opposite the current velocity.
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // motion
            particle->Direction.X += acceleration.X * timeInSeconds;
            // Velocity is updated before position, so the position step below uses the new
            // velocity.
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly and never builds up velocity.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // RenderPosition is rebuilt from anchor plus offset each step, so the blend, curve and
            // turbulence offsets below never build up in Position.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // handle blend
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // bezier curve
            float timeScale = particle->ElapsedTime / particle->LifeTime;
            // The curve parameter is the age fraction, so a looping particle restarts the curve at
            // its loopback.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, timeScale, out Vector2D bezierOffset);

            Vector2D.Add(in particle->RenderPosition, in bezierOffset, out particle->RenderPosition);

            // turbulence
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The sampling point scrolls with the layer clock, and the cast to int drops the
            // fraction.
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // To prevent negative values from appearing in the mirror position.
            x = (x < 0) ? -x : x;
            y = (y < 0) ? -y : y;

            // Mirror positioning, used to calculate the sampling coordinates of the turbulence map.
            int xi = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yi = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            // xi and yi count how many map widths and heights fit, and texCoord is the remainder
            // inside that tile. A map width or height of zero would divide by zero.
            int texCoordX = x - xi * physicsEnvironment.TurbulenceMapImageSize.Width;
            int texCoordY = y - yi * physicsEnvironment.TurbulenceMapImageSize.Height;

            // calculate mirror projection sampling coordinates.
            texCoordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (texCoordX << 1)) * (xi & 1);
            // On odd tiles the coordinate becomes Size - 1 - t, so the map repeats mirrored with
            // no seams. With a width of 64 and x = 70, xi is 1 and t is 6, which mirrors to 57.
            texCoordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (texCoordY << 1)) * (yi & 1);

            float timeAlpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            // Turbulence fades in linearly over TurbulenceFadeInTime and then stays at full
            // strength.
            timeAlpha = (timeAlpha > 1) ? 1 : timeAlpha;

            // Sample the turbulence map to calculate the values of the turbulence at the XY axis.
            byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
            // The map is read as one byte per pixel, row by row. X samples the pixel at (tx, ty),
            // and Y samples the vertically flipped row H-1-ty.
            Vector2D turbulence = new Vector2D(turbulenceMap[texCoordX + texCoordY * physicsEnvironment.TurbulenceMapImageSize.Width],
                turbulenceMap[texCoordX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - texCoordY) * physicsEnvironment.TurbulenceMapImageSize.Width]);
            Vector2D.Multiply(in turbulence, (1f / 255f) * 2, out turbulence);
            // Bytes are mapped from 0..255 to -1..1, so 0 gives -1 and 255 gives 1.
            Vector2D.Subtract(in turbulence, 1f, out turbulence);

            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * timeAlpha, out Vector2D position);
            // The turbulence offset changes only the drawn position, never Position, so it does
            // not build up over frames.
            Vector2D.Add(in particle->RenderPosition, in position, out particle->RenderPosition);

            // modify render size
            float sizeMultiplier = physicsEnvironment.TurbulenceAffectSize * timeAlpha;
            particle->RenderSizeX += turbulence.X * sizeMultiplier;
            // The size turbulence is applied, then negative sizes are clamped to 0.
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            particle->RenderSizeY += turbulence.Y * sizeMultiplier;
            if (particle->RenderSizeY < 0) particle->RenderSizeY = 0;
        }

        /// <summary>
        /// Update the specified particle to the next key frame.
        /// </summary>
        /// <param name="random">The random number generator to get random variance value for the next key frame.</param>
        /// <param name="emitter">The emitter structure to retrieve speed and frame speed properties.</param>
        /// <param name="keyframes">The key frame structure array.</param>
        /// <param name="particle">The pointer of the particle to update.</param>
        /// <returns>False to state the specified particle have no next key frame.</returns>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // The particle is at the last key frame. It either ends, or loops back to frame 0 with
            // its age reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A particle ends at its last keyframe unless Loopback is set, there are at least
                // two keyframes and its lifetime is positive.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                // Resetting the age to 0 makes ProcessLifeTime measure the next segment from the
                // start again.
                particle->ElapsedTime = 0;
            }

            // get current key frame
            ref KeyFrame2 curKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // get next key frame's updating flags
            ParticlesFlags updateFlags = curKeyFrame.UpdateFlags;

            // move to next
            particle->KeyFrameIndex++;

            // UpdateFlags of the keyframe being left decide which properties move toward the next
            // keyframe. Properties without the flag keep their current value.
            float inverseLifeTime, randomValue;
            float colorVariance, sizeVariance;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // caculate lifetime's inverse for interpolation
            inverseLifeTime = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                colorVariance = nextKeyFrame.Color.R;
                // Continuing the example, a ColorR of 0.2 heading to 1 with no variance gives
                // about 1.333 per second.
                particle->DeltaColorR = (colorVariance + nextKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * inverseLifeTime;
            }
            else particle->DeltaColorR = 0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                colorVariance = nextKeyFrame.Color.G;
                particle->DeltaColorG = (colorVariance + nextKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * inverseLifeTime;
            }
            else particle->DeltaColorG = 0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                colorVariance = nextKeyFrame.Color.B;
                particle->DeltaColorB = (colorVariance + nextKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * inverseLifeTime;
            }
            else particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                colorVariance = nextKeyFrame.Color.A;
                particle->DeltaColorA = (colorVariance + nextKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * inverseLifeTime;
            }
            else particle->DeltaColorA = 0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                // Size targets take their own random variance in the same way as color.
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * inverseLifeTime;
            }
            else particle->DeltaSizeX = 0f;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * randomValue - particle->SizeY) * inverseLifeTime;
            }
            else particle->DeltaSizeY = 0f;

            // This random value is drawn whether or not the Frame flag is set. Without the flag it
            // picks a fresh emitter-based FrameSpeed.
            randomValue = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomValue - particle->Frame) * inverseLifeTime;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;

            // true tells Update to keep the particle and check its age again against the new
            // target keyframe.
            return true;
        }
    }
}
