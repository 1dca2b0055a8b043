/*
 * Advances one particle layer by a frame of time and emits new particles from the emitter contexts
 * the layer holds. The layer's particles sit as Particle5750856 structs in a pinned byte buffer,
 * and each one is paired by index with an emitter context in the layer's BirthLayer that copies
 * its position, direction, colour and size. Update ages and moves each live particle with
 * ProcessLifeTime and StepParticle, moves it to its next keyframe through NextKeyFrame, and
 * removes it when NextKeyFrame reports the end. It then emits a burst from each context's
 * EmitParticleCount and rate-based particles from accumulated time. InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle must run in that order for each new particle.
 */
using System;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for one fixed particle layout, Particle5750856, whose properties move linearly
    /// between keyframes and whose motion comes from radial, tangential, gravity, magnetic, drag,
    /// wind, blend, Bezier and turbulence terms.
    /// </summary>
    public class LayerUpdater2136458749 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get
            {
                // Byte size of one particle; Update reads layer.ParticlesData as an array of this
                // struct, so this is the stride of that buffer.
                return sizeof(Particle5750856);
            }
        }

        /// <summary>
        /// Sets every starting field of a new particle from the emitter, keyframe 0 and the
        /// emitting context; delta (0 to 1) says how far back toward the context's previous
        /// position the particle was born within the frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856 *particle, float delta)
        {
            /// Vars
            Vector2D randPosition, emitPosition;

            ref Emitter emitter = ref layer.Emitter;

            /// LifeTime
            float rand = 1.0f - random.NextFloat() * 2.0f;
            // Each variance term uses 1 - 2*NextFloat, which spans -1 to 1 when NextFloat spans 0
            // to 1, so the value can land on either side of the base.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

            /// Execute properties
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D prevEmitPosition = default;
            #region '((EmitterContext)emitterContext).PrevPosition - ((EmitterContext)emitterContext).Position'
            // EmitPosition = Position + (PrevPosition - Position) * delta, a linear step back
            // along the context's path: delta 0 gives the current position, and delta 0.7 gives a
            // point 70% of the way back to the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevEmitPosition);
            #endregion
            #region 'prevEmitPosition * delta'
            Vector2D.Multiply(in prevEmitPosition, delta, out prevEmitPosition);
            #endregion
            #region '((EmitterContext)emitterContext).Position + prevEmitPosition'
            Vector2D.Add(in emitterContext.Position, in prevEmitPosition, out particle->EmitPosition);
            #endregion

            #region 'layer.EmitterFunction.Emit((XorshiftRandom)random, in layer.EmitterFunctionParameters, out randPosition)'
            // The layer's emitter function writes the shape-based offset into randPosition;
            // per-axis variance and the emitter position relative to origin are added to it next.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out randPosition);
            #endregion
            rand = random.NextFloat();
            randPosition.X += (rand * 2.0f - 1.0f) * emitter.PositionVariance.X;
            randPosition.X += emitter.EmitterPosition.X - origin.X;

            rand = random.NextFloat();
            randPosition.Y += (rand * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            randPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is an offset from EmitPosition, so only this offset goes through the 2x2
            // part of transform (A, B, C, D); EmitPosition is used as the context gave it.
            particle->Position.X = transform.A * randPosition.X + transform.B * randPosition.Y;
            particle->Position.Y = transform.C * randPosition.X + transform.D * randPosition.Y;

            // RenderPosition starts as EmitPosition plus offset; StepParticle rebuilds it the same
            // way each step before adding its render-only terms.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rand = 1.0f - random.NextFloat() * 2.0f;
            #region 'MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float cosAngle, out float sinAngle)'
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float cosAngle, out float sinAngle);
            #endregion

            // Direction is the unit vector of the varied angle put through the same 2x2 transform,
            // then scaled by a varied speed, so it is a velocity.
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            rand = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rand;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // The emitting context's direction is added after transform and speed scaling, so
            // inherited motion is not transformed or scaled by the particle's own speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            #region Color.R
            rand = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Mixes the keyframe-0 colour with the context colour by ColorInheritance, then adds
            // variance: keyframe R 1.0, context R 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8
            // before variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;
            #endregion

            #region Color.G
            rand = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;
            #endregion

            #region Color.B
            rand = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;
            #endregion

            #region Color.A
            rand = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;
            #endregion

            #region Size.X
            rand = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            // RenderSizeX starts equal to SizeX; later only StepParticle's turbulence makes them
            // differ.
            particle->RenderSizeX = particle->SizeX;
            #endregion

            rand = 1.0f - random.NextFloat() * 2.0f;
            // Rotate and Frame start from keyframe 0 plus variance; FrameSpeed comes from the
            // emitter and NextKeyFrame may replace it straight away.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// Frame driver: ages and steps existing particles, removes finished ones while keeping the
        /// index pairing with BirthLayer's contexts, then runs burst emission and rate emission,
        /// both capped by the particle limit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            /// Vars
            float timeInSeconds = (float)frameTime * 0.001f;
            // Reciprocal of the frame length in seconds (frameTime is scaled by 0.001), used to
            // turn a time inside the frame into a fraction of the frame for InitParticle's delta.
            float rcTimeInSeconds = 1.0f / timeInSeconds;

            // Total layer time, passed through the physics context to drive turbulence map
            // evolution.
            layer.ElapsedTime += timeInSeconds;

            // Pinning the buffer keeps every particle pointer valid for the whole update; all
            // particle access goes through this block.
            fixed (byte *bParticlesData = layer.ParticlesData)
            {
                Particle5750856 *particles = (Particle5750856 *)bParticlesData;
                // BirthLayer holds one emitter context per particle of this layer, at the same
                // index.
                Layer parent = layer.BirthLayer;
                
                /// PhysicsEnvironmentContext
                PhysicsEnvironmentContext *physicsEnvironmenContext = stackalloc PhysicsEnvironmentContext[1];
                // Scaled gravity and wind plus layer time are computed once per frame into this
                // one-element stack buffer and shared by every StepParticle call.
                physicsEnvironmenContext->ElapsedTime = layer.ElapsedTime;
                #region 'TransformPhysicsParameters((PhysicsEnvironment)layer.PhysicsEnvironment, in scale, (PhysicsEnvironmentContext*)physicsEnvironmenContext)'
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmenContext);
                #endregion

                // ParticlesCount can shrink inside the loop, so the bound is read again on each
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    #region ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)
                    // True while the particle has not yet reached the start time of the keyframe
                    // it is heading to; only then is it moved this frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        #endregion
                    {
                        #region 'StepParticle(in layer.PhysicsEnvironment, physicsEnvironmenContext, &particles[i], timeInSeconds)'
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmenContext, &particles[i], timeInSeconds);
                        #endregion
                    }
                    else
                    {
                        #region 'NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])'
                        // The particle reached its target keyframe; a false result means it has no
                        // keyframe left and must be removed.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        #endregion
                        {
                            #region 'parent.RemoveEmitter((int)i)'
                            // Swap-remove: the paired context is dropped by index and the last
                            // particle is copied into slot i, so the buffer stays dense.
                            parent.RemoveEmitter((int)i);
                            #endregion
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time added by ProcessLifeTime is taken back so the retry adds it
                            // again against the new target: after a loopback ElapsedTime goes 0,
                            // then -t, then back to 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is processed again, either the moved-in last particle or the same
                        // particle with its new keyframe; when i was the last slot the loop bound
                        // ends it.
                        i--;
                        continue;
                    }

                    // After a step, the paired context gets the particle's previous and new render
                    // position and its state, so particles emitted from it next frame follow this
                    // particle.
                    ref EmitterContext parentEmitterContext = ref parent.EmitterContexts[i];

                    /// PrevPosition
                    parentEmitterContext.PrevPosition = parentEmitterContext.Position;

                    /// Position
                    parentEmitterContext.Position = particles[i].RenderPosition;

                    /// Direction
                    parentEmitterContext.Direction = particles[i].Direction;

                    /// Color
                    parentEmitterContext.Color.R = particles[i].ColorR;
                    parentEmitterContext.Color.G = particles[i].ColorG;
                    parentEmitterContext.Color.B = particles[i].ColorB;
                    parentEmitterContext.Color.A = particles[i].ColorA;

                    /// Size
                    parentEmitterContext.Size.X = particles[i].RenderSizeX;
                }

                /// Prepare
                #region 'layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters)'
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                #endregion

                // Emitting contexts of this layer itself, separate from the BirthLayer contexts
                // that this layer's particles write to.
                EmitterContext[] emittersContext = layer.EmitterContexts;

                /// Create child particles
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // ParticleLimit is cast to uint and never allowed past the buffer capacity; a
                // negative limit wraps to a large value and is then cut to Capacity.
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Burst emission: each context emits its pending EmitParticleCount at once, with
                // delta 0 and no age, whatever its ElapsedTime or emit window.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emittersContext[i];

                    // When the limit stops the loop, the rest of EmitParticleCount stays on the
                    // context for a later frame.
                    for (; emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit; layer.ParticlesCount++)
                    {
                        #region 'InitParticle(random, in layer, in emitterContext, in position, (Matrix2D)transform, (Particle5750856*)&particles[layer.ParticlesCount], 0.0f)'
                        InitParticle(random, layer, ref emitterContext, origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        #endregion

                        #region 'NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount])'
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        #endregion

                        // Each new particle adds its paired context at the end of BirthLayer's
                        // list, matching the particle's index ParticlesCount; PrevPosition equals
                        // Position, so the first interpolation in a later InitParticle has no
                        // length.
                        ref EmitterContext childEmitterContext = ref parent.AddEmitter();

                        /// Position
                        childEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;

                        /// PrevPosition
                        childEmitterContext.PrevPosition = childEmitterContext.Position;

                        /// Direction
                        childEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        /// Color
                        childEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        childEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        childEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        childEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        /// Size
                        childEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                        /// EmitParticleCount
                        childEmitterContext.EmitParticleCount = parent.EmitterEnvironment.InitialParticleCount;

                        /// EmitCount
                        childEmitterContext.EmitCount = 0.0f;

                        /// LifeTime
                        childEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                        /// ElapsedTime
                        childEmitterContext.ElapsedTime = random.NextFloat() <= parent.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        // One pending burst particle is used up; ParticlesCount is raised by the
                        // loop header.
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is used as an interval in seconds between emissions, compared
                // against accumulated time; zero or negative turns rate emission off.
                float emitTime = emitterEnvironment.EmissionRate;

                if (emitTime > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emittersContext[i];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        float emitterElapsedTime = emitterContext.ElapsedTime;

                        // A Duration of -1 means no time limit; otherwise emission stops once the
                        // context is older than Duration.
                        if (emitterEnvironment.Duration != -1.0f && emitterElapsedTime > emitterEnvironment.Duration)
                            continue;

                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            // Emit window as fractions of the context's LifeTime: LifeTime 2 with
                            // start 0.25 and end 0.5 allows emission only while ElapsedTime is
                            // between 0.5 and 1; the check is skipped for the 0-to-1 default.
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Leftover time from earlier frames plus this frame; each emitTime in it
                        // yields one particle.
                        float timeAccumulator = emitterContext.EmitCount + timeInSeconds;

                        while (timeAccumulator >= emitTime && layer.ParticlesCount < particleLimit)
                        {
                            // After the subtraction the accumulator is how long before frame end
                            // the particle was born: frame 0.1, leftover 0, interval 0.03 gives
                            // ages 0.07, 0.04 and 0.01, with 0.01 kept.
                            timeAccumulator -= emitTime;
                            #region 'InitParticle(random, in layer, in emitterContext, in position, (Matrix2D)transform, (Particle5750856*)&particles[layer.ParticlesCount], timeAccumulator * rcTiemInSeconds)'
                            // delta = age / frame length, so a particle born 0.07 into the past of
                            // a 0.1 frame starts 70% of the way back toward the context's previous
                            // position.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, timeAccumulator * rcTimeInSeconds);
                            #endregion

                            #region 'NextKeyFrame(random, in layer.Emitter, (KeyFrame2[])layer.KeyFrames, (Particle5750856*)&particles[layer.ParticlesCount])'
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            #endregion

                            #region 'ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeAccumulator)'
                            // The new particle is aged by the time it has existed during this
                            // frame. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeAccumulator);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            #endregion
                            {
                                // The paired context is added only for a kept particle; its
                                // EmitCount is set to the particle age minus the frame length,
                                // which is zero or negative, for example 0.07 - 0.1 = -0.03.
                                ref EmitterContext childEmitterContext = ref parent.AddEmitter();

                                /// PrevPosition
                                childEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                #region 'StepParticle(in layer.PhysicsEnvironment, (PhysicsEnvironmentContext*)physicsEnvironmenContext, (Particle5750856*)&particles[layer.ParticlesCount], timeAccumulator)'
                                // PrevPosition is taken before this step and Position after it,
                                // and the step uses the particle's age, so the new particle moves
                                // as if born earlier in the frame.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmenContext, &particles[layer.ParticlesCount], timeAccumulator);
                                #endregion

                                /// Position
                                childEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;

                                /// Direction
                                childEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                /// Color
                                childEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                childEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                childEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                childEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                /// Size
                                childEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                                /// EmitParticleCount
                                childEmitterContext.EmitParticleCount = parent.EmitterEnvironment.InitialParticleCount;

                                /// EmitCount
                                childEmitterContext.EmitCount = timeAccumulator - timeInSeconds;

                                /// LifeTime
                                childEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                                /// ElapsedTime
                                childEmitterContext.ElapsedTime = random.NextFloat() <= parent.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                // Counting the slot only now lets a particle rejected above be
                                // overwritten by the next InitParticle.
                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit cut the loop short, the surplus is cut back below one
                        // interval so it cannot build up into a large burst later: 0.1 with
                        // interval 0.03 becomes 0.01.
                        if (timeAccumulator >= emitTime)
                            timeAccumulator %= emitTime;

                        // Stores the remainder as this context's start for the next frame's
                        // accumulation.
                        emitterContext.EmitCount = timeAccumulator;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start time of
        /// keyframe KeyFrameIndex, its current target: LifeTime 2 and StartTimePercent 0.5 stay
        /// true while ElapsedTime is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Writes gravity and wind, each multiplied with scale, into the shared context; Update
        /// calls it once per frame before any StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            #region 'scale * environment.Gravity'
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            #endregion
            #region 'scale * environment.Wind'
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
            #endregion
        }

        /// <summary>
        /// Moves one particle by timeInSeconds: property deltas from NextKeyFrame, force
        /// integration on the offset Position, then render-only terms that are rebuilt each step
        /// and never stored into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle5750856 *particle, float timeInSeconds)
        {
            // Linear change toward the target keyframe at the rates NextKeyFrame set; unflagged
            // properties have rate 0 and hold.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D resultantForce = Vector2D.Zero; // resultant force
            
            // Radial and tangential forces need a direction from the emit point; a zero offset has
            // none, so they are skipped and normalising zero is avoided.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                #region 'Vector2D.Normalize(in particle.Position, out Vector2D distPos)'
                Vector2D.Normalize(in particle->Position, out Vector2D distPos);
                #endregion
                // Perpendicular to the radial direction, so TangentialAccel pushes the particle
                // around the emit point.
                Vector2D distOrth = new Vector2D(distPos.Y, -distPos.X);

                distPos.X *= particle->RadialAccel;
                distPos.Y *= particle->RadialAccel;

                distOrth.X *= particle->TangentialAccel;
                distOrth.Y *= particle->TangentialAccel;

                resultantForce.X = distPos.X + distOrth.X;
                resultantForce.Y = distPos.Y + distOrth.Y;
            }

            /// Gravity
            resultantForce.X += context->Gravity.X;
            resultantForce.Y += context->Gravity.Y;

            /// Magnetic point
            Vector2D magneticForce;
            #region '(physicsEnvironment.MagneticPoint - particle.EmitPosition - particle.Position) * physicsEnvironment.MagneticForce'
            // Pull toward MagneticPoint that grows with distance from the particle's world
            // position (EmitPosition plus offset), scaled by MagneticForce.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            #endregion
            #region 'resultantForce + magneticForce'
            Vector2D.Add(in resultantForce, in magneticForce, out resultantForce);
            #endregion

            /// Air resistance
            Vector2D airResistance;
            #region '-particle.Direction * physicsEnvironment.AirResistance'
            // Drag opposite the current velocity, proportional to speed.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            #endregion
            #region 'resultantForce + airResistance'
            Vector2D.Add(in resultantForce, in airResistance, out resultantForce);
            #endregion
            
            // Velocity is updated first and the new velocity moves the position; wind then moves
            // the position directly without entering the velocity.
            particle->Direction.X += resultantForce.X * timeInSeconds;
            particle->Direction.Y += resultantForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            /// Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and the integrated offset, so the blend,
            // Bezier and turbulence terms added below never add up across steps.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Life fraction times BlendAlphaMultiplier sets how strongly RenderPosition is mixed
            // with BlendPosition as the particle ages.
            float elapsedTimePercent = particle->ElapsedTime / particle->LifeTime;

            /// Blend position
            float blendAlpha = elapsedTimePercent * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float timePercent = particle->ElapsedTime / particle->LifeTime;
            
            // A cubic Bezier offset over the particle's life fraction is added to the render
            // position.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, timePercent, out Vector2D cbiResultant);

            #region 'particle.RenderPosition + cbiResultant'
            Vector2D.Add(in particle->RenderPosition, in cbiResultant, out particle->RenderPosition);
            #endregion

            // Turbulence is sampled at the render position moved by TurbulenceEvolution times
            // layer time, truncated to whole pixels.
            int mapPosX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int mapPosY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            
            // Negative coordinates are mirrored to positive ones before tiling.
            mapPosX = mapPosX < 0 ? -mapPosX : mapPosX;
            mapPosY = mapPosY < 0 ? -mapPosY : mapPosY;
            
            // How many whole map widths or heights the coordinate has passed; the remainder is the
            // position inside the current tile.
            int mapRepeatX = mapPosX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int mapRepeatY = mapPosY / physicsEnvironment.TurbulenceMapImageSize.Height;

            mapPosX = mapPosX - mapRepeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
            mapPosY = mapPosY - mapRepeatY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are read backward so the map repeats mirrored: width 100 and x 150 give
            // tile 1, remainder 50, then 50 + (99 - 100) = 49, while x 250 gives tile 2 and stays
            // 50.
            mapPosX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapPosX << 1)) * (mapRepeatX & 1);
            mapPosY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapPosY << 1)) * (mapRepeatY & 1);

            // Turbulence strength ramps linearly from 0 to full over TurbulenceFadeInTime of
            // particle age, then stays at 1.
            float affectPeroid = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            
            if (affectPeroid > 1.0f)
                affectPeroid = 1.0f;

            // The map is read as one byte per pixel in rows of Width bytes.
            byte *image = (byte *)physicsEnvironment.TurbulenceMapImage.ToPointer();
            Vector2D turbulenceAffect;
            turbulenceAffect.X = image[mapPosY * physicsEnvironment.TurbulenceMapImageSize.Width + mapPosX];
            // The Y offset reads the same column from the vertically flipped row, so the two axes
            // take different pixels.
            turbulenceAffect.Y = image[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapPosY) * physicsEnvironment.TurbulenceMapImageSize.Width + mapPosX];

            #region 'turbulenceAffect * 0.007843138f'
            // The byte is scaled and then 1 is subtracted, so the offset can be negative: byte 0
            // gives -1.
            Vector2D.Multiply(in turbulenceAffect, 0.007843138f, out turbulenceAffect);
            #endregion
            #region 'turbulenceAffect - 1.0f'
            Vector2D.Subtract(in turbulenceAffect, 1.0f, out turbulenceAffect);
            #endregion
            #region 'turbulenceAffect * physicsEnvironment.TurbulenceAffectPosition * affectPeroid'
            Vector2D.Multiply(in turbulenceAffect, physicsEnvironment.TurbulenceAffectPosition * affectPeroid, out Vector2D affectPos);
            #endregion

            #region 'particle.RenderPosition + affectPos'
            Vector2D.Add(in particle->RenderPosition, in affectPos, out particle->RenderPosition);
            #endregion

            float affectSize = physicsEnvironment.TurbulenceAffectSize * affectPeroid;

            // Only the X turbulence sample changes render size, and the size is clamped at 0.
            particle->RenderSizeX += turbulenceAffect.X * affectSize;

            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Moves the particle from its current keyframe toward the next one, setting per-second
        /// rates so each flagged property reaches its varied target value at the next keyframe's
        /// start time; returns false when no keyframe is left and looping is not allowed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856 *particle)
        {
            /// Vars
            float rand;

            // At the last keyframe a loop restarts from keyframe 0 with age 0, which needs
            // Loopback, at least two keyframes and a positive LifeTime; a single keyframe always
            // returns false.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // Flags of the keyframe being left decide which properties change on the way to the
            // next one.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds left until the next keyframe, used as a rate multiplier in
            // spite of its name.
            float timeInSeconds = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                float v2 = nextKeyFrame.Color.R;
                // Rate = (target + variance - current) / time left: ColorR 0.2, target 1.0, next
                // start 0.5 of LifeTime 2 and age 0 give 0.8 per second, reaching 1.0 at age 1.
                particle->DeltaColorR = ((v2 + nextKeyFrame.ColorVariance.R * rand) - particle->ColorR) * timeInSeconds;
            }
            else
            {
                // Unflagged properties get rate 0 and keep their value until a later keyframe
                // changes them.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                float v3 = nextKeyFrame.Color.G;
                particle->DeltaColorG = ((v3 + nextKeyFrame.ColorVariance.G * rand) - particle->ColorG) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                float v4 = nextKeyFrame.Color.B;
                particle->DeltaColorB = (((v4 + nextKeyFrame.ColorVariance.B * rand) - particle->ColorB) * timeInSeconds);
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                float v5 = nextKeyFrame.Color.A;
                particle->DeltaColorA = ((v5 + nextKeyFrame.ColorVariance.A * rand) - particle->ColorA) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand - particle->SizeX) * timeInSeconds;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rand - particle->Rotate) * timeInSeconds;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens before the branch, so both FrameSpeed paths use it and a Frame
            // draw is taken on every call.
            rand = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With Frame flagged, FrameSpeed is set to reach the target frame at the next
                // keyframe; otherwise it is drawn again from the emitter's speed and variance.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand - particle->Frame) * timeInSeconds;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            // A true result means the particle keeps living toward keyframe KeyFrameIndex, the
            // index ProcessLifeTime checks next.
            return true;
        }
    }
}
