/*
 * Advances one particle layer by a frame, then spawns new particles from the layer's emitter
 * contexts. Particles live as unmanaged records inside layer.ParticlesData. Each live particle
 * also has an emitter context at the same index in layer.BirthLayer, which is refreshed every
 * frame so the child layer can emit from it. Update first ages and steps existing particles,
 * removing finished ones by swapping the last record into the hole. It then emits a one-off burst
 * per context, and finally emits at a steady rate per context. InitParticle sets starting values,
 * NextKeyFrame sets per-second deltas toward the next keyframe, ProcessLifeTime ages a particle
 * and StepParticle integrates it.
 */
using System;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1071105533 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets the raw ParticlesData bytes as an
        /// array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize {
            get {
                return sizeof(Particle14139464);
            }
        }
        /// <summary>
        /// Fills a fresh particle from the emitter settings and keyframe 0. delta places the spawn
        /// point between the emitter's current and previous position. Update calls NextKeyFrame
        /// right after this, and it may replace FrameSpeed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta) {
            Vector2D vec, temp;
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2r maps r = 0 to +1, r = 0.5 to 0 and r = 1 to -1, so each Variance field acts
            // as a half-width around its base value. The same pattern repeats for every randomized
            // property below.
            float random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_factor;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;
            Vector2D velocity;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With 0.004 s left over
            // from a 0.016 s frame, delta is 0.25, so the particle starts a quarter of the way
            // back along the emitter's last move. This smooths the trail of fast emitters.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
            Vector2D.Multiply(in velocity, delta, out velocity);
            Vector2D.Add(in emitterContext.Position, in velocity, out (*particle).EmitPosition);
            // The emitter function supplies the base spawn offset. Prepare must already have run
            // this frame, which Update does before either emission loop.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out temp);
            // vec.X and vec.Y are kept after their use here because they also pick the color-mask
            // pixel below. As a result, the jittered spawn offset and the sampled mask color are
            // correlated.
            vec.X = random.NextFloat();
            temp.X += (vec.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Emitter position is made relative to origin. The offset is then mapped by only the
            // A, B, C, D part of transform into Position, which stays relative to EmitPosition;
            // RenderPosition is their sum.
            temp.X += emitter.EmitterPosition.X - origin.X;
            vec.Y = random.NextFloat();
            temp.Y += (vec.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            temp.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * temp.X + transform.B * temp.Y;
            (*particle).Position.Y = transform.C * temp.X + transform.D * temp.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;


            random_factor = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The resulting unit direction goes through the same 2x2
            // transform as the position offset, so rotation and scale of the layer affect launch
            // direction too.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random_factor), out var cos, out var sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            random_factor = 1.0f - random.NextFloat() * 2.0f;
            // Speed scales the transformed direction, so Direction holds a velocity from here on,
            // not a unit vector.
            float speed = emitter.Speed + emitter.SpeedVariance * random_factor;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random_factor;

            // Tangential acceleration is drawn here. After it, the emitter context's direction is
            // added, scaled by SpeedInheritance: 0 ignores the parent's motion and 1 adds it in
            // full.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random_factor;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Truncated pixel index into the mask. For example, width 64 and vec.X 0.5 give column
            // 31, and vec.X 1 would give the last column 63.
            int x = (int)(vec.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(vec.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as 32-bit ARGB pixels in row-major order, Width pixels per row.
            var ptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            ptr += x + y * emitter.ColorMaskImageSize.Width;
            Color colorMask;
            colorMask.Argb = *ptr;
            ColorF colorMaskf;
            // Each byte channel is scaled into 0..1, so 255 becomes 1 and 0 becomes 0.
            colorMaskf.R = (float)colorMask.R * (1f / 255f);
            colorMaskf.G = (float)colorMask.G * (1f / 255f);
            colorMaskf.B = (float)colorMask.B * (1f / 255f);
            colorMaskf.A = (float)colorMask.A * (1f / 255f);

            // Each channel is built the same way. The keyframe 0 color is multiplied by the mask,
            // blended with the parent context color by ColorInheritance, then jittered. For
            // example, R 1.0, mask 0.5, inheritance 0.25 and parent 0.8 give 0.5 * 0.75 + 0.8 *
            // 0.25 = 0.575 before variance. The mask is also saved so NextKeyFrame scales later
            // target colors by it.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMaskf.R;
            (*particle).ColorR *= colorMaskf.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * random_factor;
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMaskf.G;
            (*particle).ColorG *= colorMaskf.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * random_factor;
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMaskf.B;
            (*particle).ColorB *= colorMaskf.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * random_factor;
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMaskf.A;
            (*particle).ColorA *= colorMaskf.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * random_factor;

            // Size follows the color pattern without a mask. RenderSizeX starts equal to SizeX;
            // only RenderSizeX later receives the turbulence offset.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * random_factor;
            (*particle).RenderSizeX = (*particle).SizeX;


            // Starting rotation from keyframe 0 with its variance.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random_factor;
            // Starting frame index from keyframe 0 with its variance.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_factor;
            // Initial frame speed from the emitter. NextKeyFrame may replace it immediately when
            // keyframe 0 animates Frame.
            random_factor = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_factor;
        }
        /// <summary>
        /// frameTime is in milliseconds and is converted to seconds. k turns a leftover time into a
        /// fraction of the frame for InitParticle's delta.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            float t = frameTime * 0.001f;

            var k = 1f / t;

            layer.ElapsedTime += t;

            // Pins the particle byte array so the raw pointer stays valid through all three passes
            // below.
            fixed(byte* pData = layer.ParticlesData) {
                var particles = (Particle14139464*)pData;
                var birthLayer = layer.BirthLayer;
                // One physics context is shared by every StepParticle call this frame. It carries
                // the layer age and the scaled gravity and wind.
                var physicsContext = stackalloc PhysicsEnvironmentContext[1];

                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Live pass. A particle still before its current keyframe's start is stepped by t.
                // Otherwise it either advances to the next keyframe or is removed, and the same
                // index is processed again.
                for (int i = 0; i < layer.ParticlesCount; ++i) {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, t)) {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], t);
                    } else {
                        // On removal, the last particle is copied into slot i and the child
                        // context at i is removed. The copied particle has not been aged yet, so
                        // the repeat with --i processes it normally.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        } else {
                            // Age is rolled back by t because the repeat pass adds t again. The
                            // particle therefore keeps its age but is tested against the new
                            // keyframe. After a Loopback reset to 0, the age goes to -t and then
                            // back to 0. Several keyframes crossed in one frame are handled by
                            // repeating the pass.
                            particles[i].ElapsedTime -= t;
                        }

                        --i;
                        continue;
                    }

                    // The child context mirrors the stepped particle. PrevPosition keeps last
                    // frame's position so the child layer can interpolate spawn points along this
                    // particle's path.
                    ref var context = ref birthLayer.EmitterContexts[i];
                    context.PrevPosition = context.Position;
                    context.Position = particles[i].RenderPosition;
                    context.Direction = particles[i].Direction;
                    context.Color.R = particles[i].ColorR;
                    context.Color.G = particles[i].ColorG;
                    context.Color.B = particles[i].ColorB;
                    context.Color.A = particles[i].ColorA;
                    context.Size.X = particles[i].RenderSizeX;
                }

                // Runs once per frame before any InitParticle call, since InitParticle uses the
                // emitter function's Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;
                // Effective cap on live particles: the smaller of the environment's ParticleLimit
                // and the layer's Capacity.
                uint particlesToEmitLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if(particlesToEmitLimit > layer.Capacity) {
                    particlesToEmitLimit = layer.Capacity;
                }

                // Burst pass. Each context spends its EmitParticleCount one particle at a time
                // until it runs out or the cap is reached, and any remainder waits for later
                // frames. Burst particles spawn at the context's current position with delta 0 and
                // are not aged or stepped this frame.
                for (int i = 0; i < layer.EmittersCount; ++i) {
                    ref var emitterContext = ref contexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesToEmitLimit) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);

                        // Sets the deltas that carry the new particle from keyframe 0 toward
                        // keyframe 1.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets its own child context, appended in step with
                        // ParticlesCount so the indexes match.
                        ref var particleEmitterContext = ref birthLayer.AddEmitter();

                        particleEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        particleEmitterContext.PrevPosition = particleEmitterContext.Position;
                        particleEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        particleEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        particleEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        particleEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        particleEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        particleEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        particleEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        particleEmitterContext.EmitCount = 0f;
                        particleEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // Probability roll for the child context. float.MinValue plus any frame
                        // time stays negative, so a failed context stays skipped by the rate loop
                        // for good.
                        particleEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;
                var emitRate = environment.EmissionRate;
                // Rate pass. emitRate is seconds per particle: the accumulator gains t and loses
                // emitRate per spawn. With EmitCount 0.007, t 0.016 and rate 0.01, emitFactor is
                // 0.023, two particles spawn with leftovers 0.013 and 0.003, and 0.003 is stored.
                if(emitRate > 0f)
                for (int i = 0; i < layer.EmittersCount; ++i) {
                    ref var emitterContext = ref contexts[i];

                    // The context's own age; the checks below compare it with the duration and the
                    // emit window.
                    float elapsedTime = emitterContext.ElapsedTime += t;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0)
                        continue;

                    // A Duration of -1 means emission never times out.
                    if (environment.Duration != -1f && elapsedTime > environment.Duration)
                        continue;

                    // Restricts emission to a window of the context's lifetime. For example,
                    // LifeTime 2, start 0.25 and end 0.5 allow emission only between ages 0.5 and
                    // 1.0 seconds.
                    if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f) {
                        float startTimePercent = environment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endTimePercent = environment.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime < startTimePercent || emitterContext.ElapsedTime > endTimePercent)
                            continue;
                    }

                    // Carry-over from earlier frames plus this frame's time.
                    float emitFactor = emitterContext.EmitCount + t;

                    while (emitFactor >= emitRate && layer.ParticlesCount < particlesToEmitLimit) {
                        emitFactor -= emitRate;

                        // After subtracting emitRate, emitFactor is how long ago this particle
                        // should have been born. emitFactor * k turns that into the fraction of
                        // the frame's emitter movement to step back.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitFactor * k);

                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitFactor);
                        // The checks after the first call pass 0 so the leftover age is counted
                        // only once.
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept) {
                            ref var particleEmitterContext = ref birthLayer.AddEmitter();

                            // PrevPosition is taken before stepping, so the child context sees the
                            // particle's motion over its leftover time.
                            particleEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                            // Catches the particle up by its leftover age so particles born
                            // mid-frame start at their proper place.
                            StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitFactor);
                            particleEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                            particleEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                            particleEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                            particleEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                            particleEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                            particleEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                            particleEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            particleEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            // Storing leftover minus t means the accumulator equals the particle's
                            // age once the child layer adds its own frame time. For example,
                            // leftover 0.003 and t 0.016 store -0.013, which becomes 0.003 after
                            // one 0.016 frame.
                            particleEmitterContext.EmitCount = emitFactor - t;
                            particleEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            particleEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            layer.ParticlesCount++;
                        }
                    }

                    // If the cap stopped emission early, whole missed intervals are dropped rather
                    // than saved up. For example, 0.035 with rate 0.01 becomes 0.005.
                    if (emitFactor >= emitRate) {
                        emitFactor %= emitRate;
                    }

                    emitterContext.EmitCount = emitFactor;
                }
            }
        }
        /// <summary>
        /// Ages the particle and reports whether it is still before the start of keyframe
        /// KeyFrameIndex, the keyframe it is moving toward. With LifeTime 2 and StartTimePercent
        /// 0.5, it returns true until age 1.0 seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }
        /// <summary>
        /// Gravity and wind are scaled by the layer scale once per frame and kept in the shared
        /// context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Advances one particle by timeInSeconds. It applies the linear per-second deltas set by
        /// NextKeyFrame, then integrates velocity before position, then derives RenderPosition and
        /// RenderSizeX for drawing.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds) {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential accelerations point along and perpendicular to Position, the
            // offset from EmitPosition. The zero check avoids normalizing a zero vector at the
            // spawn point. (y, -x) is the radial direction turned by a quarter turn.
            if(particle->Position.X != 0 || particle->Position.Y != 0) {
                Vector2D.Normalize(in particle->Position, out var radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticForce;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position, EmitPosition + Position, to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            // Linear drag opposite the current velocity, proportional to AirResistance.
            Vector2D.Multiply(particle->Direction, -physicsEnvironment.AirResistance, out var airResistance);

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // Velocity is updated first and the new velocity then moves the position.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows linearly with the fraction of life used: 0 at birth and
            // BlendAlphaMultiplier at the end of life.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // Turbulence map lookup point: the render position drifted by TurbulenceEvolution
            // times the layer age, so the field scrolls over time.
            int tX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int tY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored so the tiling below works with non-negative
            // integers.
            tX = tX < 0 ? -tX : tX;
            tY = tY < 0 ? -tY : tY;

            // cX and cY count whole tiles, and wX and wY are positions inside a tile.
            int cX = tX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int cY = tY / physicsEnvironment.TurbulenceMapImageSize.Height;

            int wX = tX - cX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int wY = tY - cY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are read flipped so the map tiles as a mirrored pattern without seams. For
            // example, width 100 and tX 130 give tile 1 and inner position 30, which is read as 30
            // + (99 - 60) = 69.
            wX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (wX << 1)) * (cX & 0x1);
            wY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (wY << 1)) * (cY & 0x1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age, then
            // stays at full strength.
            float alphaFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (alphaFactor > 1f)
                alphaFactor = 1f;

            var ptr = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;

            Vector2D midValue;

            // The map holds one byte per pixel in rows of Width bytes. X reads row wY and Y reads
            // the vertically mirrored row, so one map gives both components.
            midValue.X = (ptr + wX)[wY * physicsEnvironment.TurbulenceMapImageSize.Width];
            midValue.Y = (ptr + wX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - wY)
                * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Scaling by 2/255 and subtracting 1 maps bytes 0..255 to -1..+1: 0 gives -1 and 255
            // gives +1.
            Vector2D.Multiply(in midValue, 0.007843138f, out midValue);
            Vector2D.Subtract(in midValue, 1f, out midValue);

            var turbulenceFormula = midValue;

            // Turbulence only offsets RenderPosition, which is rebuilt from EmitPosition +
            // Position every step, so it never builds up in the simulated position.
            Vector2D.Multiply(turbulenceFormula, physicsEnvironment.TurbulenceAffectPosition * alphaFactor, out var turbulence);

            Vector2D.Add(particle->RenderPosition, turbulence, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * alphaFactor;

            // Size turbulence reuses the X component. The result is kept non-negative so a strong
            // negative sample cannot flip the drawn size.
            particle->RenderSizeX += turbulenceFormula.X * turbulenceAffectSize;

            if (particle->RenderSizeX < 0f)
                particle->RenderSizeX = 0f;
        }
        /// <summary>
        /// Moves a particle to its next keyframe and sets linear per-second deltas so each animated
        /// property reaches the target keyframe's randomized value at that keyframe's start time.
        /// It returns false only when a particle at its last keyframe cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle) {
            // At the last key frame a particle dies unless Loopback restarts it from frame 0 with
            // age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                // With fewer than two keyframes there is no other frame to loop toward, so the
                // particle ends.
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 from = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate. Properties
            // whose flag is not set get a zero delta and hold their current value.
            ParticlesFlags fromFlags = from.UpdateFlags;
            ++particle->KeyFrameIndex;

            float startTime, random_factor, if_true, if_false_g, if_false_b, if_false_a;
            ref KeyFrame2 to = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds left until the target keyframe starts. For example,
            // LifeTime 2, StartTimePercent 0.5 and age 0.2 give 1/0.8 = 1.25, so moving a color
            // from 0.2 to 1.0 gives a delta of 1.0 per second.
            startTime = 1f / (to.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((fromFlags & ParticlesFlags.ColorR) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                // Target colors are scaled by the mask saved at spawn, so the mask tint persists
                // across all keyframes.
                if_true = to.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (if_true + to.ColorVariance.R * random_factor - particle->ColorR) * startTime;
            } else {
                particle->DeltaColorR = 0f;
            }
            if ((fromFlags & ParticlesFlags.ColorG) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                if_false_g = to.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (if_false_g + to.ColorVariance.G * random_factor - particle->ColorG) * startTime;
            } else {
                particle->DeltaColorG = 0f;
            }
            if ((fromFlags & ParticlesFlags.ColorB) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                if_false_b = to.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (if_false_b + to.ColorVariance.B * random_factor - particle->ColorB) * startTime;
            } else {
                particle->DeltaColorB = 0f;
            }
            if ((fromFlags & ParticlesFlags.ColorA) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                if_false_a = to.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (if_false_a + to.ColorVariance.A * random_factor - particle->ColorA) * startTime;
            } else {
                particle->DeltaColorA = 0f;
            }
            if ((fromFlags & ParticlesFlags.SizeX) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                // Size targets are not masked; only the keyframe value and its variance count.
                particle->DeltaSizeX = (to.Size.X + to.SizeVariance.X * random_factor - particle->SizeX) * startTime;
            } else {
                particle->DeltaSizeX = 0f;
            }
            if ((fromFlags & ParticlesFlags.Rotate) != 0) {
                random_factor = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (to.Rotate + to.RotateVariance * random_factor - particle->Rotate) * startTime;
            } else {
                particle->DeltaRotate = 0f;
            }
            // This random draw happens whether or not Frame is flagged, and both branches use it.
            random_factor = 1f - random.NextFloat() * 2f;
            if ((fromFlags & ParticlesFlags.Frame) != 0) {
                // With Frame flagged, FrameSpeed becomes the rate that reaches the target frame on
                // time. Otherwise it is re-rolled from the emitter's base speed and variance.
                particle->FrameSpeed = (to.Frame + to.FrameVariance * random_factor - particle->Frame) * startTime;
            } else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_factor;
            }

            return true;
        }
    }
}
