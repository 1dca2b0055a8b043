/*
 * Simulates one layer of 2D particles that are stored as raw structs in the layer's byte buffer,
 * where each live particle also acts as a moving emitter for the birth layer. Update runs the
 * frame. It ages and steps every particle, moves particles on to later keyframes or swap-removes
 * dead ones, and copies each survivor's state into the birth layer's emitter context at the same
 * index. It then spawns new particles from this layer's own emitter contexts, first the pending
 * burst count and then time-based emission. Every spawn calls InitParticle and then NextKeyFrame
 * before the particle is counted. TransformPhysicsParameters fills a stack context that
 * StepParticle reads for gravity and wind.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particles are kept in order in layer.ParticlesData from index 0 to ParticlesCount - 1, and
    /// the birth layer's emitter contexts are read with the same index as the particle they follow.
    /// </summary>
    public class LayerUpdater1045939693 : LayerUpdater
    {
        /// <summary>
        /// Reports the struct size so the layer can size its byte buffer. Update reinterprets that
        /// buffer as an array of Particle5750856.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a fresh particle from keyframe 0 and the emitter settings. Each varied value is
        /// base + variance × (1 − 2r) for a new random r, so r = 0.25 gives base + 0.5 × variance.
        /// The delta argument is a 0..1 fraction of the frame, used to place the particle between
        /// this frame's and the previous frame's emitter positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D direction;
            ref Emitter emitter = ref layer.Emitter;
            float value = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D deltaPosition = new Vector2D();
            // EmitPosition = Position + (PrevPosition − Position) × delta. With delta 0.5 the
            // particle starts halfway back along the emitter's last move, so particles emitted
            // earlier in the frame sit nearer where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
            // The emitter function gives an offset, which is then jittered by PositionVariance and
            // shifted by the emitter position relative to origin. The same vector also serves as
            // the base for the launch direction below.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out direction);
            float x = random.NextFloat();
            direction.X += (x * 2f - 1f) * emitter.PositionVariance.X;
            direction.X += emitter.EmitterPosition.X - origin.X;
            float y = random.NextFloat();
            direction.Y += (y * 2f - 1f) * emitter.PositionVariance.Y;
            direction.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2×2 part (A, B, C, D) of the transform is applied. The offset is rotated or
            // scaled but not translated, because translation comes from EmitPosition.
            particle->Position.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Position.Y = transform.C * direction.X + transform.D * direction.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Adding DirectionOrigin moves the point the direction radiates from. A zero vector is
            // not normalized, so the particle then gets no launch velocity from Speed and moves
            // only by speed inheritance and forces.
            direction.X += emitter.DirectionOrigin.X;
            direction.Y += emitter.DirectionOrigin.Y;
            if (direction.X != 0f || direction.Y != 0f)
            {
                Vector2D.Normalize(in direction, out direction);
            }
            particle->Direction.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Direction.Y = transform.C * direction.X + transform.D * direction.Y;
            value = 1f - random.NextFloat() * 2f;
            // Direction holds a velocity rather than a unit vector. The normalized direction is
            // multiplied by the varied speed, so Speed 100 with SpeedVariance 20 gives a magnitude
            // between 80 and 120 for r in 0..1.
            float scale = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= scale;
            particle->Direction.Y *= scale;
            value = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;
            value = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;
            // SpeedInheritance adds a share of the emitting context's velocity. With 0.5 a parent
            // moving at (10, 0) adds (5, 0) to the launch velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Each color channel is a lerp between keyframe 0 and the emitting context's color by
            // ColorInheritance, plus variance. With inheritance 0.25, keyframe R 1 and parent R 0,
            // R becomes 0.75 before variance.
            value = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;
            value = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;
            value = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;
            value = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;
            value = 1f - random.NextFloat() * 2f;
            // Only the X size is tracked. RenderSizeX mirrors SizeX because nothing else changes
            // the rendered size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
            particle->RenderSizeX = particle->SizeX;
            value = 1f - random.NextFloat() * 2f;
            // Rotate and Frame are taken from keyframe 0 with variance. FrameSpeed comes from the
            // emitter and may be replaced by NextKeyFrame when the Frame flag is set.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
            value = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;
            value = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// Runs one frame for the layer. First it updates existing particles, then it runs burst
        /// emission, then rate emission, all within one pinned view of the particle buffer.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, and all simulation uses seconds, so 16 ms becomes
            // 0.016 s.
            float delta = frameTime * 0.001f;
            // The reciprocal of the frame length turns leftover emission time in seconds into a
            // fraction of the frame for InitParticle. For example, 0.011 s × (1 / 0.016) = 0.6875.
            float deltaMs = 1f / delta;
            layer.ElapsedTime += delta;
            fixed (byte* particlesRaw = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesRaw;
                Layer birthLayer = layer.BirthLayer;
                // A one-element stack context holds the scaled gravity and wind plus the layer
                // time. It is shared by every StepParticle call in this frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // its target keyframe. Only then is it integrated for the whole frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, particles + i, delta);
                    }
                    else
                    {
                        // A false result means the particle ended its keyframes. Its birth-layer
                        // context at index i is removed, and the last particle is copied into slot
                        // i to keep the array dense.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // After moving to a new keyframe, the age added this frame is taken
                            // back, because the i-- retry calls ProcessLifeTime again and adds
                            // delta once more. The net age change stays one delta, and a particle
                            // can pass several keyframes in one frame.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Retrying index i processes either the same particle against its new
                        // keyframe or the particle just moved in from the end. That moved particle
                        // has not been aged this frame yet.
                        i--;
                        continue;
                    }
                    // The survivor's state is published so that the birth layer emits from its
                    // path. PrevPosition keeps last frame's position for the interpolation in
                    // InitParticle.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                }
                // Prepare runs once before any emission this frame, so every InitParticle call
                // below uses the same prepared parameters.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to the buffer capacity. A negative ParticleLimit wraps to a
                // large uint in the cast and so ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission spends each context's pending EmitParticleCount. If the limit
                    // stops it, the remaining count stays on the context and is spent on a later
                    // frame. This loop does not look at the context's ElapsedTime, so a failed
                    // probability roll does not block the burst.
                    for (; emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit; emitterContext.EmitParticleCount--)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        // Sets the per-second deltas toward keyframe 1 before the particle is
                        // counted. Burst particles are neither aged nor stepped this frame.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref EmitterContext newContext = ref birthLayer.AddEmitter();
                        newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the birth layer's first interpolation
                        // from this context has no motion to spread particles along.
                        newContext.PrevPosition = newContext.Position;
                        newContext.Direction = particles[layer.ParticlesCount].Direction;
                        newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // Each new particle becomes an emitter in the birth layer with that
                        // layer's own burst count, and its lifetime is copied so the start and end
                        // emit percentages can be measured against it.
                        newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newContext.EmitCount = 0f;
                        newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // float.MinValue keeps ElapsedTime negative after any realistic number of
                        // delta additions. That marks the context as never emitting at a rate.
                        newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle, because emitCount builds up seconds and is
                // spent in steps of rate. Rate 0 or below turns off timed emission.
                float rate = environment.EmissionRate;
                if (rate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float totalTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (totalTime < 0) continue;
                        // A Duration of -1 means emit for as long as the context lives. Otherwise
                        // emission stops once the context's age passes Duration.
                        if (environment.Duration == -1f || totalTime <= environment.Duration)
                        {
                            // The window check is skipped for the default 0..1 range. With
                            // LifeTime 2 and percents 0.25..0.5, emission happens only between
                            // ages 0.5 and 1.0. Frames skipped here do not build up EmitCount.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            // Example: rate 0.005, delta 0.016 and carried EmitCount 0 give
                            // emitCount 0.016. The loop emits at leftovers 0.011, 0.006 and 0.001,
                            // so three particles are emitted and 0.001 carries over.
                            float emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= rate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= rate;
                                // The leftover emitCount is how long ago in this frame the
                                // particle was emitted. It sets both the placement fraction and
                                // the age applied below.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * deltaMs);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time so that it starts
                                // partly advanced. If that time passes a keyframe, the particle
                                // moves on to its next keyframe as a live particle does, and it is
                                // not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // PrevPosition is taken before the partial step and Position
                                    // after it, so the child emitter's first interpolation covers
                                    // only the time this particle has existed.
                                    ref EmitterContext newContext = ref birthLayer.AddEmitter();
                                    newContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, emitCount);
                                    newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offsetting by −delta means one more delta gives back
                                    // emitCount, the time this particle has already lived.
                                    newContext.EmitCount = emitCount - delta;
                                    newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // The loop ends with emitCount >= rate only when the particle limit
                            // stopped it. The backlog is then cut to under one interval, so
                            // particles blocked by the limit are dropped, not deferred. For
                            // example, 0.023 % 0.005 leaves 0.003.
                            if (emitCount >= rate)
                            {
                                emitCount %= rate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and compares it with the start time of the keyframe it is moving
        /// toward. With LifeTime 2 and StartTimePercent 0.5, it returns true while ElapsedTime &lt;
        /// 1. Passing 0 only re-checks the boundary.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by the layer scale once per frame. MagneticPoint,
        /// MagneticForce, AirResistance and BlendPosition are used unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Keyframe-driven values move linearly by their
        /// deltas, and the motion uses semi-implicit Euler: velocity is updated first and position
        /// then uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // The deltas were set by NextKeyFrame so that these linear steps reach the target
            // keyframe values exactly at its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            // Radial acceleration points along the offset from EmitPosition, outward when
            // positive. Tangential acceleration uses the perpendicular (y, −x). At a zero offset
            // both are skipped to avoid normalizing a zero vector.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalized = new Vector2D();
                Vector2D.Normalize(in particle->Position, out normalized);
                Vector2D cross = new Vector2D(normalized.Y, -normalized.X);
                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                cross.X *= particle->TangentialAccel;
                cross.Y *= particle->TangentialAccel;
                acceleration.X = normalized.X + cross.X;
                acceleration.Y = normalized.Y + cross.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The magnet pull points from the particle's absolute position to MagneticPoint and
            // grows with distance. A particle 10 units away with force 2 gets 20 units/s² toward
            // the point.
            Vector2D vectorToMagnetPoint = new Vector2D
            {
                X = physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X,
                Y = physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y
            };
            vectorToMagnetPoint.X *= physicsEnvironment.MagneticForce;
            vectorToMagnetPoint.Y *= physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in vectorToMagnetPoint, out acceleration);
            Vector2D vectorToAirResistance;
            // Air resistance is a drag proportional to the current velocity. With AirResistance
            // 0.5, a velocity of (4, 0) gets (−2, 0) of acceleration.
            vectorToAirResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            vectorToAirResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in vectorToAirResistance, out acceleration);
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly rather than velocity, so it gives a steady drift that
            // does not build up over time.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The blend weight grows with age. ElapsedTime 1, LifeTime 2 and multiplier 0.5 give
            // 0.25. Only RenderPosition is mixed toward BlendPosition, while Position stays
            // unblended, so the pull does not compound from frame to frame.
            float magnetDistance = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, magnetDistance, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and computes per-second deltas that carry each
        /// flagged property from its current value to the randomized target by that keyframe's
        /// start time. It returns false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // On the last keyframe the particle dies, unless Loopback restarts it at keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate toward the next
            // one. An unflagged property gets delta 0 and holds its value.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // updateTime is the reciprocal of the time left until the next keyframe. With LifeTime
            // 2, StartTimePercent 0.75 and ElapsedTime 1.0, it is 1 / 0.5 = 2, so ColorR going
            // from 0.2 to 0.8 gets a delta of 1.2 per second.
            float updateTime = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // A random value is drawn only when a flag is set, so the keyframe flags change how
            // much of the random sequence each call uses.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                float color = nextKeyFrame.Color.R;
                particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * random2 - particle->ColorR) * updateTime;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                float color = nextKeyFrame.Color.G;
                particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * random2 - particle->ColorG) * updateTime;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                float color = nextKeyFrame.Color.B;
                particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * random2 - particle->ColorB) * updateTime;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                float color = nextKeyFrame.Color.A;
                particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * random2 - particle->ColorA) * updateTime;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random2 - particle->SizeX) * updateTime;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float random2 = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * random2 - particle->Rotate) * updateTime;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            // This draw happens whether or not the Frame flag is set. With the flag, FrameSpeed is
            // set so Frame reaches the target. Without it, FrameSpeed is re-rolled from the
            // emitter's speed and variance.
            float random3 = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random3 - particle->Frame) * updateTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random3;
            }
            return true;
        }
    }
}
