
/*
 * Runs one layer of a particle system each frame over a byte buffer of fixed-size particle
 * records. Update first ages and moves each live particle, using ProcessLifeTime and NextKeyFrame
 * to walk it through the layer's keyframes and StepParticle to integrate its motion. Particles
 * that run out of keyframes are removed and handed to the death layer as new emitter contexts.
 * Update then spawns particles from the layer's own emitter contexts, first each pending initial
 * burst and then time-based emission, building each particle with InitParticle. The live particle
 * at index p is paired with the birth layer's emitter context at index p, and Update refreshes
 * that context every frame so emission can follow the particle.
 */
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// All methods change particle records through pointers, and the caller supplies the random
    /// generator, so the order of NextFloat calls below decides which random value feeds which
    /// property.
    /// </summary>
    public class LayerUpdater2121516527 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
        /// this struct, so the two must agree.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills the particle's fields from the emitter settings, keyframe 0 and the emitting
        /// context. delta is the share of the current frame that has passed since the particle's
        /// birth: 0 places it at the context's current position, 1 at its previous one.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D variance = default, point;
            ref Emitter emitter = ref layer.Emitter;

            //Life Time
            float rnd = 1f - random.NextFloat() * 2f;
            // Each rnd is 1 - 2 * NextFloat; if NextFloat returns values in [0, 1), rnd lies in
            // (-1, 1], so each variance spreads evenly on both sides. Example: LifeTime 2,
            // LifeTimeVariance 0.5 and NextFloat 0.25 give rnd 0.5 and a lifetime of 2.25.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            //Advance Move
            Vector2D move = default;
            // Steps back along the emitter's last movement: with Position (10, 0), PrevPosition
            // (0, 0) and delta 0.25, move is (-2.5, 0) and EmitPosition is (7.5, 0). Particles
            // emitted within one frame are thus spread along the emitter's path instead of
            // stacking on one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out move);
            Vector2D.Multiply(in move, delta, out move);
            Vector2D.Add(in emitterContext.Position, in move, out particle->EmitPosition);

            //Emit Point
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out point);

            //Position Base
            variance.X = random.NextFloat();
            // point starts as the offset produced by the layer's emitter function, whose Prepare
            // Update calls once before the frame's Emit calls. Each axis then gets uniform jitter
            // of up to plus or minus PositionVariance, then the emitter's position relative to
            // origin.
            point.X += (variance.X * 2f - 1f) * emitter.PositionVariance.X;
            point.X += emitter.EmitterPosition.X - origin.X;
            variance.Y = random.NextFloat();
            point.Y += (variance.Y * 2f - 1f) * emitter.PositionVariance.Y;
            point.Y += emitter.EmitterPosition.Y - origin.Y;

            //Transform Position
            particle->Position.X = transform.A * point.X + transform.B * point.Y;
            particle->Position.Y = transform.C * point.X + transform.D * point.Y;
            // Position is the emit offset under the linear part of transform (A, B, C, D), with no
            // translation, measured from EmitPosition; RenderPosition is the absolute point.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Normalize Initial Direction
            point.X += emitter.DirectionOrigin.X;
            point.Y += emitter.DirectionOrigin.Y;
            // The direction uses the untransformed point shifted by DirectionOrigin, so particles
            // head away from that origin. A zero vector is not normalized; its direction then
            // stays zero, speed has no effect on it, and only speed inheritance can move it.
            if (point.X != 0f || point.Y != 0f)
            {
                Vector2D.Normalize(in point, out point);
            }
            // Transforming after normalizing means a transform that scales also scales the initial
            // speed.
            particle->Direction.X = transform.A * point.X + transform.B * point.Y;
            particle->Direction.Y = transform.C * point.X + transform.D * point.Y;

            //Random Speed
            rnd = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            //Random Radial Accel
            rnd = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            //Random Tangential Accel
            rnd = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            //Speed Inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Adds SpeedInheritance times the emitting context's Direction: 0 ignores the
            // context's motion and 1 carries all of it.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //Random Color
            rnd = 1f - random.NextFloat() * 2f;
            // Color starts at keyframe 0, is blended toward the context's color by
            // ColorInheritance, then jittered. Example: keyframe R 1, context R 0, inheritance
            // 0.25 and rnd 0 give 0.75.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

            rnd = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

            rnd = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

            rnd = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            //Random Size
            rnd = 1f - random.NextFloat() * 2f;
            // Size follows the same blend with SizeInheritance; RenderSize is the copy that
            // StepParticle keeps in step and that emitter contexts read.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;

            rnd = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rnd;
            particle->RenderSizeY = particle->SizeY;

            //Random Frame
            rnd = 1f - random.NextFloat() * 2f;
            // Frame starts near keyframe 0's frame; FrameSpeed is its rate per second until
            // NextKeyFrame replaces it.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
            rnd = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds. Live particles are processed before
        /// emission, so particles born this frame are not stepped again by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            //Calculate Elapsed Time
            float elapsed = frameTime * 0.001f;
            // frameTime is in milliseconds: 16 gives elapsed 0.016 s and inverseElapsed 62.5. A
            // frameTime of zero makes inverseElapsed infinite under float rules.
            float inverseElapsed = 1f / elapsed;
            // The layer's total running time, copied into the physics context below.
            layer.ElapsedTime += elapsed;

            // Pins ParticlesData so the particles pointer stays valid; every particle access has
            // to stay inside this block.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)data;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // One physics context per frame on the stack, holding gravity and wind already
                // multiplied by scale for StepParticle.
                PhysicsEnvironmentContext* physics = stackalloc PhysicsEnvironmentContext[1];
                physics->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physics);

                EmitterContext[] emitters;
                uint limit;
                float emissionRate;

                //Update Particles
                for (int p = 0; p < layer.ParticlesCount; p++)
                {
                    // While the particle has not reached its target keyframe's start time, it
                    // moves for the full frame.
                    if (ProcessLifeTime(&particles[p], layer.KeyFrames, elapsed))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physics, &particles[p], elapsed);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[p]))
                        {
                            //Hands over to the Death Layer
                            birthLayer.RemoveEmitter(p);
                            // The particle has passed its last keyframe. Its final render
                            // position, velocity, color, size and lifetime seed a new death-layer
                            // context, whose initial burst count comes from the death layer's
                            // settings.
                            ref EmitterContext particleLife = ref deathLayer.AddEmitter();
                            particleLife.Position = particles[p].RenderPosition;
                            // PrevPosition equals Position, so the first particles from this
                            // context get no advance move.
                            particleLife.PrevPosition = particleLife.Position;
                            particleLife.Direction = particles[p].Direction;
                            particleLife.Color.R = particles[p].ColorR;
                            particleLife.Color.G = particles[p].ColorG;
                            particleLife.Color.B = particles[p].ColorB;
                            particleLife.Color.A = particles[p].ColorA;
                            particleLife.Size.X = particles[p].RenderSizeX;
                            particleLife.Size.Y = particles[p].RenderSizeY;
                            particleLife.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            particleLife.EmitCount = 0f;
                            particleLife.LifeTime = particles[p].LifeTime;
                            // A failed probability roll is stored as float.MinValue; the context's
                            // initial burst still happens, because the burst loop never reads
                            // ElapsedTime.
                            particleLife.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // Swap-removal: the last particle moves into slot p, so order is not
                            // kept, and the p-- below reprocesses that slot. When p was the last
                            // slot, it copies onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particles[p] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the retry
                            // adds it again against the new keyframe. With Loopback, NextKeyFrame
                            // reset the age to 0, so the retry leaves the age at exactly 0 while
                            // still stepping the particle by a full frame.
                            particles[p].ElapsedTime -= elapsed;
                        }
                        p--;
                        continue;
                    }

                    // The birth-layer context at index p mirrors particle p. PrevPosition is set
                    // before Position so the movement made this frame stays available to whatever
                    // emits from this context.
                    ref EmitterContext particleLocalLife = ref birthLayer.EmitterContexts[p];
                    particleLocalLife.PrevPosition = particleLocalLife.Position;
                    particleLocalLife.Position = particles[p].RenderPosition;
                    particleLocalLife.Direction = particles[p].Direction;
                    particleLocalLife.Color.R = particles[p].ColorR;
                    particleLocalLife.Color.G = particles[p].ColorG;
                    particleLocalLife.Color.B = particles[p].ColorB;
                    particleLocalLife.Color.A = particles[p].ColorA;
                    particleLocalLife.Size.X = particles[p].RenderSizeX;
                    particleLocalLife.Size.Y = particles[p].RenderSizeY;
                }

                //Update Emitters
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                emitters = layer.EmitterContexts;
                // limit is the smaller of ParticleLimit and Capacity; each new particle is written
                // at index ParticlesCount, so this bound keeps those writes below Capacity.
                limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                //Initial Particles
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext contextPtr = ref emitters[e];
                    // Initial burst: particles are built at delta 0, at the context's current
                    // position. If the limit stops the loop, the rest of EmitParticleCount stays
                    // on the context and is emitted in later frames as slots free up.
                    while (contextPtr.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ref contextPtr, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        // This call leaves the first keyframe and sets interpolation deltas toward
                        // keyframe 1. Its result is ignored, so a layer with only one keyframe
                        // gets no deltas.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // AddEmitter is called once for each particle added, keeping the
                        // particle-to-context pairing that the first loop reads by index.
                        ref EmitterContext particleAlloc = ref birthLayer.AddEmitter();
                        particleAlloc.Position = particles[layer.ParticlesCount].RenderPosition;
                        particleAlloc.PrevPosition = particleAlloc.Position;
                        particleAlloc.Direction = particles[layer.ParticlesCount].Direction;
                        particleAlloc.Color.R = particles[layer.ParticlesCount].ColorR;
                        particleAlloc.Color.G = particles[layer.ParticlesCount].ColorG;
                        particleAlloc.Color.B = particles[layer.ParticlesCount].ColorB;
                        particleAlloc.Color.A = particles[layer.ParticlesCount].ColorA;
                        particleAlloc.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        particleAlloc.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        particleAlloc.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        particleAlloc.EmitCount = 0f;
                        particleAlloc.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        particleAlloc.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        contextPtr.EmitParticleCount--;
                    }
                }

                //Rate Emission
                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: the context's EmitCount gathers time
                // and each particle uses up one EmissionRate. A rate of 0 or less turns rate
                // emission off.
                emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterPtr = ref emitters[e];
                        // The context's age is advanced and stored back even when it then skips
                        // emitting.
                        float emitterElapsed = emitterPtr.ElapsedTime += elapsed;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsed < 0) continue;
                        // A Duration of -1 means emit without end; otherwise emission stops once
                        // the context is older than Duration.
                        if (emitterEnv.Duration == -1f || emitterElapsed <= emitterEnv.Duration)
                        {
                            float emitCount;
                            // The window check is skipped for the default 0 to 1 window, so
                            // contexts whose LifeTime is zero still emit. Otherwise, for example,
                            // StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and LifeTime 5
                            // allow emission only between 1 s and 4 s of age.
                            if (emitterEnv.StartEmitTimePercent != 0f || emitterEnv.EndEmitTimePercent != 1f)
                            {
                                float startTime = emitterEnv.StartEmitTimePercent * emitterPtr.LifeTime;
                                float endTime = emitterEnv.EndEmitTimePercent * emitterPtr.LifeTime;
                                if (emitterPtr.ElapsedTime < startTime || emitterPtr.ElapsedTime > endTime)
                                {
                                    // Leaving here skips storing EmitCount, so time outside the
                                    // window is not banked for later.
                                    continue;
                                }
                            }

                            // Example: EmitCount 0.02, elapsed 0.1 and rate 0.05 give 0.12. The
                            // first particle leaves 0.07, so it gets delta 0.7 and is aged 0.07 s;
                            // the second leaves 0.02, delta 0.2, aged 0.02 s; 0.02 is carried to
                            // the next frame. Earlier births thus sit farther back on the path and
                            // are older.
                            emitCount = emitterPtr.EmitCount + elapsed;
                            while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref emitterPtr, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inverseElapsed);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends while being aged is not counted and its
                                // slot is overwritten by the next one, but the random values it
                                // drew are still consumed.
                                if (kept)
                                {
                                    //Adds to the Birth Layer
                                    ref EmitterContext particleEmit = ref birthLayer.AddEmitter();
                                    // PrevPosition is the birth point before aging, so the new
                                    // context records the move made during the leftover time.
                                    particleEmit.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physics, &particles[layer.ParticlesCount], emitCount);
                                    particleEmit.Position = particles[layer.ParticlesCount].RenderPosition;
                                    particleEmit.Direction = particles[layer.ParticlesCount].Direction;
                                    particleEmit.Color.R = particles[layer.ParticlesCount].ColorR;
                                    particleEmit.Color.G = particles[layer.ParticlesCount].ColorG;
                                    particleEmit.Color.B = particles[layer.ParticlesCount].ColorB;
                                    particleEmit.Color.A = particles[layer.ParticlesCount].ColorA;
                                    particleEmit.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    particleEmit.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    particleEmit.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Stored as emitCount minus elapsed, so once one frame's
                                    // elapsed is added, as this method does for its own contexts,
                                    // the accumulator equals the particle's age.
                                    particleEmit.EmitCount = emitCount - elapsed;
                                    particleEmit.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    particleEmit.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the limit ended the loop early; dropping whole
                            // intervals stops a backlog from bursting out later. Example: 0.17
                            // with rate 0.05 becomes 0.02.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            emitterPtr.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before its target keyframe,
        /// keyFrames[KeyFrameIndex], the one NextKeyFrame last moved toward. Example: LifeTime 2
        /// and a target StartTimePercent of 0.5 put the boundary at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by scale into the frame's physics context; the environment
        /// itself is left unchanged.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D wind = environment.Wind;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
            Vector2D.Multiply(in scaleValue, in wind, out context->Wind);
        }

        /// <summary>
        /// One step of timeInSeconds: velocity is updated from the summed acceleration before it
        /// moves the position, then RenderPosition is rebuilt from EmitPosition and Position, so
        /// the blend and path offsets never feed back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            //Keyframe Interpolation
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Keyframe deltas are per second, so these reach the target values when the target
            // keyframe's start time arrives.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            //Accel
            Vector2D accel = Vector2D.Zero;
            Vector2D magnetic = default, resistance = default;
            float blend, progress;
            Vector2D pathOffset = default, radial = default;
            // Radial acceleration points along the offset from EmitPosition and tangential at
            // right angles to it; for radial (1, 0) the tangential direction is (0, -1). At the
            // emit point the offset is zero and both are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            //Gravity
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            //Magnetic Force
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            // Pulls toward MagneticPoint in proportion to its distance from the particle's
            // absolute position.
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magnetic, out accel);

            //Air Resistance
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // Drag opposes the current velocity in proportion to its size.
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in resistance, out accel);

            //Move
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly, so drag and acceleration never act on it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Blend Position
            blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // blend grows linearly with the particle's age in its current keyframe cycle: age 1,
            // LifeTime 2 and multiplier 0.5 give 0.25.
            Vector2D blendPosition = physicsEnvironment.BlendPosition;
            Vector2D.Mix(in particle->RenderPosition, in blendPosition, blend, out particle->RenderPosition);

            //Path
            progress = particle->ElapsedTime / particle->LifeTime;
            // The path offset is added after blending, so the blend does not pull it toward
            // BlendPosition.
            Vector2D startPoint = physicsEnvironment.StartPoint;
            Vector2D controlPoint1 = physicsEnvironment.CPoint1;
            Vector2D controlPoint2 = physicsEnvironment.CPoint2;
            Vector2D endPoint = physicsEnvironment.EndPoint;
            Vector2D.CubicBezierInterpolation(in startPoint, in controlPoint1, in controlPoint2, in endPoint, progress, out pathOffset);
            Vector2D.Add(in particle->RenderPosition, in pathOffset, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second deltas that reach
        /// that keyframe's values, with their variance, when its start time arrives; returns false
        /// when the particle should end instead.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last keyframe the particle either dies (return false) or restarts its
            // keyframe cycle with its age reset to zero. A particle with no lifetime dies even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // Flags come from the keyframe being left, not the target, so they decide what changes
            // during the coming segment. After a loopback this is keyframe 0, and deltas start
            // from the particle's current values, with no jump back to keyframe 0's values.
            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = current.UpdateFlags;
            particle->KeyFrameIndex++;

            float rnd;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // inverseDuration is 1 over the time left until the target starts. Example: LifeTime
            // 2, target StartTimePercent 0.5 and age 0.2 leave 0.8 s, so R going from 0.2 to 1.0
            // gets a delta of 1.0 per second.
            float inverseDuration = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //Color
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaColorR = (next.Color.R + next.ColorVariance.R * rnd - particle->ColorR) * inverseDuration;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaColorG = (next.Color.G + next.ColorVariance.G * rnd - particle->ColorG) * inverseDuration;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaColorB = (next.Color.B + next.ColorVariance.B * rnd - particle->ColorB) * inverseDuration;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaColorA = (next.Color.A + next.ColorVariance.A * rnd - particle->ColorA) * inverseDuration;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            //Size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * rnd - particle->SizeX) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * rnd - particle->SizeY) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            //Frame
            rnd = 1f - random.NextFloat() * 2f;
            // Drawn before the flag check, so frame handling always uses exactly one draw. With
            // the flag set, FrameSpeed is chosen to land on the target frame; otherwise it is
            // rolled again from the emitter's settings.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * rnd - particle->Frame) * inverseDuration;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
