/*
 * Advances one particle layer by one frame. It first ages every live particle: it steps its color,
 * size and frame toward the current key frame and integrates its motion, or it moves the particle
 * to its next key frame or removes it. It then spawns new particles from each of the layer's
 * emitter contexts, first from a pending particle count and then at a fixed time interval. Every
 * particle of this layer is mirrored by an emitter context in the birth layer, read and written at
 * the same index i, added when the particle spawns, refreshed after each step and removed when it
 * dies. InitParticle fills a fresh particle, NextKeyFrame computes per-second deltas toward the
 * next key frame, ProcessLifeTime advances the particle clock, and StepParticle applies physics
 * and render offsets.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater2146682349 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update reinterprets the layer's ParticlesData
        /// bytes as an array of these records.
        /// </summary>
        public override int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills the starting fields of a fresh particle from the emitter and key frame 0, drawing
        /// randoms in a fixed order. __delta places the emit point between the context's current
        /// position (0) and its previous position (1): with Position (10,0), PrevPosition (4,0) and
        /// delta 0.5, EmitPosition becomes (7,0).
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext __emitterContext, in Vector2D __origin,
            in Matrix2D __transform, Particle15974472* __p, float __delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw r to 1 - 2r, so each variance is applied symmetrically around its base
            // value; r = 0.25 gives +0.5 and r = 0.75 gives -0.5.
            float randomFactor = 1f - random.NextFloat() * 2f;

            // LifeTime
            __p->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;

            // KeyFrameIndex
            __p->KeyFrameIndex = 0;

            // ElapsedTime
            __p->ElapsedTime = 0f;


            Vector2D position;
            Vector2D positionFactor;


            Vector2D __velocity = default;
            Vector2D.Subtract(in __emitterContext.PrevPosition, in __emitterContext.Position, out __velocity);
            Vector2D.Multiply(in __velocity, __delta, out __velocity);
            Vector2D.Add(in __emitterContext.Position, in __velocity, out __p->EmitPosition);

            // The emitter function writes the base spawn offset; variance, emitter position and
            // origin are added to it below, before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // Position
            positionFactor.X = random.NextFloat();
            // positionFactor keeps the raw draw because the same value later picks the color mask
            // pixel, so where a particle spawns decides its mask color; with PositionVariance.X
            // 10, a draw of 0.75 adds +5.
            position.X += (positionFactor.X * 2f - 1f) * emitter.PositionVariance.X;
            // Subtracting the origin makes the offset relative to the origin, so the matrix below
            // acts about that point.
            position.X += emitter.EmitterPosition.X - __origin.X;
            positionFactor.Y = random.NextFloat();
            position.Y += (positionFactor.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - __origin.Y;
            // Applies the 2x2 matrix (A B / C D) with no translation; the particle keeps this
            // offset in Position and is drawn at EmitPosition plus Position.
            __p->Position.X = __transform.A * position.X + __transform.B * position.Y;
            __p->Position.Y = __transform.C * position.X + __transform.D * position.Y;
            __p->RenderPosition.X = __p->EmitPosition.X + __p->Position.X;
            __p->RenderPosition.Y = __p->EmitPosition.Y + __p->Position.Y;

            // Direction
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0f || position.Y != 0f)
                Vector2D.Normalize(in position, out position);
            __p->Direction.X = __transform.A * position.X + __transform.B * position.Y;
            __p->Direction.Y = __transform.C * position.X + __transform.D * position.Y;

            // Speed
            float __speedVariance = 1f - random.NextFloat() * 2f;
            // Speed scales the unit direction below, so Direction holds the velocity from here on.
            float __speed = emitter.Speed + emitter.SpeedVariance * __speedVariance;

            // Apply speed
            __p->Direction.X *= __speed;
            __p->Direction.Y *= __speed;

            // RadialAccel
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;

            // TangentialAccel
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;

            // Speed inheritance
            __p->Direction.X += __emitterContext.Direction.X * emitter.SpeedInheritance;
            __p->Direction.Y += __emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color
            int x = (int)(positionFactor.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(positionFactor.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskData = (uint*)(void*)emitter.ColorMaskImage;
            colorMaskData += x + y * emitter.ColorMaskImageSize.Width;
            Color color;
            color.Argb = *colorMaskData;
            ColorF colorMask;
            // Bytes are scaled to 0..1, so a mask channel of 255 leaves the key frame color
            // unchanged.
            colorMask.R = color.R * (1f / 255f);
            colorMask.G = color.G * (1f / 255f);
            colorMask.B = color.B * (1f / 255f);
            colorMask.A = color.A * (1f / 255f);

            // R
            randomFactor = 1f - random.NextFloat() * 2f;
            // Each channel is key frame 0 color times mask, then blended toward the context color
            // by ColorInheritance, then varied. Example: color 1, mask 0.5, inheritance 0.25,
            // context 0.2 gives 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance. The mask is
            // stored because NextKeyFrame applies it to later key frame targets.
            __p->ColorR = layer.KeyFrames[0].Color.R;
            __p->ColorMaskR = colorMask.R;
            __p->ColorR *= colorMask.R;
            __p->ColorR = __p->ColorR * (1f - emitter.ColorInheritance) + __emitterContext.Color.R * emitter.ColorInheritance;
            __p->ColorR += layer.KeyFrames[0].ColorVariance.R * randomFactor;

            // G
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->ColorG = layer.KeyFrames[0].Color.G;
            __p->ColorMaskG = colorMask.G;
            __p->ColorG *= colorMask.G;
            __p->ColorG = __p->ColorG * (1f - emitter.ColorInheritance) + __emitterContext.Color.G * emitter.ColorInheritance;
            __p->ColorG += layer.KeyFrames[0].ColorVariance.G * randomFactor;

            // B
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->ColorB = layer.KeyFrames[0].Color.B;
            __p->ColorMaskB = colorMask.B;
            __p->ColorB *= colorMask.B;
            __p->ColorB = __p->ColorB * (1f - emitter.ColorInheritance) + __emitterContext.Color.B * emitter.ColorInheritance;
            __p->ColorB += layer.KeyFrames[0].ColorVariance.B * randomFactor;

            // A
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->ColorA = layer.KeyFrames[0].Color.A;
            __p->ColorMaskA = colorMask.A;
            __p->ColorA *= colorMask.A;
            __p->ColorA = __p->ColorA * (1f - emitter.ColorInheritance) + __emitterContext.Color.A * emitter.ColorInheritance;
            __p->ColorA += layer.KeyFrames[0].ColorVariance.A * randomFactor;

            // SizeX
            randomFactor = 1f - random.NextFloat() * 2f;
            // Size blends the same way but without a mask; RenderSize starts equal to Size, and
            // StepParticle adds turbulence to RenderSize only.
            __p->SizeX = layer.KeyFrames[0].Size.X;
            __p->SizeX = __p->SizeX * (1f - emitter.SizeInheritance) + __emitterContext.Size.X * emitter.SizeInheritance;
            __p->SizeX += layer.KeyFrames[0].SizeVariance.X * randomFactor;
            __p->RenderSizeX = __p->SizeX;

            // SizeY
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->SizeY = layer.KeyFrames[0].Size.Y;
            __p->SizeY = __p->SizeY * (1f - emitter.SizeInheritance) + __emitterContext.Size.Y * emitter.SizeInheritance;
            __p->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomFactor;
            __p->RenderSizeY = __p->SizeY;

            // Frame
            randomFactor = 1f - random.NextFloat() * 2f;
            __p->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomFactor;

            // FrameSpeed
            randomFactor = 1f - random.NextFloat() * 2f;
            // Update always calls NextKeyFrame right after InitParticle, and NextKeyFrame always
            // replaces FrameSpeed.
            __p->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }

        /// <summary>
        /// frameTime is multiplied by 0.001, so it is taken in milliseconds. The particle loop must
        /// run before emission so that freshly spawned particles are not aged a second time this
        /// frame.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Used only to turn leftover time within the frame into the 0..1 __delta fraction that
            // InitParticle expects.
            float invTimeInSeconds = 1 / timeInSeconds;
            // Accumulated layer time drives the turbulence map scroll in StepParticle through the
            // physics context.
            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so raw particle pointers stay valid for the whole update.
            fixed (byte* p_particles = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)p_particles;

                Layer birthLayer = layer.BirthLayer;

                // One physics context is built per frame, with gravity and wind scaled by scale
                // once rather than per particle.
                PhysicsEnvironmentContext* __physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                __physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, __physicsEnvironmentContext);

                //
                // Update particles
                //
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still inside its current key frame is stepped; otherwise
                    // NextKeyFrame either retargets it or ends it.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(in layer.PhysicsEnvironment, __physicsEnvironmentContext, &particles[i], timeInSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal is a swap with the last particle: the birth context at i is
                            // removed, the count drops and the last particle moves into slot i.
                            // That particle has not yet been processed this frame, so revisiting i
                            // handles it exactly once.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, so the revisit adds
                            // it again under the new key frame. After a loopback reset to 0 this
                            // gives -dt, and the revisit brings it back to 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Together with continue, the loop's i++ lands on the same index again.
                        i--;
                        continue;
                    }

                    // Update emitter context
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

                //
                // Emit by particle count
                //
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so spawn writes never pass the end of the
                // buffer; a negative ParticleLimit becomes a large uint and is clamped to Capacity
                // as well.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Each context emits its pending EmitParticleCount at once, at delta 0 (its
                // current position). Whatever the particle limit blocks stays pending for a later
                // frame. This path does not check the context's ElapsedTime, so a context that
                // lost its probability roll still emits its initial count.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    //
                    // Emit by particle count
                    //
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        // Sets the deltas toward key frame 1 and replaces the frame speed that
                        // InitParticle set.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        // The new particle's birth context is added together with it, so both stay
                        // at the same index; PrevPosition equals Position, so the child's first
                        // interpolation spans no distance.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0f;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // The probability roll: with EmitProbability 0.3, a draw of 0.2 starts the
                        // clock at 0 and a draw of 0.5 sets float.MinValue, which stays negative
                        // however many frame times are added.
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                //
                // Emit by emission rate
                //
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the time between two emissions: the counter accumulates
                // seconds and each spawn subtracts one rate. A value of zero or less disables this
                // path.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // A Duration of -1 means emission is never cut off by time.
                        if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The window is a pair of fractions of the context's LifeTime, and the
                        // default 0 and 1 skip the test; with LifeTime 2, start 0.25 and end 0.5,
                        // emission happens only while ElapsedTime is within 0.5 to 1.0.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                continue;
                        }

                        // Carried remainder plus this frame. After each subtraction, counter is
                        // how long ago within the frame that spawn happened. Example: rate 0.1,
                        // carry 0.05, frame 0.16 gives 0.21, then spawns with 0.11 and 0.01 left,
                        // and 0.01 is carried.
                        float counter = emitterContext.EmitCount + timeInSeconds;

                        while (counter >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // counter * invTimeInSeconds turns the spawn's age into a fraction of
                            // the frame, so older spawns sit nearer PrevPosition; with a frame of
                            // 0.16 and 0.11 left, delta is about 0.69.
                            counter -= emissionRate;

                            // Initialize particle
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], counter * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // If the particle passes a key frame within the leftover time, it
                            // moves on to its next key frame as a live particle does. It is not
                            // committed only when NextKeyFrame ends it: ParticlesCount is not
                            // advanced, so the slot is overwritten by the next spawn.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, counter);
                            // Re-checks with zero time after each retarget, because
                            // ProcessLifeTime adds time before it compares.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // PrevPosition is taken before StepParticle and Position after it,
                                // so the child context's span covers exactly the leftover time the
                                // particle was stepped by.
                                ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                                // Update emitter context
                                newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                // Evolve particle
                                StepParticle(in layer.PhysicsEnvironment, __physicsEnvironmentContext, &particles[layer.ParticlesCount], counter);

                                newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts the child's counter at counter - timeInSeconds, the
                                // negative of the part of the frame before the spawn; adding one
                                // full frame time gives back the particle's age in the frame.
                                // Example: frame 0.16, leftover 0.11 gives -0.05.
                                newEmitterContext.EmitCount = counter - timeInSeconds;
                                newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // When the particle limit stops the loop, counter can hold several
                        // intervals; the modulo drops whole intervals so the backlog is not
                        // emitted later, e.g. rate 0.1 and counter 0.35 become 0.05.
                        if (counter >= emissionRate)
                            counter %= emissionRate;

                        emitterContext.EmitCount = counter;
                    }
                }
            }
        }

        /// <summary>
        /// Process elapsed time of particle.
        /// </summary>
        /// <param name="particle">Particle that will be update.</param>
        /// <param name="keyFrames">Key frames of layer.</param>
        /// <param name="timeInSeconds">Time of frame in seconds.</param>
        /// <returns>Return <c>true</c> if the particle is still within its current key frame.</returns>
        protected bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Key frame times are fractions of LifeTime, and KeyFrameIndex already names the
            // target frame set by NextKeyFrame. With LifeTime 2 and a target at 0.5, this returns
            // true until ElapsedTime reaches 1.0. Time is added before the check, so a particle
            // that crosses a boundary keeps its advanced clock.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by the layer scale, so they match the scaled space
            // the particles move in.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Update particle.
        /// </summary>
        /// <param name="physicsEnvironment">Particle physics environment.</param>
        /// <param name="context">Particle physics environment context.</param>
        /// <param name="particle">Particle that will be evolved.</param>
        /// <param name="timeInSeconds">Time of frame in seconds.</param>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            // Deltas are per second, set by NextKeyFrame so that linear steps reach the next key
            // frame's values at its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from Size on every step, so the turbulence added at the end does
            // not build up from frame to frame.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Calculate position
            Vector2D accel = Vector2D.Zero;
            // Radial and tangential acceleration act relative to the offset from the emit point
            // and are skipped at zero offset, where that offset has no direction. (y, -x) turns
            // the unit normal a quarter turn, e.g. (1,0) becomes (0,-1).
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // Calculate normal (only if radial accel or tangential accel is not zero)
                Vector2D normal = default;
                Vector2D.Normalize(in particle->Position, out normal);

                // Calculate orthogonal normal
                Vector2D orthogonalNormal = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                orthogonalNormal.X *= particle->TangentialAccel;
                orthogonalNormal.Y *= particle->TangentialAccel;

                // accel = normal + orthogonal normal
                accel.X = normal.X + orthogonalNormal.X;
                accel.Y = normal.Y + orthogonalNormal.Y;
            }

            // Apply gravity
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // Magnetic force
            Vector2D magneticVector;
            // Pulls toward MagneticPoint in proportion to its distance from the particle's
            // position, EmitPosition plus Position, like a spring.
            magneticVector.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticVector.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticVector, out accel);

            // Apply air resistance
            Vector2D airResistanceForce;
            // Linear drag against the current velocity.
            airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistanceForce, out accel);

            // Calculate new direction
            particle->Direction.X += (accel.X * timeInSeconds);
            particle->Direction.Y += (accel.Y * timeInSeconds);

            // Update particle position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Apply wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;


            //
            // Render position
            //
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            //
            // Blend position
            //
            float blendRate = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendRate, out particle->RenderPosition);

            // The cubic Bezier is evaluated at the particle's life fraction and its result is
            // added as an offset.
            float newTime = particle->ElapsedTime / particle->LifeTime;
            Vector2D result = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, newTime, out result);
            Vector2D.Add(in particle->RenderPosition, in result, out particle->RenderPosition);


            //
            // Turbulence
            //
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int xhgridNumber = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yvgridNumber = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            var xmodulo = x - xhgridNumber * physicsEnvironment.TurbulenceMapImageSize.Width;
            var ymodulo = y - yvgridNumber * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Mirrored tiling: odd tiles flip the coordinate so the map repeats without seams.
            // With Width 64 and x = 70, the tile is 1 and the remainder 6, giving 6 + (63 - 12) =
            // 57.
            xmodulo += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xmodulo << 1)) * (xhgridNumber & 1);
            ymodulo += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ymodulo << 1)) * (yvgridNumber & 1);
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // then stays at full strength.
            float turbulenceRate = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceRate > 1f)
                turbulenceRate = 1f;

            // The map is read as one byte per pixel in row-major order; X samples row ymodulo and
            // Y samples the vertically flipped row, so the two axes get different values from a
            // single map.
            byte* rgbData = (byte*)((void*)physicsEnvironment.TurbulenceMapImage);
            Vector2D turbulence;
            turbulence.X = (float)(rgbData + xmodulo)[ymodulo * physicsEnvironment.TurbulenceMapImageSize.Width];
            int yTurbTexture = physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ymodulo;
            turbulence.Y = (float)(rgbData + xmodulo)[yTurbTexture * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps bytes 0..255 to -1..1: 0 gives -1, 255 gives 1, 128 gives about 0.004.
            Vector2D.Multiply(in turbulence, (2f / 255f), out turbulence);
            Vector2D.Subtract(in turbulence, 1f, out turbulence);

            Vector2D computedPosAffect = default;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceRate, out computedPosAffect);
            Vector2D.Add(in particle->RenderPosition, in computedPosAffect, out particle->RenderPosition);

            // Size turbulence uses the same fade rate; negative render sizes are clamped to 0.
            float computedSizeAffect = physicsEnvironment.TurbulenceAffectSize * turbulenceRate;
            particle->RenderSizeX += turbulence.X * computedSizeAffect;
            particle->RenderSizeY += turbulence.Y * computedSizeAffect;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;

            if (particle->RenderSizeY < 0)
                particle->RenderSizeY = 0;
        }


        /// <summary>
        /// Process next key frame on particle. If there is no next key frame, the particle starts over when the emitter loops back.
        /// </summary>
        /// <param name="random">Random generator.</param>
        /// <param name="emitter">Particle emitter.</param>
        /// <param name="keyframes">Layer key frames.</param>
        /// <param name="particle">Particle that will be processed.</param>
        /// <returns>Return <c>true</c> if the particle is still alive, particle will be removed if <c>false</c>.</returns>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At the last key frame the particle ends unless Loopback is set, there are at least
            // two key frames and LifeTime is positive; a loop restarts both the index and the
            // clock at 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                // Resetting particle
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // The flags come from the key frame being left, not from the target, so each key frame
            // decides which values change on its way to the next one.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float invTimeSpan, t1, t2;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The inverse of the seconds left until the next key frame starts: with LifeTime 2,
            // the next frame at 0.5 and 0.4 elapsed, this is 1 / 0.6.
            invTimeSpan = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Color R
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                // The target is masked with the stored mask, matching the masked starting color
                // from InitParticle.
                t2 = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (t2 + nextKeyFrame.ColorVariance.R * t1 - particle->ColorR) * invTimeSpan;
            }
            else particle->DeltaColorR = 0f;

            // Color G
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                t2 = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (t2 + nextKeyFrame.ColorVariance.G * t1 - particle->ColorG) * invTimeSpan;
            }
            else particle->DeltaColorG = 0f;

            // Color B
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                t2 = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (t2 + nextKeyFrame.ColorVariance.B * t1 - particle->ColorB) * invTimeSpan;
            }
            else particle->DeltaColorB = 0f;

            // Color A
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                t2 = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (t2 + nextKeyFrame.ColorVariance.A * t1 - particle->ColorA) * invTimeSpan;
            }
            else particle->DeltaColorA = 0f;

            // SizeX
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * t1 - particle->SizeX) * invTimeSpan;
            }
            else particle->DeltaSizeX = 0f;

            // SizeY
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                t1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * t1 - particle->SizeY) * invTimeSpan;
            }
            else particle->DeltaSizeY = 0f;

            // Frame speed
            t1 = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * t1 - particle->Frame) * invTimeSpan;
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t1;

            return true;
        }
    }
}
