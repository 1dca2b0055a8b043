/*
 * Advances one layer of a keyframed 2D particle system each frame and spawns new particles into
 * it. Update ages and moves the live particles, removes the ones that run out of keyframes, then
 * emits an initial burst and then timed emissions from the layer's emitter contexts. Every
 * particle born here gets a matching emitter context in the birth layer, kept index-aligned with
 * this layer's particle array. Every particle that dies gets a new emitter context in the death
 * layer. Particles are stored as raw Particle7848008 structs in the layer's byte buffer and edited
 * through pointers.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using Evtero.Utils;

    /// <summary>
    /// Each particle's state is split between keyframe interpolation (NextKeyFrame sets per-second
    /// rates toward the next keyframe, ProcessLifeTime tracks segment end) and physics integration
    /// (StepParticle), with InitParticle seeding both from keyframe 0 and the emitter.
    /// </summary>
    public class LayerUpdater1064814079 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle at the given slot; delta is the fraction of the current frame
        /// since the particle was emitted, 0 meaning it appears at the emitter's current position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            float random2;
            Vector2D random4;
            // Maps a NextFloat value v to 1 - 2v, so v in [0, 1] gives a signed factor between -1
            // and 1 that scales each variance below.
            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random2;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D prevPosToCurPos = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosToCurPos);
            // Moves back from the current position toward the previous one by delta, so particles
            // emitted earlier in the frame sit further back along the emitter's path; delta 0.25
            // places the particle a quarter of the way back.
            Vector2D.Multiply(in prevPosToCurPos, delta, out prevPosToCurPos); // time from emiting position to current
            Vector2D.Add(in emitterContext.Position, in prevPosToCurPos, out (*particle).EmitPosition);
            // The emitter function's offset is combined with per-axis position variance and the
            // emitter's own offset from origin, then only the 2x2 part of the transform is
            // applied; Position stays relative to EmitPosition, and RenderPosition is their sum.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D random3);

            random4.X = random.NextFloat();
            random3.X += (random4.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            random3.X += emitter.EmitterPosition.X - origin.X;
            random4.Y = random.NextFloat();
            random3.Y += (random4.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            random3.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * random3.X + transform.B * random3.Y;
            (*particle).Position.Y = transform.C * random3.X + transform.D * random3.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            random2 = 1.0f - random.NextFloat() * 2;
            // The angle is in degrees with signed variance; the resulting unit vector goes through
            // the same 2x2 transform as the position before speed scales it.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random2), out float sin, out float cos);
            (*particle).Direction.X = transform.A * sin + transform.B * cos;
            (*particle).Direction.Y = transform.C * sin + transform.D * cos;

            random2 = 1.0f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * random2;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random2;
            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random2;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Each color channel blends keyframe 0 with the emitter's color by ColorInheritance,
            // then adds signed variance; with inheritance 0.25, keyframe R 1 and emitter R 0, R
            // starts at 0.75 plus up to plus or minus the variance.
            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * random2;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * random2;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * random2;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * random2;

            // Size uses the same blend with SizeInheritance; the render size starts equal to it
            // and later gets turbulence added on top.
            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * random2;
            (*particle).RenderSizeX = (*particle).SizeX;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * random2;
            (*particle).RenderSizeY = (*particle).SizeY;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random2;

            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random2;

            // Frame speed comes from the emitter here; NextKeyFrame may later replace it with a
            // rate that reaches the next keyframe's frame.
            random2 = 1.0f - random.NextFloat() * 2;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
        }

        /// <summary>
        /// Runs in three passes over shared state: update live particles, drain each emitter
        /// context's initial burst, then emit by rate. The birth and death layers' emitter contexts
        /// are written here, so this runs before those layers use them.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; 16 ms gives 0.016 s and an inverse of 62.5, used to
            // turn leftover emission time into a frame fraction.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesBase = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)particlesBase;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One physics context on the stack, shared by every StepParticle call this frame,
                // holding the layer time and gravity and wind already scaled.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // Particle i pairs with birthLayer.EmitterContexts[i]; every add and removal below
                // changes both together so the pairing holds.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still inside its current keyframe segment, in
                    // which case it only needs a physics step.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // False means the last keyframe is reached with no loopback, so the
                        // particle dies and hands its final render state to a new death-layer
                        // emitter.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[i].RenderPosition;
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[i].Direction;
                            deathEmitterContext.Color.R = particles[i].ColorR;
                            deathEmitterContext.Color.G = particles[i].ColorG;
                            deathEmitterContext.Color.B = particles[i].ColorB;
                            deathEmitterContext.Color.A = particles[i].ColorA;
                            deathEmitterContext.Size.X = particles[i].RenderSizeX;
                            deathEmitterContext.Size.Y = particles[i].RenderSizeY;
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0.0f;
                            deathEmitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue marks a context that failed the probability roll; it
                            // still emits its initial burst, but the rate pass skips it because
                            // its time stays negative.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-with-last removal: the last particle moves into slot i, so
                            // particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time so the retry's ProcessLifeTime, which adds
                            // it again, leaves the age unchanged while checking the particle
                            // against its new segment.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Retries slot i, which now holds either the swapped-in particle or the
                        // same particle on its next keyframe; after removing the last particle,
                        // the retry ends the loop.
                        i--;
                        continue;
                    }

                    // Surviving particles push their state into their birth emitter; PrevPosition
                    // is saved first so InitParticle can interpolate along the movement.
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

                // Called once per frame before any Emit call on the emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative limit cast to uint becomes very large, and the clamp to Capacity then
                // keeps writes inside ParticlesData in either case.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                // Initial bursts: each context emits until its EmitParticleCount is used up or the
                // limit is hit; any count left over waits for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        // Sets rates toward keyframe 1; the return value is ignored because a new
                        // particle is kept even if it has no next keyframe.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as a period in seconds between particles; zero or less
                // turns off timed emission.
                float emitPeriod = emitterEnvironment.EmissionRate;
                if (emitPeriod > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration == -1.0f || emitterElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped when it spans the whole lifetime; with
                            // 0.2 to 0.8 and LifeTime 2, emission happens only while the context's
                            // age is between 0.4 and 1.6.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount carries the unspent part of a period between frames; 0.09
                            // plus 0.016 gives 0.106, enough for one particle with 0.006 left
                            // over.
                            float emitElapsedTime = emitterContext.EmitCount + timeInSeconds;
                            while(emitElapsedTime >= emitPeriod && layer.ParticlesCount < particleLimit)
                            {
                                // After subtracting, the remainder is how long ago within this
                                // frame the particle was emitted; 0.006 out of 0.016 gives delta
                                // 0.375 for InitParticle.
                                emitElapsedTime -= emitPeriod;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitElapsedTime * invTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // Ages the new particle by that remainder; if it passes segment
                                // ends, the loop steps keyframes with no extra time, and if they
                                // run out the slot is not counted and is reused, but the period is
                                // still spent.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitElapsedTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up physics step and
                                    // Position after it, so the birth emitter sees the particle's
                                    // movement.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, emitElapsedTime);
                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offsetting by the frame time means that once a later update
                                    // adds its frame time, the child's accumulator equals this
                                    // particle's age.
                                    birthEmitterContext.EmitCount = emitElapsedTime - timeInSeconds;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped emission, whole periods still owed are
                            // dropped so no backlog builds; 0.35 left with a period of 0.1 keeps
                            // 0.05.
                            if (emitElapsedTime >= emitPeriod)
                                emitElapsedTime %= emitPeriod;

                            emitterContext.EmitCount = emitElapsedTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start of the
        /// keyframe it is heading to; with LifeTime 2 and a target start of 0.5, true while age is
        /// under 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Applies the scale to gravity and wind once per frame so every particle step reuses them.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit integration step: keyframe rates first, then physics forces on velocity,
        /// then position, then render-only adjustments that do not feed back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D relativeAccel = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point, so a
            // particle exactly at its emit position gets only the other forces.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccel);
                // The tangent is the radial unit vector turned a quarter turn, so TangentialAccel
                // pushes perpendicular to the offset from the emit point.
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;
                relativeAccel.X = radialAccel.X + tangentialAccel.X;
                relativeAccel.Y = radialAccel.Y + tangentialAccel.Y;
            }
            relativeAccel.X += context->Gravity.X;
            relativeAccel.Y += context->Gravity.Y;

            Vector2D magneticAccel;
            // Pulls with a force proportional to the distance between the magnetic point and the
            // particle's absolute position, EmitPosition plus Position.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in relativeAccel, in magneticAccel, out relativeAccel);

            Vector2D resistanceAccel;
            // Drag proportional to the current velocity, opposing it.
            resistanceAccel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistanceAccel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in relativeAccel, in resistanceAccel, out relativeAccel);

            // Velocity is updated before position so the new velocity moves the particle; wind
            // then shifts position directly without changing velocity.
            particle->Direction.X += relativeAccel.X * timeInSeconds;
            particle->Direction.Y += relativeAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blends only RenderPosition toward BlendPosition with a factor that grows with age;
            // Position is untouched, so the blend does not build up across frames. Age 1 of
            // LifeTime 2 with a multiplier of 0.5 gives 0.25.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // Turbulence samples the map at the render position, shifted by layer time, and tiles
            // it by mirroring.
            int turbulenceEvolutionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbulenceEvolutionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            turbulenceEvolutionX = turbulenceEvolutionX < 0 ? -turbulenceEvolutionX : turbulenceEvolutionX;
            turbulenceEvolutionY = turbulenceEvolutionY < 0 ? -turbulenceEvolutionY : turbulenceEvolutionY;
            int gridIndexX = turbulenceEvolutionX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int gridIndexY = turbulenceEvolutionY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int turbulenceX = turbulenceEvolutionX - gridIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int turbulenceY = turbulenceEvolutionY - gridIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored: the offset t becomes size - 1 - t; with width 64, 70 falls
            // in tile 1 at offset 6 and reads column 57, so tile seams line up.
            turbulenceX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceX << 1)) * (gridIndexX & 1);
            turbulenceY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceY << 1)) * (gridIndexY & 1);

            // Turbulence grows from zero at birth to full strength at TurbulenceFadeInTime, then
            // stays capped.
            float turbulenceFadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFadeInFactor > 1.0f)
                turbulenceFadeInFactor = 1.0f;
            byte* turbulenceMapData = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulenceFactor;
            // One 8-bit map gives both axes: X reads row turbulenceY and Y reads the vertically
            // mirrored row.
            turbulenceFactor.X = turbulenceMapData[turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX];
            turbulenceFactor.Y = turbulenceMapData[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY) * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX];
            // Maps a byte to between -1 and 1: 0 gives -1, 255 gives 1.
            Vector2D.Multiply(in turbulenceFactor, (1.0f / 255.0f) * 2.0f, out turbulenceFactor);
            Vector2D.Subtract(in turbulenceFactor, 1.0f, out turbulenceFactor);

            Vector2D turbulencePosition;
            Vector2D.Multiply(in turbulenceFactor, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInFactor, out turbulencePosition);
            Vector2D.Add(in particle->RenderPosition, in turbulencePosition, out particle->RenderPosition);

            float turbulenceSizeFactor = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInFactor;
            particle->RenderSizeX += turbulenceFactor.X * turbulenceSizeFactor;
            // Turbulence can shrink the render size, which is clamped at zero on each axis.
            if (particle->RenderSizeX < 0.0f)
                particle->RenderSizeX = 0.0f;
            particle->RenderSizeY += turbulenceFactor.Y * turbulenceSizeFactor;
            if (particle->RenderSizeY < 0.0f)
                particle->RenderSizeY = 0.0f;
        }
       
        /// <summary>
        /// Moves the particle to its next keyframe segment and sets per-second rates that reach the
        /// target values, with fresh variance, by the target keyframe's start time. Returns false
        /// at the last keyframe unless Loopback is set, there are at least two keyframes and
        /// LifeTime is positive; looping resets index and age but keeps the particle's current
        /// values as the starting point.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left and decide which properties change
            // during this segment; unflagged ones get a rate of zero.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            // Inverse of the time left in the segment; LifeTime 2, target start 0.5 and age 0.2
            // give 1 / 0.8 = 1.25, so R going from 0 to 1 changes at 1.25 per second.
            float duration = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random2;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                float destValue = keyframes[particle->KeyFrameIndex].Color.R;
                particle->DeltaColorR = (destValue + keyframes[particle->KeyFrameIndex].ColorVariance.R * random2 - particle->ColorR) * duration;
            }
            else
                particle->DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                float destValue = keyframes[particle->KeyFrameIndex].Color.G;
                particle->DeltaColorG = (destValue + keyframes[particle->KeyFrameIndex].ColorVariance.G * random2 - particle->ColorG) * duration;
            }
            else
                particle->DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                float destValue = keyframes[particle->KeyFrameIndex].Color.B;
                particle->DeltaColorB = (destValue + keyframes[particle->KeyFrameIndex].ColorVariance.B * random2 - particle->ColorB) * duration;
            }
            else
                particle->DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                float destValue = keyframes[particle->KeyFrameIndex].Color.A;
                particle->DeltaColorA = (destValue + keyframes[particle->KeyFrameIndex].ColorVariance.A * random2 - particle->ColorA) * duration;
            }
            else
                particle->DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframes[particle->KeyFrameIndex].Size.X + keyframes[particle->KeyFrameIndex].SizeVariance.X * random2 - particle->SizeX) * duration;
            }
            else
                particle->DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeY = (keyframes[particle->KeyFrameIndex].Size.Y + keyframes[particle->KeyFrameIndex].SizeVariance.Y * random2 - particle->SizeY) * duration;
            }
            else
                particle->DeltaSizeY = 0.0f;
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                random2 = 1.0f - random.NextFloat() * 2;
                particle->DeltaRotate = (keyframes[particle->KeyFrameIndex].Rotate + keyframes[particle->KeyFrameIndex].RotateVariance * random2 
                    - particle->Rotate) * duration;
            }
            else
                particle->DeltaRotate = 0.0f;

            // Drawn outside the branch because both branches use it.
            random2 = 1.0f - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame + keyframes[particle->KeyFrameIndex].FrameVariance * random2 - particle->Frame) * duration;
            }
            else
            {
                // Without the Frame flag the frame speed is re-rolled from the emitter at each
                // keyframe.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
            }

            return true;
        }
    }
}
