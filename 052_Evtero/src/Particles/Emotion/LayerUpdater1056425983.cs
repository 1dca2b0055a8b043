/*
 * Advances one particle layer per frame and spawns new particles into it, with each live particle
 * driving a child emitter in a birth layer and each dying particle seeding an emitter in a death
 * layer. Particles are raw records in layer.ParticlesData, so particle k and
 * birthLayer.EmitterContexts[k] must stay paired. Update first ages particles: ProcessLifeTime
 * advances their clock, and StepParticle integrates motion and keyframe deltas. When a keyframe
 * boundary is reached, NextKeyFrame computes new per-second deltas, or the particle dies. Update
 * then drains burst counts and rate-based emission, building each new particle with InitParticle
 * followed by NextKeyFrame.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    /// <summary>
    /// Particle updater bound to the Particle16236616 record layout; every pointer cast below
    /// assumes ParticlesData holds these records back to back.
    /// </summary>
    public class LayerUpdater1056425983 : LayerUpdater {

        /// <summary>
        /// Byte size of one particle record; the particle buffer's stride must match this, since
        /// Update indexes it as a Particle16236616 array.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        
        /// <summary>
        /// Fills every field of a fresh particle from the emitter's base values plus random
        /// variance, blended with the spawning emitter context where inheritance applies. delta
        /// picks a point between the context's current and previous position, from 0 (current) to 1
        /// (previous).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta) {
            
            // Maps NextFloat's value onto a signed factor, so a draw of 0.25 gives 0.5 and adds
            // half of LifeTimeVariance.
            float variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // position is not a location; its X and Y keep the two random draws, which are reused
            // below as the color-mask sample coordinates.
            Vector2D position, emitPosition;
            
            
            Vector2D prevEmitPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), spreading particles emitted
            // within one frame along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevEmitPosition);
            Vector2D.Multiply(in prevEmitPosition, delta, out prevEmitPosition);
            Vector2D.Add(in emitterContext.Position, in prevEmitPosition, out (*particle).EmitPosition);
            
            // The emitter's shape function supplies the base offset, before jitter and transform.
            emitter.Function.Function(random, emitter, out emitPosition);
            
            position.X = random.NextFloat();
            // (x * 2 - 1) turns the 0..1 draw into -1..1, so the jitter is symmetric around the
            // shape offset.
            emitPosition.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Offsets are made relative to origin before the transform, so the matrix rotates and
            // scales about origin.
            emitPosition.X += emitter.EmitterPosition.X - origin.X;
            
            position.Y = random.NextFloat();
            emitPosition.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            // The 2x2 transform is applied to the offset only. EmitPosition stays untransformed,
            // and RenderPosition is anchor plus transformed offset.
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            
            (*particle).Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            (*particle).Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees; the unit direction is pushed through the same matrix as the
            // position offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float cx, out float sx);
            (*particle).Direction.X = transform.A * cx + transform.B *sx;
            (*particle).Direction.Y = transform.C * cx + transform.D *sx;
            
            // Speed scales the transformed direction, so a non-uniform transform also changes the
            // effective speed per axis.
            variance = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            
            // After this, the context's own velocity times SpeedInheritance is added, and that
            // part is not scaled by the particle's speed variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            
            // Uses the same random draws that jittered the position, so the mask color follows
            // where the particle lands. For example, with Width 64 and a draw of 0.5 the column is
            // (int)(0.5 * 63) = 31.
            int sampleX = (int)(position.X * (emitter.ColorMaskImageSize.Width - 1));
            int sampleY = (int)(position.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask must be a row-major buffer of at least Width * Height 32-bit pixels; the
            // offset is column plus row times Width.
            uint* pixel = (uint*)emitter.ColorMaskImage;
            pixel += sampleX + sampleY * emitter.ColorMaskImageSize.Width;
            
            Color sampleColor;
            // The packed ARGB value is unpacked by Color into byte channels.
            sampleColor.Argb = *pixel;
            
            ColorF colorMask;
            // Byte channels become 0..1 factors, so a 128 channel gives about 0.502.
            colorMask.R = sampleColor.R * (1.0f/255.0f);
            colorMask.G = sampleColor.G * (1.0f/255.0f);
            colorMask.B = sampleColor.B * (1.0f/255.0f);
            colorMask.A = sampleColor.A * (1.0f/255.0f);
            
            // Per channel order: keyframe 0 color, times mask, blended with the context color by
            // ColorInheritance, then variance added. With color 1.0, mask 0.5, inheritance 0.25
            // and context 0.8 this gives 0.5*0.75 + 0.8*0.25 = 0.575 before variance. The mask is
            // kept so NextKeyFrame can scale later targets the same way.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * variance;
            
            // Same sequence for green; each channel draws its own variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * variance;
            
            // Same sequence for blue.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * variance;
            
            // Same sequence for alpha; the result can fall outside 0..1 once variance is added.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * variance;
            
            // Size follows the color scheme but with no mask. RenderSizeX mirrors SizeX so
            // renderers read the current value.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;
            
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeY = emitter.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * variance;
            (*particle).RenderSizeY = (*particle).SizeY;
            
            // Rotation and frame take keyframe 0 values with their own variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * variance;
            
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;
            // Base frame speed from the emitter, with variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds; emission, stepping and keyframe timing below all work in
        /// seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
            
            float timeInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into the 0..1 delta that InitParticle expects.
            // For 16 ms this is 1 / 0.016 = 62.5.
            float rcpTimeInSeconds = 1.0f / timeInSeconds;
            
            // Pins the byte array so raw particle pointers stay valid for the whole update.
            fixed (byte* ptr = layer.ParticlesData) {
                Particle16236616* particlePtr = (Particle16236616*)ptr;
                
                // The birth layer holds one emitter per live particle of this layer. The death
                // layer receives an emitter wherever a particle dies.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                
                Emitter emitter = layer.Emitter;
                
                // When a slot's particle changes keyframe or is replaced, k-- revisits the same
                // slot in the next pass.
                for (int k = 0; k < layer.ParticlesCount; k++) {
                    // True while the particle has not reached its current keyframe's start time,
                    // which is the common case of plain stepping.
                    if (ProcessLifeTime(&particlePtr[k], emitter.KeyFrames, timeInSeconds)) {
                        StepParticle(emitter, &particlePtr[k], timeInSeconds);
                    } else {
                        // False means no keyframe remains and, without Loopback, the particle
                        // dies.
                        if (!NextKeyFrame(random, emitter, &particlePtr[k])) {

                            // Drops the child emitter at the same index as the dying particle, so
                            // the particle-to-emitter pairing can hold after the swap below.
                            birthLayer.RemoveEmitter(k);

                            // The death emitter starts from the particle's final state.
                            // PrevPosition equals Position, so its burst particles share one spot.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particlePtr[k].RenderPosition;

                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particlePtr[k].Direction;
                            emitterContext.Color.R = particlePtr[k].ColorR;
                            emitterContext.Color.G = particlePtr[k].ColorG;
                            emitterContext.Color.B = particlePtr[k].ColorB;
                            emitterContext.Color.A = particlePtr[k].ColorA;
                            emitterContext.Size.X = particlePtr[k].SizeX;
                            emitterContext.Size.Y = particlePtr[k].SizeY;
                            // Seeds the burst that the burst loop of the death layer's update
                            // drains.
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particlePtr[k].LifeTime;
                            // A failed probability roll sets ElapsedTime to float.MinValue, so for
                            // non-negative start times the window test at rate emission never
                            // passes. The burst count still emits. For example, EmitProbability
                            // 0.3 with a draw of 0.5 suppresses rate emission.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-with-last removal: the last particle moves into slot k and is
                            // then processed by the k-- revisit, since it had not yet been updated
                            // this frame.
                            layer.ParticlesCount--;
                            particlePtr[k] = particlePtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, so the revisit
                            // re-adds it and does not count it twice. For example, 0.884 + 0.016 =
                            // 0.9 again, now tested against the next keyframe's boundary. After a
                            // Loopback reset this gives -0.016 and then back to 0.
                            particlePtr[k].ElapsedTime -= timeInSeconds;
                        }

                        // Both branches re-run slot k instead of moving on.
                        k--;
                        continue;
                    }

                    // Syncs the paired child emitter each frame. Shifting Position into
                    // PrevPosition first gives InitParticle the frame's movement to interpolate
                    // along.
                    ref EmitterContext bemitterContext = ref birthLayer.EmitterContexts[k];
                    bemitterContext.PrevPosition = bemitterContext.Position;
                    bemitterContext.Position = particlePtr[k].RenderPosition;
                    bemitterContext.Direction = particlePtr[k].Direction;
                    bemitterContext.Color.R = particlePtr[k].ColorR;
                    bemitterContext.Color.G = particlePtr[k].ColorG;
                    bemitterContext.Color.B = particlePtr[k].ColorB;
                    bemitterContext.Color.A = particlePtr[k].ColorA;
                    bemitterContext.Size.X = particlePtr[k].SizeX;
                    bemitterContext.Size.Y = particlePtr[k].SizeY;
                }

                EmitterContext[] layerEmitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps writes at particlePtr[ParticlesCount] within the
                // buffer's records.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity) {
                    particleLimit = (uint)layer.Capacity;
                }
                // Burst emission: each context emits its pending count at its current position
                // (delta 0). Anything left at the limit stays pending for a later frame.
                for (int k = 0; k < layer.EmittersCount; k++) {
                    ref EmitterContext emitterContext = ref layerEmitterContexts[k];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                        InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], 0.0f);
                        // Moves KeyFrameIndex to 1 and sets per-second deltas toward keyframe 1.
                        NextKeyFrame(random, emitter, &particlePtr[layer.ParticlesCount]);

                        // Appended together with the particle, so the new child emitter's index
                        // matches the new particle's index.
                        ref EmitterContext bemitterContext = ref birthLayer.AddEmitter();
                        bemitterContext.Position = particlePtr[layer.ParticlesCount].RenderPosition;
                        bemitterContext.PrevPosition = bemitterContext.Position;
                        bemitterContext.Direction = particlePtr[layer.ParticlesCount].Direction;
                        bemitterContext.Color.R = particlePtr[layer.ParticlesCount].ColorR;
                        bemitterContext.Color.G = particlePtr[layer.ParticlesCount].ColorG;
                        bemitterContext.Color.B = particlePtr[layer.ParticlesCount].ColorB;
                        bemitterContext.Color.A = particlePtr[layer.ParticlesCount].ColorA;
                        bemitterContext.Size.X = particlePtr[layer.ParticlesCount].SizeX;
                        bemitterContext.Size.Y = particlePtr[layer.ParticlesCount].SizeY;
                        bemitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        bemitterContext.EmitCount = 0.0f;
                        bemitterContext.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
                        bemitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds between particles, not particles per second, and
                // zero or less turns rate emission off.
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0.0f) {
                    for (int k = 0; k < layer.EmittersCount; k++) {
                        ref EmitterContext emitterContext = ref layerEmitterContexts[k];
                        // The context's clock advances even outside the emission window.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A Duration of -1 means no time limit.
                        if (emitter.Duration == -1.0f || elapsedTime <= emitter.Duration) {
                            // The window is a fraction of the context's lifetime: with Start 0.2,
                            // End 0.8 and LifeTime 2, emission runs from 0.4 s to 1.6 s.
                            float startEmissionTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmissionTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startEmissionTime && emitterContext.ElapsedTime < endEmissionTime) {
                                // EmitCount carries unused time between frames. For example, 0.005
                                // + 0.016 = 0.021 with rate 0.01 emits two particles, aged 0.011
                                // and 0.001, and carries 0.001.
                                float lastEmitSeconds = emitterContext.EmitCount + timeInSeconds;

                                while (lastEmitSeconds >= emissionRate) {
                                    if (layer.ParticlesCount == particleLimit) {
                                        break;
                                    }

                                    // After the subtraction, lastEmitSeconds is this particle's
                                    // age within the frame, so earlier particles are older.
                                    lastEmitSeconds -= emissionRate;

                                    // The age as a fraction of the frame places the particle back
                                    // along the emitter's path.
                                    InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], lastEmitSeconds * rcpTimeInSeconds);
                                    NextKeyFrame(random, emitter, &particlePtr[layer.ParticlesCount]);
                                    // Ages the particle immediately. If that already passes its
                                    // first keyframe boundary, ParticlesCount is not incremented
                                    // and the slot is overwritten by the next spawn.
                                    if (ProcessLifeTime(&particlePtr[layer.ParticlesCount], emitter.KeyFrames, lastEmitSeconds)) {
                                        ref EmitterContext bemitterContext = ref birthLayer.AddEmitter();
                                        // PrevPosition before the step and Position after it span
                                        // the child emitter's first movement.
                                        bemitterContext.PrevPosition = particlePtr[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, &particlePtr[layer.ParticlesCount], lastEmitSeconds);
                                        bemitterContext.Position = particlePtr[layer.ParticlesCount].RenderPosition;
                                        bemitterContext.Direction = particlePtr[layer.ParticlesCount].Direction;
                                        bemitterContext.Color.R = particlePtr[layer.ParticlesCount].ColorR;
                                        bemitterContext.Color.G = particlePtr[layer.ParticlesCount].ColorG;
                                        bemitterContext.Color.B = particlePtr[layer.ParticlesCount].ColorB;
                                        bemitterContext.Color.A = particlePtr[layer.ParticlesCount].ColorA;
                                        bemitterContext.Size.X = particlePtr[layer.ParticlesCount].SizeX;
                                        bemitterContext.Size.Y = particlePtr[layer.ParticlesCount].SizeY;
                                        bemitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // Starts the child accumulator one frame behind the
                                        // particle's age, so adding one frame's time yields the
                                        // age.
                                        bemitterContext.EmitCount = lastEmitSeconds - timeInSeconds;
                                        bemitterContext.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
                                        bemitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                                        layer.ParticlesCount++;
                                    }
                                }

                                // Reached only when the limit stopped emission. The modulo drops
                                // whole intervals so the backlog does not flood later frames; for
                                // example, 0.035 with rate 0.01 keeps about 0.005.
                                if (lastEmitSeconds >= emissionRate) {
                                    lastEmitSeconds %= emissionRate;
                                }

                                emitterContext.EmitCount = lastEmitSeconds;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds the step to the particle's clock. Returns true while the clock is before the start
        /// of the keyframe the particle is heading to; for example, LifeTime 2 with
        /// StartTimePercent 0.5 puts the boundary at 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// One explicit Euler step: keyframe deltas, forces into velocity, velocity and wind into
        /// the offset, then the render position. Position is relative to EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds) {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;
            
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential forces need a direction from the emit point, so a particle
            // exactly at its anchor gets neither.
            Vector2D acceleration = Vector2D.Zero;
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0) {
                Vector2D.Normalize(in (*particle).Position, out Vector2D r);
                // Tangent is the radial unit vector turned a quarter turn, so r (1,0) gives t
                // (0,-1).
                Vector2D t = new Vector2D(r.Y, -r.X);
                r.X *= (*particle).RadialAccel;
                r.Y *= (*particle).RadialAccel;
                t.X *= (*particle).TangentialAccel;
                t.Y *= (*particle).TangentialAccel;
                acceleration.X = r.X + t.X;
                acceleration.Y = r.Y + t.Y;
            }

            // Gravity is added in emitter space, after the transform used at spawn.
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Pulls toward MagneticPoint in proportion to the distance from the particle's
            // absolute position, acting like a spring.
            Vector2D magneticForce;
            magneticForce.X =
                (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) *
                description.MagneticForce;
            magneticForce.Y =
                (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) *
                description.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            // Drag opposes velocity in proportion to it.
            Vector2D airResist;
            airResist.X = -(*particle).Direction.X * description.AirResistance;
            airResist.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in acceleration, in airResist, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity damps velocity once per whole millisecond, and the exponent truncates: a
            // 16.7 ms step uses 16, so 0.99 gives about 0.851.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            (*particle).Direction.X *= viscosity;
            (*particle).Direction.Y *= viscosity;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            
            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Fraction of life times BlendAlphaMultiplier: ElapsedTime 1, LifeTime 2 and
            // multiplier 0.5 give 0.25.
            float blendPercent = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            // Only RenderPosition is blended, so the pull toward BlendPosition does not accumulate
            // into Position.
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, blendPercent,
                out (*particle).RenderPosition);
        }
        
        /// <summary>
        /// Advances KeyFrameIndex and sets per-second deltas so StepParticle arrives at the next
        /// keyframe's values at its start time. Returns false when no keyframe follows.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle) {
            // At the last keyframe, Loopback restarts the particle's clock and keyframes instead
            // of ending its life. A particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
                // Fewer than two keyframes leaves no next keyframe, even after a reset.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0.0f) {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // The flags come from the keyframe being left and choose which properties move during
            // the segment ending at newKeyFrame.
            ParticlesFlags flags = keyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 newKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];

            // Reciprocal of the seconds left until the new keyframe: LifeTime 2, StartTimePercent
            // 0.5 and ElapsedTime 0.2 give 1 / 0.8 = 1.25.
            float rcpTimeToEnd = 1.0f / (newKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float variance;
            float colorR, colorG, colorB, colorA;

            // The target is masked as in InitParticle, then variance is added. For example, target
            // 0.6 from a current 0.2 with rcp 1.25 gives 0.5 per second before variance. Unflagged
            // channels hold still.
            if ((flags & ParticlesFlags.ColorR) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorR = newKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (colorR + newKeyFrame.ColorVariance.R * variance
                                           - (*particle).ColorR) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorG = newKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (colorG + newKeyFrame.ColorVariance.G * variance
                                           - (*particle).ColorG) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorB = newKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (colorB + newKeyFrame.ColorVariance.B * variance
                                           - (*particle).ColorB) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorA = newKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (colorA + newKeyFrame.ColorVariance.A * variance
                                           - (*particle).ColorA) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaColorA = 0.0f;
            }

            // Size targets are not masked; the delta is formed the same way.
            if ((flags & ParticlesFlags.SizeX) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (newKeyFrame.Size.X + newKeyFrame.SizeVariance.X * variance
                                          - (*particle).SizeX) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeY = (newKeyFrame.Size.Y + newKeyFrame.SizeVariance.Y * variance
                                          - (*particle).SizeY) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaSizeY = 0.0f;
            }

            // Rotation follows the same target-minus-current rule.
            if ((flags & ParticlesFlags.Rotate) != 0) {
                variance = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaRotate = (newKeyFrame.Rotate + newKeyFrame.RotateVariance * variance
                                           - (*particle).Rotate) * rcpTimeToEnd;
            }
            else {
                (*particle).DeltaRotate = 0.0f;
            }

            // Drawn before the flag test, so one random number is used in both branches. Without
            // the Frame flag, the frame speed is redrawn from the emitter's base instead of aiming
            // at a target frame.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0) {
                (*particle).FrameSpeed = (newKeyFrame.Frame + newKeyFrame.FrameVariance * variance
                                          - (*particle).Frame) * rcpTimeToEnd;
            }
            else {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            // A following keyframe exists and its deltas are set.
            return true;
        }
    }
}
