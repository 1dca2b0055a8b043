/*
 * Advances one particle layer by a frame and spawns its new particles, where every particle also
 * drives an emitter on a birth layer and leaves an emitter on a death layer when it ends. Update
 * ages each live particle with ProcessLifeTime, moves it with StepParticle while it stays inside
 * its keyframe, and calls NextKeyFrame when it reaches one. A particle that runs out of keyframes
 * is swapped out and handed to the death layer. New particles then come from per-emitter bursts
 * and from time-based emission; each is built by InitParticle and NextKeyFrame and is given a
 * matching birth-layer emitter. Particles live as raw structs in the layer's byte buffer, and the
 * birth layer's emitter contexts are read by the same index as the particles.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion {
    /// <summary>
    /// Updates layers whose particles are Particle5488712 records, using unsafe pointers into the
    /// layer's byte buffer.
    /// </summary>
    public unsafe class LayerUpdater1045677567 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record, which matches the pointer cast of ParticlesData in
        /// Update.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a freshly emitted particle from the emitter settings, keyframe 0 and the parent
        /// emitter context. Delta chooses where along the context's last move the particle starts:
        /// 0 is the current position and 1 is the previous one. The NextFloat calls run in a fixed
        /// order, so reordering them changes every value drawn after them for a given generator
        /// state.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta) {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // If NextFloat returns values in [0, 1), var lies in (-1, 1], so each variance spreads
            // a value evenly on both sides of its base.
            float var = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D temp = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, delta 0.4
            // places the particle 40% of the way back along the context's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The local offset is the emitter function's sample plus a uniform ±PositionVariance
            // jitter plus the emitter's offset from origin. Only the 2x2 part of transform (A, B,
            // C, D) is then applied, so the transform rotates or scales the offset but adds no
            // translation.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            float var2 = random.NextFloat();
            position.X += (var2 * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            var2 = random.NextFloat();
            position.Y += (var2 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Angle and AngleVariance are in degrees. The unit direction passes through the same
            // 2x2 transform as the position, so any scale in the transform also scales the speed.
            var = 1 - random.NextFloat() * 2;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float oX, out float oY);
            particle->Direction.X = transform.A * oX + transform.B * oY;
            particle->Direction.Y = transform.C * oX + transform.D * oY;

            var = 1 - random.NextFloat() * 2;
            // Speed multiplies the transformed unit direction, so Direction holds a velocity, not
            // a unit vector.
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            var = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            // The inherited parent velocity is added after the transform and is not transformed
            // itself.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            var = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Each channel is a lerp between keyframe 0 and the parent's colour by
            // ColorInheritance, followed by the keyframe's variance. For example, R 1.0, parent R
            // 0.0 and inheritance 0.25 give 0.75 before variance.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;

            var = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;

            var = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;

            var = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            var = 1 - random.NextFloat() * 2;
            // Size follows the same inherit-then-vary rule, but only for X. RenderSizeX starts
            // equal to SizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            particle->RenderSizeX = particle->SizeX;

            var = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;

            var = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// Runs in three phases whose order matters: first aging and stepping live particles, then
        /// burst emission, then rate-based emission. New particles are appended after the live
        /// ones, so they are not aged again by the first phase. frameTime is in milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            float timeInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into a fraction of this frame for InitParticle's
            // delta.
            float frameTimeInv = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // ParticlesData is pinned so the raw particle pointers stay valid for the whole
            // update.
            fixed (byte* particlesData = layer.ParticlesData) {
                Particle5488712* particles = (Particle5488712*)particlesData;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this stack context and shared by
                // every StepParticle call below.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(
                    in layer.PhysicsEnvironment,
                    in scale,
                    environmentContext);

                // ParticlesCount can shrink inside this loop, and the bound is re-read on each
                // pass.
                for (int i = 0; i < layer.ParticlesCount; ++i) {
                    // A particle still inside its current keyframe interval only needs a physics
                    // step.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
                        StepParticle(
                            in layer.PhysicsEnvironment,
                            environmentContext,
                            &particles[i],
                            timeInSeconds);
                    }
                    else {
                        // The keyframe boundary was reached. NextKeyFrame either sets up
                        // interpolation toward the following keyframe or reports that the
                        // particle's life is over.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
                            // The particle is finished. Its birth emitter is dropped and a
                            // death-layer emitter takes over the particle's final render position,
                            // velocity, colour, size and lifetime.
                            birthLayer.RemoveEmitter(i);
                            ref var emitter = ref deathLayer.AddEmitter();
                            emitter.Position = particles[i].RenderPosition;
                            emitter.PrevPosition = emitter.Position;
                            emitter.Direction = particles[i].Direction;
                            emitter.Color.R = particles[i].ColorR;
                            emitter.Color.G = particles[i].ColorG;
                            emitter.Color.B = particles[i].ColorB;
                            emitter.Color.A = particles[i].ColorA;
                            emitter.Size.X = particles[i].RenderSizeX;
                            emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitter.EmitCount = 0;
                            emitter.LifeTime = particles[i].LifeTime;
                            // The probability roll decides whether this emitter will ever emit
                            // over time. float.MinValue keeps its elapsed time negative, and the
                            // rate loop skips it.
                            emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            // Swap-remove: the last particle fills slot i. That particle has not
                            // been processed yet this frame, so nothing is stepped twice.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time is taken back off because the retry below adds it again
                            // through ProcessLifeTime. For example, lifetime 2, next keyframe at
                            // 0.5 and elapsed 0.9 + 0.2 = 1.1 crosses 1.0; it drops to 0.9 and
                            // returns to 1.1 against the new keyframe's threshold. After a
                            // loopback, 0 becomes -dt and then 0 again.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Index i is handled again: either the swapped-in particle or the same
                        // particle against its new keyframe. This repeats until one step fits.
                        i--;
                        continue;
                    }

                    // Birth emitter i follows particle i, and PrevPosition keeps last frame's spot
                    // so emission from it can be interpolated along the move.
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // This limit caps the total live particle count, checked against ParticlesCount.
                // It is clamped to the buffer's capacity so writes through the particle pointer
                // stay in bounds.
                uint particleCountPerBurst = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleCountPerBurst > layer.Capacity) {
                    particleCountPerBurst = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i) {
                    ref var emitterContext = ref emitterContexts[i];
                    // Each context first releases its pending burst. When the cap stops the loop,
                    // the remaining EmitParticleCount carries over to later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleCountPerBurst) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // The result is ignored here, so a burst particle is always added even
                        // when it has no keyframe after keyframe 0.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref var emitterInit = ref birthLayer.AddEmitter();
                        emitterInit.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterInit.PrevPosition = emitterInit.Position;
                        emitterInit.Direction = particles[layer.ParticlesCount].Direction;
                        emitterInit.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterInit.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterInit.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterInit.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterInit.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterInit.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterInit.EmitCount = 0;
                        emitterInit.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterInit.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the time between emissions: accumulated seconds are spent
                // in chunks of it. A rate of zero or less turns time-based emission off.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0) {
                    for (int i = 0; i < layer.EmittersCount; ++i) {
                        ref var emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for its whole life. Otherwise
                        // emission stops once its elapsed time passes Duration.
                        if (environment.Duration == -1 || elapsedTime <= environment.Duration) {
                            // The window check is skipped for the defaults 0 and 1. Otherwise
                            // emission is allowed only between those fractions of the context's
                            // own lifetime.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1) {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime) {
                                    continue;
                                }
                            }

                            // EmitCount holds the leftover time from earlier frames. For example,
                            // leftover 0 plus dt 0.1 at rate 0.03 emits at leftovers 0.07, 0.04
                            // and 0.01 (deltas 0.7, 0.4, 0.1) and carries 0.01.
                            float startEmitCount = emitterContext.EmitCount + timeInSeconds;
                            while (startEmitCount >= emissionRate && layer.ParticlesCount < particleCountPerBurst) {
                                startEmitCount -= emissionRate;
                                // The leftover is how long ago in this frame the particle was
                                // born. Scaled by frameTimeInv, it picks the start point between
                                // the context's previous and current positions.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], startEmitCount * frameTimeInv);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, startEmitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept) {
                                    ref var emitterInit = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the particle is stepped by its
                                    // leftover time, and Position after, so the new birth emitter
                                    // starts out already moving.
                                    emitterInit.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    StepParticle(
                                        in layer.PhysicsEnvironment,
                                        environmentContext,
                                        &particles[layer.ParticlesCount],
                                        startEmitCount);

                                    emitterInit.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterInit.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterInit.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterInit.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterInit.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterInit.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterInit.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterInit.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Once this frame's time is added to it, the accumulator gives
                                    // back the leftover, which keeps the child's emission phase in
                                    // line with the particle's birth time.
                                    emitterInit.EmitCount = startEmitCount - timeInSeconds;
                                    emitterInit.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterInit.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                                
                            }

                            // This is reached only when the cap stopped the loop. The backlog is
                            // cut to less than one interval instead of being kept, for example 0.1
                            // % 0.03 = 0.01.
                            if (startEmitCount >= emissionRate) {
                                startEmitCount %= emissionRate;
                            }
                            emitterContext.EmitCount = startEmitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start of the
        /// keyframe it is heading to. That start is StartTimePercent of the particle's lifetime,
        /// and NextKeyFrame advances KeyFrameIndex to point at it.
        /// </summary>
        protected bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Writes the layer's gravity and wind, multiplied by scale, into the shared per-frame
        /// context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Colour, size and frame change linearly by
        /// the rates NextKeyFrame set. Velocity is updated from the summed accelerations before
        /// position, so position moves with the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D direction = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point. A particle
            // sitting exactly on it gets neither, which avoids normalizing a zero vector.
            if (particle->Position.X != 0 || particle->Position.Y != 0) {
                Vector2D normalizedPosition = new Vector2D();
                Vector2D.Normalize(in particle->Position, out normalizedPosition);

                // (y, -x) is the normalized offset turned by a right angle, so tangential
                // acceleration swirls the particle around its emit point.
                Vector2D tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);

                normalizedPosition.X *= particle->RadialAccel;
                normalizedPosition.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                direction.X = normalizedPosition.X + tangential.X;
                direction.Y = normalizedPosition.Y + tangential.Y;
            }

            direction.X += context->Gravity.X;
            direction.Y += context->Gravity.Y;

            Vector2D magneticForce, airResistance;
            // The magnetic pull grows with the distance from the particle's absolute position to
            // MagneticPoint, much like a spring.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in direction, in magneticForce, out direction);

            // Air resistance opposes the current velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in direction, in airResistance, out direction);

            particle->Direction.X += direction.X * timeInSeconds;
            particle->Direction.Y += direction.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly and is not added to velocity, so it drifts particles at
            // a steady rate with no build-up.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // RenderPosition is blended toward BlendPosition in proportion to the fraction of life
            // used, times BlendAlphaMultiplier. Position itself is left alone, so the physics keep
            // running from the unblended state.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each flagged
        /// channel reaches the target keyframe's value, plus variance, by that keyframe's start
        /// time. It returns false when the particle is on its last keyframe and cannot loop; a
        /// single keyframe always ends here.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle) {
            // On the last key frame, looping restarts from key frame 0 with elapsed time reset, so
            // the lifetime repeats. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The UpdateFlags of the keyframe being left choose which channels change during the
            // coming interval. Unflagged channels keep their current values.
            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var keyframe2 = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time left until the target keyframe starts. For
            // example, ColorR 0.2 heading to 1.0 with lifetime 2, start percent 0.5 and elapsed 0
            // gives a rate of 0.8 per second.
            float invStartTime = 1.0f / (keyframe2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float var;
            if ((updateFlags & ParticlesFlags.ColorR) != 0) {
                var = 1 - random.NextFloat() * 2;
                float valueR = keyframe2.Color.R;
                particle->DeltaColorR = (valueR + keyframe2.ColorVariance.R * var - particle->ColorR) * invStartTime;
            }
            else {
                particle->DeltaColorR = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorG) != 0) {
                var = 1 - random.NextFloat() * 2;
                float valueG = keyframe2.Color.G;
                particle->DeltaColorG = (valueG + keyframe2.ColorVariance.G * var - particle->ColorG) * invStartTime;
            }
            else {
                particle->DeltaColorG = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorB) != 0) {
                var = 1 - random.NextFloat() * 2;
                float valueB = keyframe2.Color.B;
                particle->DeltaColorB = (valueB + keyframe2.ColorVariance.B * var - particle->ColorB) * invStartTime;
            }
            else {
                particle->DeltaColorB = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorA) != 0) {
                var = 1 - random.NextFloat() * 2;
                float valueA = keyframe2.Color.A;
                particle->DeltaColorA = (valueA + keyframe2.ColorVariance.A * var - particle->ColorA) * invStartTime;
            }
            else {
                particle->DeltaColorA = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.SizeX) != 0) {
                var = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframe2.Size.X + keyframe2.SizeVariance.X * var - particle->SizeX) * invStartTime;
            }
            else {
                particle->DeltaSizeX = 0.0f;
            }

            // The random value is drawn whether or not the Frame flag is set, so the number of
            // draws per call stays the same. Without the flag, FrameSpeed is drawn again from the
            // emitter's base and variance.
            var = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (keyframe2.Frame + keyframe2.FrameVariance * var - particle->Frame) * invStartTime;
            }
            else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            }
            return true;
        }
    }
}
