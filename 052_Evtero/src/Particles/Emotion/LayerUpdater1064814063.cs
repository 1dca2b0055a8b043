/*
 * Advances one particle layer per tick and spawns its new particles. Update first steps each live
 * particle through its keyframe segments, swap-removing particles that run out of keyframes and
 * handing their final state to a new death-layer emitter context. It copies each survivor's state
 * into the birth-layer context at the same index. It then spawns queued burst particles, and then
 * time-based particles at a fixed interval. InitParticle sets starting values, NextKeyFrame
 * computes per-second deltas toward the next keyframe, ProcessLifeTime tells whether the current
 * segment is still running, and StepParticle integrates deltas, forces, blending and turbulence.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Provides an implementation of <see cref="LayerUpdater"/>.
    /// </summary>
    public class LayerUpdater1064814063 : LayerUpdater
    {
        /// <summary>
        /// Gets the size of the particle.
        /// </summary>
        /// <value>
        /// The size of the particle.
        /// </value>
        public unsafe override int ParticleSize
        {
            get
            {
                // Byte size of one Particle7848008, which is the stride Update relies on when it
                // reinterprets layer.ParticlesData as an array of this struct.
                return sizeof(Particle7848008);
            }
        }
        /// <summary>
        /// Represents a method that will be called everytime a new particle created.
        /// </summary>
        /// <param name="random">
        /// The a random number generator used to generate the initial particle properties.
        /// </param>
        /// <param name="layer">
        /// The layer to create the particle from.
        /// </param>
        /// <param name="emitterContext">
        /// The context to create the particle from.
        /// </param>
        /// <param name="origin">
        /// The origin point of the particle system.
        /// </param>
        /// <param name="transform">
        /// The transform matrix to apply to the new particle.
        /// </param>
        /// <param name="particle">
        /// The particle that is being initialized.
        /// </param>
        /// <param name="delta">
        /// The emitter delta (used to interpolate emitter position).
        /// </param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
                                           in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D v;
            // Taken by reference, so every read below sees the layer's current emitter settings
            // without copying the struct.
            ref Emitter emitter = ref layer.Emitter;

            // Emitter
            float v0 = 1f - random.NextFloat() * 2f;

            // Each randomized property follows base plus variance times a value in -1..1, drawn
            // fresh before each use; for example, a LifeTime of 2 with a variance of 0.5 gives a
            // lifetime between 1.5 and 2.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v0;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D pos = default;

            // EmitPosition is Position + (PrevPosition - Position) * delta, so a delta of 0 emits
            // at the context's current position and a delta of 1 at its previous one; with
            // Position (10,0), PrevPosition (0,0) and delta 0.25, the result is (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out pos);
            Vector2D.Multiply(in pos, delta, out pos);
            Vector2D.Add(in emitterContext.Position, in pos, out particle->EmitPosition);

            // Position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D wrkVec); v.X = random.NextFloat();
            // On top of the emitter-function sample, each axis gets uniform jitter of up to
            // ±PositionVariance plus the emitter's offset from the system origin.
            wrkVec.X += (v.X * 2f - 1f) * emitter.PositionVariance.X;
            wrkVec.X += emitter.EmitterPosition.X - origin.X;

            v.Y = random.NextFloat();
            wrkVec.Y += (v.Y * 2f - 1f) * emitter.PositionVariance.Y;
            wrkVec.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part (A, B, C, D) of the transform is applied, with no translation,
            // because Position is stored relative to EmitPosition.
            particle->Position.X = transform.A * wrkVec.X + transform.B * wrkVec.Y;
            particle->Position.Y = transform.C * wrkVec.X + transform.D * wrkVec.Y;

            // RenderPosition is the absolute drawing position; StepParticle later rebuilds it the
            // same way from EmitPosition and Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            wrkVec.X += emitter.DirectionOrigin.X;
            // The launch direction points from the DirectionOrigin-shifted point, so a nonzero
            // DirectionOrigin bends particles away from a purely radial spray.
            wrkVec.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized and stays zero, so such a particle gets no speed
            // from Speed and moves only by inherited speed and forces.
            if (wrkVec.X != 0f || wrkVec.Y != 0f)
            {
                Vector2D.Normalize(in wrkVec, out wrkVec);
            }

            // The unit direction goes through the same 2x2 transform as the position and is then
            // scaled by the randomized speed, making Direction a velocity in units per second.
            particle->Direction.X = transform.A * wrkVec.X + transform.B * wrkVec.Y;
            particle->Direction.Y = transform.C * wrkVec.X + transform.D * wrkVec.Y;
            v0 = 1f - random.NextFloat() * 2f;

            float factor = emitter.Speed + emitter.SpeedVariance * v0;

            particle->Direction.X *= factor;
            particle->Direction.Y *= factor;
            v0 = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v0;

            v0 = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v0;

            // SpeedInheritance adds a fraction of the emitter context's velocity, so particles
            // emitted from a moving parent carry part of its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            v0 = 1f - random.NextFloat() * 2f;

            // Each color channel is blended between keyframe 0 and the context color by
            // ColorInheritance, then jittered; for example, R 1.0, context R 0.2 and an
            // inheritance of 0.5 give 0.6 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * v0;

            v0 = 1f - random.NextFloat() * 2f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v0;
            v0 = 1f - random.NextFloat() * 2f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v0;
            v0 = 1f - random.NextFloat() * 2f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v0;
            v0 = 1f - random.NextFloat() * 2f;

            // Size
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same inheritance blend as color, with SizeInheritance at 0 ignoring
            // the context size and at 1 taking it fully.
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v0;
            // RenderSize starts equal to the base size; StepParticle resets it from the size each
            // step and then adds turbulence.
            particle->RenderSizeX = particle->SizeX;
            v0 = 1f - random.NextFloat() * 2f;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * v0;
            particle->RenderSizeY = particle->SizeY;
            v0 = 1f - random.NextFloat() * 2f;

            // Rotate
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * v0;
            v0 = 1f - random.NextFloat() * 2f;

            // Frame is the starting flipbook frame, and FrameSpeed below is the emitter default,
            // which NextKeyFrame overwrites when the first keyframe carries the Frame flag.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v0;
            v0 = 1f - random.NextFloat() * 2f;

            // Frames
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v0;
        }
        /// <summary>
        /// Updates particles in a specified <see cref="Layer"/>.
        /// </summary>
        /// <param name="layer">
        /// The layer that contains the particles.
        /// </param>
        /// <param name="random">
        /// The random number generator to use.
        /// </param>
        /// <param name="origin">
        /// The origin.
        /// </param>
        /// <param name="transform">
        /// The transformation matrix to apply to the new particles.
        /// </param>
        /// <param name="frameTime">The time for the frame updating.</param>
        /// <remarks>
        /// This method should be called by the <see cref="ParticleSystem"/> every tick.
        /// </remarks>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; 16 ms becomes 0.016 s. A zero frame time makes the
            // inverse below positive infinity.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsInverted = 1f / timeInSeconds;

            // The layer clock drives the turbulence evolution offset through
            // physicContext->ElapsedTime.
            layer.ElapsedTime += timeInSeconds;

            // The particle buffer stays pinned for the whole update, because every helper below
            // works on raw pointers into it.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)data;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Update
                PhysicsEnvironmentContext* physicContext = stackalloc PhysicsEnvironmentContext[1];

                physicContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicContext);

                // The loop sometimes revisits the same index: after a swap-removal a different
                // particle occupies slot i, and after a keyframe advance the same particle needs a
                // fresh lifetime test.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still inside its current keyframe segment after
                    // adding this frame's time, so it is simply integrated.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicContext, &particles[i], timeInSeconds); // Step the particle forward in time according to the rules we've been given.
                    }
                    else
                    {
                        // A false result means the last keyframe was reached without looping, so
                        // the particle dies here.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            birthLayer.RemoveEmitter(i);

                            // The dying particle's final position, velocity, color and size seed a
                            // new death-layer emitter context, and its initial particle count is
                            // queued as a burst.
                            ref EmitterContext deathEmitter = ref deathLayer.AddEmitter();

                            deathEmitter.Position = particles[i].RenderPosition;
                            deathEmitter.PrevPosition = deathEmitter.Position;
                            deathEmitter.Direction = particles[i].Direction;
                            deathEmitter.Color.R = particles[i].ColorR;
                            deathEmitter.Color.G = particles[i].ColorG;
                            deathEmitter.Color.B = particles[i].ColorB;
                            deathEmitter.Color.A = particles[i].ColorA;
                            deathEmitter.Size.X = particles[i].RenderSizeX;
                            deathEmitter.Size.Y = particles[i].RenderSizeY;

                            deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitter.EmitCount = 0f;
                            deathEmitter.LifeTime = particles[i].LifeTime;
                            // A roll at or below EmitProbability starts the context's clock at
                            // zero. Otherwise the clock starts at float.MinValue, which no frame
                            // time can lift back to zero. Its queued initial burst is still
                            // emitted, because the burst loop never checks ElapsedTime.
                            deathEmitter.ElapsedTime = (random.NextFloat() <=
                                deathLayer.EmitterEnvironment.EmitProbability
                                ? 0f
                                : float.MinValue);

                            // Swap-removal: the count drops first, so particles[ParticlesCount] is
                            // the old last particle and is copied over slot i. When i was the last
                            // slot, it copies onto itself.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time was already added by ProcessLifeTime; subtracting it
                            // lets the retest on the next pass add it again without counting it
                            // twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Paired with the loop's i++, this processes slot i again.
                        i--;

                        continue;
                    }

                    // Update context
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Initial spawn
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a very large value in the uint cast and is then
                // clamped to Capacity, so the particle count never exceeds the layer's capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst spawning empties each context's EmitParticleCount at the context's
                    // current position (delta 0). Any count left when the limit is hit stays
                    // queued for later ticks.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0f);
                        // The first NextKeyFrame call moves the new particle from keyframe 0
                        // toward keyframe 1 and sets its deltas. Its return value is ignored here,
                        // so burst particles are kept even with a single keyframe.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();

                        birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitter.PrevPosition = birthEmitter.Position;
                        birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitter.EmitCount = 0f;
                        birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitter.ElapsedTime = (random.NextFloat() <=
                            birthLayer.EmitterEnvironment.EmitProbability
                            ? 0f
                            : float.MinValue);

                        layer.ParticlesCount += 1;
                        emitterContext.EmitParticleCount -= 1;
                    }
                }

                // Spawn new particles
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is compared against accumulated seconds, so it acts as the time
                // between two emissions; 0.1 means one particle every 0.1 s per context.
                float EmissionRate = emitterEnvironment.EmissionRate;

                if (EmissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        // A Duration of -1 lets the context emit for its whole life; any other
                        // value stops emission once the context's elapsed time passes it.
                        if (emitterEnvironment.Duration == -1 || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            float emitCount;

                            // The window is a fraction of the context's LifeTime; for example, 0.2
                            // and 0.8 with a LifeTime of 2 emit only between 0.4 s and 1.6 s.
                            // Outside the window, the continue also skips saving EmitCount, so no
                            // backlog builds up there.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startTimeSeconds = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTimeSeconds = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startTimeSeconds || emitterContext.ElapsedTime > endTimeSeconds)
                                {
                                    continue;
                                }
                            }

                            // Add emission count from last update
                            emitCount = emitterContext.EmitCount + timeInSeconds;

                            // Check for and process emission
                            while (emitCount >= EmissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // After this subtraction, emitCount is how long before the end of
                                // this frame the particle was born. For example, a carry of 0.095
                                // plus 0.016 gives 0.111; subtracting 0.1 leaves 0.011, and the
                                // interpolation delta becomes 0.011/0.016 ≈ 0.69.
                                emitCount -= EmissionRate; // Remove time for this particle

                                // Initialize particle properties
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * timeInSecondsInverted);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Life?
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // If the leftover time already carries the particle past its first
                                // segment, keyframes keep advancing until one holds. If they run
                                // out, the particle is dropped: ParticlesCount is not raised, and
                                // the next spawn overwrites the slot.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();

                                    // Simulate one step
                                    birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // The particle is stepped by the time it has existed within
                                    // this frame. The birth emitter's PrevPosition was recorded
                                    // before the step so that its own emissions can interpolate
                                    // along this first movement.
                                    StepParticle(layer.PhysicsEnvironment, physicContext, &particles[layer.ParticlesCount], emitCount);

                                    // Merge with emitter
                                    birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                    birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The birth context starts its emission accumulator offset by
                                    // this frame's length; for example, 0.011 - 0.016 gives
                                    // -0.005.
                                    birthEmitter.EmitCount = emitCount - timeInSeconds;
                                    birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitter.ElapsedTime = (random.NextFloat() <=
                                        birthLayer.EmitterEnvironment.EmitProbability
                                        ? 0f
                                        : float.MinValue);

                                    layer.ParticlesCount += 1;
                                }
                            }

                            // When the limit stopped the loop, whole missed intervals are
                            // discarded; for example, 0.35 with a rate of 0.1 becomes 0.05, so no
                            // burst of catch-up particles follows.
                            if (emitCount >= EmissionRate)
                            {
                                emitCount %= EmissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When overridden, it update and remove the given particle if it's out of its lifetime.
        /// </summary>
        /// <param name="particle">
        /// The particle to update.
        /// </param>
        /// <param name="keyFrames">
        /// The key frames used to retreive the particle lifetime.
        /// </param>
        /// <param name="timeInSeconds">
        /// The elapsed time in seconds;
        /// </param>
        /// <returns>
        /// <c>true</c> if the particle is still alive, otherwise <c>false</c>.
        /// </returns>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Time is added before the test, so a call with 0 only rechecks the current state.
            particle->ElapsedTime += timeInSeconds;

            // KeyFrameIndex already points at the target keyframe set by NextKeyFrame, so the
            // segment ends at its StartTimePercent of LifeTime; with a LifeTime of 2 and 0.5, the
            // particle stays in this segment while ElapsedTime < 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Transforms the physics parameters of the specified particle layer if needed.
        /// </summary>
        /// <param name="environment">
        /// The physics environment.
        /// </param>
        /// <param name="scale">
        /// The scale to apply.
        /// </param>
        /// <param name="context">
        /// The context to apply the transform.
        /// </param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled once per tick into the shared context, so StepParticle
            // never needs to see the scale.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Steps the time of a particle.
        /// </summary>
        /// <param name="context">
        /// The environment context of the physics the system.
        /// </param>
        /// <param name="particle">
        /// The particle to apply the time step to.
        /// </param>
        /// <param name="timeInSeconds">
        /// The time step to apply to the specified particle.
        /// </param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // Step color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // The color deltas are per-second rates from NextKeyFrame, so linear integration
            // reaches the keyframe target when the segment ends.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Step size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from the base size on every step, so turbulence size offsets
            // never accumulate across steps.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Step rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Step frames
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Compute gravity, magnetic force and resistance force direction.
            Vector2D force = Vector2D.Zero;

            // Position is relative to EmitPosition, so the radial force pushes away from the emit
            // point. The tangential force is the radial direction turned a quarter turn, with
            // (1,0) becoming (0,-1). At the emit point itself, normalizing is skipped and both
            // forces stay zero.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialVector = default;
                Vector2D.Normalize(in particle->Position, out radialVector);
                Vector2D tangentialVector = new Vector2D(radialVector.Y, -radialVector.X);

                radialVector.X *= particle->RadialAccel;
                radialVector.Y *= particle->RadialAccel;
                tangentialVector.X *= particle->TangentialAccel;
                tangentialVector.Y *= particle->TangentialAccel;

                force.X = radialVector.X + tangentialVector.X;
                force.Y = radialVector.Y + tangentialVector.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            // Magnetic
            Vector2D magneticForce;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position (EmitPosition + Position) to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
                              physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
                              physicsEnvironment.MagneticForce;

            Vector2D.Add(in force, in magneticForce, out force);

            // Calculate resistance air
            Vector2D resForce;

            // Air resistance opposes the current velocity in proportion to its size, acting as
            // linear drag.
            resForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in force, in resForce, out force);

            // Update particle properties
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Position is advanced with the velocity just updated, so this frame's forces already
            // affect this frame's movement.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Apply wind final
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly instead of changing velocity, so it is unaffected
            // by air resistance and does not build up speed.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from scratch, so the blend and turbulence offsets below
            // apply only to drawing and never feed back into the simulated Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Calculate changes
            float f = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            // The blend factor grows from 0 at birth to BlendAlphaMultiplier at the end of the
            // particle's life, pulling the drawn position toward BlendPosition as the particle
            // ages.
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, f, out particle->RenderPosition);

            // Calculate turbulence
            int x = (int)(particle->RenderPosition.X +
                          physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y +
                          physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are folded to positive ones before the map is tiled.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // The turbulence map is tiled with every odd tile mirrored, so the map shows no seams.
            // With a width of 64 and x = 70, the tile is 1 and the pixel 6, mirrored to 64 - 1 - 6
            // = 57. With x = 130, the tile is 2 and the pixel stays 2.
            int __x = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int __y = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            int pixelX = x - __x * physicsEnvironment.TurbulenceMapImageSize.Width;
            int pixelY = y - __y * physicsEnvironment.TurbulenceMapImageSize.Height;

            pixelX += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (pixelX << 1)) * (__x & 1);
            pixelY += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (pixelY << 1)) * (__y & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // is capped at full strength.
            float blend = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (blend > 1f)
            {
                blend = 1f;
            }

            // The map is read as one byte per pixel in rows of Width bytes. X comes from row
            // pixelY and Y from the vertically mirrored row, both in the same column.
            byte* imagePointer = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D uv;

            uv.X = (imagePointer + pixelX)[pixelY * physicsEnvironment.TurbulenceMapImageSize.Width];
            uv.Y = (imagePointer + pixelX)[
                (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - pixelY) *
                physicsEnvironment.TurbulenceMapImageSize.Width];

            // Bytes 0..255 map to -1..1 here: 0 gives -1, 255 gives 1, and 128 gives about 0.004.
            Vector2D.Multiply(in uv, 2f / 255f, out uv);
            Vector2D.Subtract(in uv, 1f, out uv);
            Vector2D blendPosition = default;
            Vector2D.Multiply(in uv, physicsEnvironment.TurbulenceAffectPosition * blend, out blendPosition);
            Vector2D.Add(in particle->RenderPosition, in blendPosition, out particle->RenderPosition);

            float blendSize = physicsEnvironment.TurbulenceAffectSize * blend;

            // Turbulence also changes the drawn size, and each axis is clamped so the drawn size
            // never goes below zero.
            particle->RenderSizeX += uv.X * blendSize;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
            particle->RenderSizeY += uv.Y * blendSize;

            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }
        /// <summary>
        /// Validates and moves a particle to the next key frame.
        /// </summary>
        /// <param name="random">
        /// The random number generator to use if variance is needed.
        /// </param>
        /// <param name="emitter">
        /// The emitter used to get the current flipbook animation.
        /// </param>
        /// <param name="keyframes">
        /// The key frames set.
        /// </param>
        /// <param name="particle">
        /// The particle to validate and move to the next key frame.
        /// </param>
        /// <returns>
        /// <c>true</c> if the next key frame is valid and generated otherwise, <c>false</c>.
        /// </returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // is out of bounds?
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                // With a single keyframe, the index is already the last one and loopback needs at
                // least two, so the result is false. Looping resets the index and elapsed time,
                // then computes deltas toward keyframe 1 as on a first entry.
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }

            // tells to move to next frameIndex.
            ref KeyFrame2 keyFrameRef0 = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change during the
            // coming segment.
            ParticlesFlags flags = keyFrameRef0.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrameRef1 = ref keyframes[particle->KeyFrameIndex];
            // f0 is the inverse of the seconds left until the target keyframe's start time; with a
            // LifeTime of 2, a StartTimePercent of 0.5 and an ElapsedTime of 0.2, it is 1/0.8 =
            // 1.25.
            float f0 = 1f / (keyFrameRef1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                float num3 = keyFrameRef1.Color.R;
                // The delta is (randomized target - current value) * f0, so the channel lands on
                // the target exactly when ProcessLifeTime ends the segment.
                particle->DeltaColorR = (num3 + keyFrameRef1.ColorVariance.R * rnd - particle->ColorR) * f0;
            }
            else
            {
                // A cleared flag zeroes the delta and holds the channel constant for this segment.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                float num3 = keyFrameRef1.Color.G;
                particle->DeltaColorG = (num3 + keyFrameRef1.ColorVariance.G * rnd - particle->ColorG) * f0;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                float num3 = keyFrameRef1.Color.B;
                particle->DeltaColorB = (num3 + keyFrameRef1.ColorVariance.B * rnd - particle->ColorB) * f0;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                float num3 = keyFrameRef1.Color.A;
                particle->DeltaColorA = (num3 + keyFrameRef1.ColorVariance.A * rnd - particle->ColorA) * f0;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX = (keyFrameRef1.Size.X + keyFrameRef1.SizeVariance.X * rnd - particle->SizeX) * f0;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeY = (keyFrameRef1.Size.Y + keyFrameRef1.SizeVariance.Y * rnd - particle->SizeY) * f0;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate = (keyFrameRef1.Rotate + keyFrameRef1.RotateVariance * rnd - particle->Rotate) * f0;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This random value is drawn whatever the Frame flag is, and is used by either branch.
            rnd = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, the flipbook speed is chosen to reach the target frame
                // at the segment end; otherwise it falls back to the emitter's randomized
                // FrameSpeed.
                particle->FrameSpeed = (keyFrameRef1.Frame + keyFrameRef1.FrameVariance * rnd - particle->Frame) * f0;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
