/*
 * Advances one particle layer by a frame and spawns new particles into it. Update first ages every
 * live particle. A particle still inside its current keyframe gets a physics step. One that has
 * passed it either moves on to the next keyframe or dies, and a death appends an emitter context
 * to the layer's death layer, seeded from the particle's render position, direction, color and
 * size. Each emitter context then emits its queued burst count and, when EmissionRate is positive,
 * particles timed from accumulated seconds. InitParticle sets a particle's starting state,
 * NextKeyFrame derives per-second deltas toward the following keyframe, and StepParticle
 * integrates motion, blending, a Bezier offset and turbulence from a byte map.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Provides an implementation of Emotion particle system's layer updater routine.
    /// </summary>
    public unsafe class LayerUpdater2136458734 : LayerUpdater
    {
        /// <summary>
        /// Reports the unmanaged size of one particle record, the same type Update casts the
        /// layer's ParticlesData bytes to.
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                return sizeof(Particle5750856);
            }
        }

        /// <summary>
        /// Initializes a new particle using given emitter context and parameters.
        /// </summary>
        /// <param name="random">The random generator to use when parameters with randomization are requested.</param>
        /// <param name="layer">The layer within which the particle will be initialized.</param>
        /// <param name="emitterContext">The context of the emitter that will be emitting this particle.</param>
        /// <param name="origin">The origin position of the particle system.</param>
        /// <param name="transform">The transform matrix for transformation of given origin.</param>
        /// <param name="particle">The particle to be initialized.</param>
        /// <param name="delta">The fraction of the emitter's last movement by which the emit position is shifted back.</param>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            // Taken by ref, so the emitter settings are read in place inside the layer rather than
            // through a struct copy.
            ref Emitter emitter = ref layer.Emitter;

            // Maps a NextFloat value x to 1 - 2x. For example, x = 0.25 gives q = 0.5, so LifeTime
            // becomes the base value plus half of LifeTimeVariance. The same pattern jitters every
            // later property.
            float q = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * q;
            // Starting at keyframe 0 with zero age lets the NextKeyFrame call that Update makes
            // right after emission build deltas from keyframe 0 toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D P3, P2;

            Vector2D PointDelta = new Vector2D();
            // The emit point is moved from Position back toward PrevPosition by the fraction
            // delta. With Position (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition is
            // (7.5,0). Burst emission passes 0, so those particles start exactly at Position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out PointDelta);
            Vector2D.Multiply(in PointDelta, delta, out PointDelta);

            Vector2D.Add(in emitterContext.Position, in PointDelta, out particle->EmitPosition);

            // The emitter function writes a shape offset into P2. Position jitter and the
            // emitter's offset relative to the system origin are then added per axis.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out P2);

            P3.X = random.NextFloat();
            // 2x - 1 turns the sample into a factor from -1 to 1, so the jitter spans plus or
            // minus PositionVariance.X.
            P2.X += (P3.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            P2.X += emitter.EmitterPosition.X - origin.X;

            P3.Y = random.NextFloat();
            P2.Y += (P3.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            P2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part A, B, C, D of the matrix is applied, with no translation, so
            // Position stays an offset from EmitPosition.
            particle->Position.X = transform.A * P2.X + transform.B * P2.Y;
            particle->Position.Y = transform.C * P2.X + transform.D * P2.Y;

            // Uses the same sum StepParticle starts from, so a particle has a render position
            // before its first step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction points from DirectionOrigin's negation through the offset. The zero check
            // skips normalizing a zero-length vector, and a zero P2 leaves Direction zero, so the
            // particle then moves only by inherited speed.
            P2.X += emitter.DirectionOrigin.X;
            P2.Y += emitter.DirectionOrigin.Y;

            if (P2.X != 0.0f || P2.Y != 0.0f)
            {
                Vector2D.Normalize(in P2, out P2);
            }

            particle->Direction.X = transform.A * P2.X + transform.B * P2.Y;
            particle->Direction.Y = transform.C * P2.X + transform.D * P2.Y;

            // Scales the unit direction by the jittered speed. Speed 100, SpeedVariance 20 and s =
            // -0.5 give z = 90.
            float s = 1.0f - random.NextFloat() * 2.0f;
            float z = emitter.Speed + emitter.SpeedVariance * s;

            particle->Direction.X *= z;
            particle->Direction.Y *= z;

            q = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * q;

            q = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * q;

            // Inherited velocity is added after the speed scaling, so it is not normalized. A
            // context direction of (40,0) with SpeedInheritance 0.5 adds (20,0).
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            q = 1.0f - random.NextFloat() * 2.0f;

            // Each color channel blends keyframe 0's color with the context color by
            // ColorInheritance, then adds jitter, with no clamping. For example, R 1.0, context R
            // 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * q;
            // Copying to RenderSizeX means a particle that has not been stepped yet renders at its
            // base size.
            particle->RenderSizeX = particle->SizeX;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * q;

            q = 1.0f - random.NextFloat() * 2.0f;

            // NextKeyFrame replaces FrameSpeed whenever it advances the particle, so this value
            // survives only when there is no keyframe to move to.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * q;
        }

        /// <summary>
        /// Updates a given layer.
        /// </summary>
        /// <param name="layer">The layer to be updated.</param>
        /// <param name="random">The random generator to use when parameters with randomization are requested.</param>
        /// <param name="origin">The origin position of the particle system.</param>
        /// <param name="transform">The transform matrix for transformation of given origin.</param>
        /// <param name="scale">The scale of the particle system.</param>
        /// <param name="frameTime">The time gap between last frame and current frame.</param>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so 16 gives 0.016 s. The reciprocal, 62.5 here, later
            // turns leftover emission time into a fraction of the frame.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsFraction = 1.0f / timeInSeconds;

            // The layer's total age is copied into the physics context, where it drives how far
            // the turbulence lookup drifts.
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the pointer into ParticlesData valid. Every particle access below must
            // stay inside this block.
            fixed (byte* particlesBytes = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesBytes;
                Layer deathLayer = layer.DeathLayer;
                // One stack-allocated context per Update holds gravity and wind scaled by the
                // system scale. All StepParticle calls of this frame share it.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // ParticlesCount is re-read on each pass because removals shrink it during the
                // loop.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True while the aged particle is still before the start time of the keyframe
                    // it is heading to.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe. If it cannot advance, it
                        // dies and its state seeds a new emitter context on the death layer.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // Equal positions give the new context's particles a zero sub-frame
                            // shift.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            // This burst count is emitted by the death layer's own burst loop,
                            // which does not look at the probability roll below.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue is the most negative float, so adding frame seconds
                            // keeps a failed context's ElapsedTime below zero.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot i, so particle order
                            // is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // NextKeyFrame has already run on the aged time. Subtracting the frame
                            // time lets the repeat ProcessLifeTime call add it back, so the
                            // particle is checked against its new keyframe without being aged
                            // twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Repeats slot i. After a removal it holds the moved last particle, which
                        // has not been processed this frame. After an advance, the same particle
                        // is re-checked and may cross several keyframes in one frame.
                        i--;
                    }
                }

                // Prepare runs once per frame, before any Emit call made through InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large unsigned value. Clamping to Capacity
                // keeps ParticlesCount from passing Capacity in both emission loops.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst emission stops at zero remaining or at the limit. Any remainder stays
                    // in EmitParticleCount for later frames. These particles use delta 0 and get
                    // no physics step this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // The return value is ignored, so a burst particle is counted even when it
                        // has no keyframe to advance to.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds per particle. With a rate of 0.01, a stored
                // EmitCount of 0.005 and a 0.016 s frame, pending is 0.021: two particles are
                // emitted (0.011, then 0.001 left), and 0.001 is stored.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime;
                        // Duration -1 means the context keeps emitting with no time limit.
                        if ((elapsedTime = (emitterContext.ElapsedTime += timeInSeconds)) <= emitterEnvironment.Duration ||
                            emitterEnvironment.Duration == -1)
                        {
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0) continue;
                            // The window is a fraction of the context's LifeTime. Start 0.2, End
                            // 0.5 and LifeTime 2 allow emission only while ElapsedTime is between
                            // 0.4 and 1.0. Outside it, EmitCount is left unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                {
                                    continue;
                                }
                            }

                            float pendingEmits;
                            pendingEmits = emitterContext.EmitCount + timeInSeconds;

                            while (pendingEmits >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                pendingEmits -= emissionRate;
                                
                                // pendingEmits times the reciprocal frame time is the fraction of
                                // the frame since this particle's moment of emission. Older
                                // particles are therefore placed nearer PrevPosition: 0.011 of a
                                // 0.016 s frame gives about 0.69.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount],
                                    pendingEmits * timeInSecondsFraction);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, pendingEmits);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Stepping by the leftover time moves the particle as far as
                                    // its age implies. A particle that is not kept still uses up
                                    // its emission interval, and its slot is reused by the next
                                    // emission.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], pendingEmits);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops emission, the backlog is cut below one
                            // interval. For example, 0.035 at a rate of 0.01 becomes 0.005.
                            if (pendingEmits >= emissionRate)
                            {
                                pendingEmits %= emissionRate;
                            }

                            emitterContext.EmitCount = pendingEmits;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex already points at the target keyframe, because NextKeyFrame increments it.
        /// With StartTimePercent 0.5 and LifeTime 2, this returns true until the age reaches 1.0 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are multiplied, component by component, by the system scale. Other
        /// physics values are used unscaled.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle5750856* particle, float timeInSeconds)
        {
            // Linear interpolation: NextKeyFrame sets each delta per second, and multiplying it by
            // the step time moves the property toward its keyframe target.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;

            // Radial acceleration follows the normalized offset from the emit point, and
            // tangential acceleration follows the perpendicular (D3.Y, -D3.X). Both are skipped at
            // zero offset, where there is no direction to normalize.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D D3 = new Vector2D();
                Vector2D.Normalize(in particle->Position, out D3);
                Vector2D D4 = new Vector2D(D3.Y, -D3.X);
                D3.X *= particle->RadialAccel;
                D3.Y *= particle->RadialAccel;
                D4.X *= particle->TangentialAccel;
                D4.Y *= particle->TangentialAccel;

                accel.X = D3.X + D4.X;
                accel.Y = D3.Y + D4.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D D0, D1;
            
            // Magnetic pull grows linearly with the distance from MagneticPoint to the unblended
            // position, EmitPosition plus Position.
            D0.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            D0.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in accel, in D0, out accel);

            // Air resistance is proportional to velocity and opposes it.
            D1.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            D1.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in accel, in D1, out accel);

            // Velocity is updated before position, so the position step uses the new velocity.
            // Wind moves the position directly and never builds up in Direction.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // P is the life fraction times BlendAlphaMultiplier. For example, half of the lifetime
            // with a multiplier of 1 gives P = 0.5 as the mix factor toward BlendPosition.
            float P = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, P, out particle->RenderPosition);

            float T = particle->ElapsedTime / particle->LifeTime;

            Vector2D D5 = new Vector2D();

            // The cubic Bezier offset at life fraction T runs from StartPoint at birth to EndPoint
            // at the end of the lifetime and is added on top of the blended position.
            Vector2D.CubicBezierInterpolation(
                in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint,
                T, out D5);

            Vector2D.Add(in particle->RenderPosition, in D5, out particle->RenderPosition);
            
            // The lookup point drifts by TurbulenceEvolution times the layer's total age. It is
            // truncated to int and made non-negative below.
            int particlePosX = (int)(particle->RenderPosition.X +
                physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int particlePosY = (int)(particle->RenderPosition.Y +
                physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            particlePosX = particlePosX < 0 ? -particlePosX : particlePosX;
            particlePosY = particlePosY < 0 ? -particlePosY : particlePosY;

            // Splits the coordinate into a tile index and a position inside the tile. On odd tiles
            // the position is mirrored: width 64 and x 70 give tile 1, offset 6, then 64 - 1 - 6 =
            // 57, so the map repeats as mirrored tiles.
            int particlePosImageX = particlePosX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int particlePosImageY = particlePosY / physicsEnvironment.TurbulenceMapImageSize.Height;

            int particlePosInImageX = particlePosX - particlePosImageX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int particlePosInImageY = particlePosY - particlePosImageY * physicsEnvironment.TurbulenceMapImageSize.Height;

            particlePosInImageX = particlePosInImageX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (particlePosInImageX << 1)) * (particlePosImageX & 1);
            particlePosInImageY = particlePosInImageY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (particlePosInImageY << 1)) * (particlePosImageY & 1);


            // Turbulence strength grows linearly with age until TurbulenceFadeInTime, then stays
            // at full strength.
            float affectTime = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (affectTime > 1)
            {
                affectTime = 1.0f;
            }

            byte* imageBytes;

            // The map is read as one byte per pixel in rows of Width bytes. X samples the pixel
            // itself, and Y samples the same column in the vertically flipped row.
            imageBytes = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;

            Vector2D amount;
            amount.X = imageBytes[particlePosInImageX + particlePosInImageY * physicsEnvironment.TurbulenceMapImageSize.Width];
            amount.Y = imageBytes[particlePosInImageX + 
                (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - particlePosInImageY) *
                physicsEnvironment.TurbulenceMapImageSize.Width];
            
            // Maps byte values to the range -1 to 1: 0 gives -1, 255 gives 1 and 128 gives about
            // 0.004.
            Vector2D.Multiply(in amount, 2.0f / 255.0f, out amount);
            Vector2D.Subtract(in amount, 1.0f, out amount);
            // D5, free after the Bezier step, now holds the position offset, scaled by
            // TurbulenceAffectPosition and the fade-in factor.
            Vector2D.Multiply(in amount, physicsEnvironment.TurbulenceAffectPosition * affectTime, out D5);

            Vector2D.Add(in particle->RenderPosition, in D5, out particle->RenderPosition);

            float renderTurbSizeFactor = physicsEnvironment.TurbulenceAffectSize * affectTime;

            // Only RenderSizeX is changed, so turbulence does not build up in SizeX from frame to
            // frame. Size uses the X sample only.
            particle->RenderSizeX += amount.X * renderTurbSizeFactor;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Moves the particle's target to the following keyframe and derives per-second deltas that
        /// reach that keyframe's jittered values exactly at its start time.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At the last keyframe, a particle without Loopback or a lifetime returns false, and
            // the caller treats that as death. With Loopback, the particle restarts at keyframe 0
            // with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Fewer than two keyframes also ends the particle, since a restart needs keyframe
                // 1 as a target.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The current keyframe's flags choose which properties change on the way to the next
            // keyframe.
            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = current.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the next keyframe. Next start 0.5, LifeTime
            // 2 and age 0.25 leave 0.75 s, so moving R from 0.2 to 0.8 gives a delta of 0.8 per
            // second.
            float time_fraction = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rand, size;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                size = next.Color.R;
                particle->DeltaColorR = (size + next.ColorVariance.R * rand - particle->ColorR) * time_fraction;
            }
            else
            {
                // With the flag clear, the property holds its value until the next keyframe.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                size = next.Color.G;
                particle->DeltaColorG = (size + next.ColorVariance.G * rand - particle->ColorG) * time_fraction;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                size = next.Color.B;
                particle->DeltaColorB = (size + next.ColorVariance.B * rand - particle->ColorB) * time_fraction;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                size = next.Color.A;
                particle->DeltaColorA = (size + next.ColorVariance.A * rand - particle->ColorA) * time_fraction;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * rand - particle->SizeX) * time_fraction;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * rand - particle->Rotate) * time_fraction;
            }
            else
            {
               particle->DeltaRotate = 0.0f;
            }

            // Drawn whether or not the Frame flag is set, so both branches use the same number of
            // random values.
            rand = 1.0f - random.NextFloat() * 2.0f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * rand - particle->Frame) * time_fraction;
            }
            else
            {
                // Without the Frame flag, FrameSpeed is jittered again from the emitter settings
                // at each keyframe.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
