/*
 * Advances one particle layer by one frame: it ages and moves the live particles, creates new ones
 * from the layer's emitter contexts, and keeps a second layer's emitter contexts in step so that
 * each particle acts as an emitter for that layer. Update drives the work. ProcessLifeTime tells
 * whether a particle is still inside its current keyframe segment, NextKeyFrame sets the
 * per-second rates that carry it to the next keyframe, StepParticle integrates color, size, frame
 * and motion, and InitParticle seeds a new record. Particles are packed in layer.ParticlesData,
 * and birthLayer.EmitterContexts[i] is written from particles[i], so every AddEmitter call is
 * paired with one ParticlesCount increment.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047774717 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);
        /// <summary>
        /// Fills one new particle from the emitter settings and the emitting context. delta picks
        /// the spawn point on the context's path this frame: 0 gives its current position, 1 its
        /// previous one and 0.5 the midpoint. Each varied value is base + variance * k, where k = 1
        /// - 2 * draw turns a draw of 0 into +1 and a draw of 1 into -1. The draws come in a fixed
        /// order, so the same random state gives the same particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D randomVector;
            Vector2D emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            float k = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * k;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta, which places the
            // particle back along the context's path by the share of the frame it has already
            // lived.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitPosition);
            Vector2D.Multiply(emitPosition, delta, out emitPosition);
            Vector2D.Add(emitterContext.Position, emitPosition, out particle->EmitPosition);

            // The emitter function gives a shape offset. It is then jittered, shifted by the
            // emitter position relative to origin, and mapped by the 2x2 part of transform, which
            // has no translation term.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            randomVector.X = random.NextFloat();
            emitPosition.X += (randomVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            randomVector.Y = random.NextFloat();
            emitPosition.Y += (randomVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is kept as an offset from EmitPosition. StepParticle later uses it as the
            // radial direction for radial and tangential acceleration.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            k = 1.0f - random.NextFloat() * 2.0f;
            //Convert to radians
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * k), out float c, out float s);
            // The unit heading is mapped by the same matrix as the position. The inherited context
            // direction added below is not mapped.
            particle->Direction.X = transform.A * c + transform.B * s;
            particle->Direction.Y = transform.C * c + transform.D * s;

            k = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * k;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * k;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * k;

            // SpeedInheritance scales the emitting context's velocity into the particle's
            // velocity; with 0 the particle ignores the context's motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            k = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is a blend of keyframe 0 and the context color, plus variance. For
            // example, with ColorInheritance 0.25, key R 1.0 and context R 0.2, the blend is 0.75
            // + 0.05 = 0.8 before the variance term is added.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * k;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * k;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * k;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * k;

            k = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same blend with SizeInheritance, and RenderSize starts equal to Size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * k;
            particle->RenderSizeX = particle->SizeX;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * k;
            particle->RenderSizeY = particle->SizeY;

            k = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * k;
            k = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * k;
        }
        /// <summary>
        /// frameTime is in milliseconds; multiplying by 0.001 gives seconds. The phases run in
        /// order: age and step the existing particles while syncing the birth-layer contexts, emit
        /// each context's pending burst, then emit at the timed rate. invDelta turns leftover time
        /// into the fraction of the frame that is passed to InitParticle.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaTime = frameTime * 0.001f;
            float invDelta = 1.0f / deltaTime;
            layer.ElapsedTime += deltaTime;
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesPtr;

                Layer birthLayer = layer.BirthLayer;
                // The scaled gravity and wind are computed once per call into this stack context,
                // and every StepParticle call in this update shares it.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
                // An index can be visited more than once: the dead-particle branch steps i back so
                // that the same slot is checked again.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    bool isAlive = ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime);
                    if (isAlive)
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], deltaTime);
                    }
                    else
                    {
                        // When NextKeyFrame reports the end, the last record is copied into slot
                        // i. That record has not been processed this frame, and the i-- below lets
                        // the loop handle it.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            //step back to fix last element swap
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking deltaTime off cancels the re-add when the same particle is
                            // checked again. Its age stays the same, but it is compared with the
                            // new keyframe's end, so several keyframes can be crossed in one
                            // frame.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        i--;
                        continue;
                    }

                    // The birth layer's context i mirrors particle i. PrevPosition keeps last
                    // frame's position so that emissions from the birth layer can be placed along
                    // the path.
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

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterElements = layer.EmitterContexts;
                // The effective limit is the smaller of the configured limit and the buffer
                // capacity, so writes to particles[ParticlesCount] stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterElements[j];
                    // Burst phase: each context spends its pending EmitParticleCount at once with
                    // delta 0, so every particle spawns at the context's current position. The
                    // NextKeyFrame result is not checked here.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Adding the birth context before ParticlesCount++ gives it the same index
                        // as the new particle.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the child context's first emissions are
                        // not spread along a path.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // This roll decides whether the child context may emit over time.
                        // float.MinValue stays below zero because adding a frame time to it is
                        // lost to rounding.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // update emitter particle emission
                float emitRate = emitterEnvironment.EmissionRate;

                // emitRate is the time in seconds between particles: the accumulator gains
                // deltaTime and loses emitRate for each particle. With deltaTime 0.016, emitRate
                // 0.005 and EmitCount 0, three particles are made with leftovers 0.011, 0.006 and
                // 0.001, and 0.001 is carried over.
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterElements[i];

                        float elapsedTime = emitterContext.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits with no time limit. Otherwise
                        // its own ElapsedTime must not exceed Duration.
                        if ((emitterEnvironment.Duration == -1) || (elapsedTime <= emitterEnvironment.Duration))
                        {
                            // The window is a share of the context's LifeTime. For example, start
                            // 0.2, end 0.8 and LifeTime 5 allow emission between 1 s and 4 s. A
                            // skipped context keeps its old EmitCount, so no time piles up while
                            // it is outside the window.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTimePercent ||
                                    emitterContext.ElapsedTime > endTimePercent)
                                {
                                    continue;
                                }
                            }
                            float emitCount = emitterContext.EmitCount + deltaTime;
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;

                                // The leftover becomes the frame fraction. With leftover 0.011 and
                                // deltaTime 0.016, delta is 0.6875, so the particle spawns about
                                // two thirds of the way back toward PrevPosition.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * invDelta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the particle is stepped by its
                                    // leftover time, so the child context starts with a short path
                                    // from spawn point to current point.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offset by one frame: once the next deltaTime is added, the
                                    // child's accumulator equals this particle's leftover age.
                                    birthEmitterContext.EmitCount = emitCount - deltaTime;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop only leaves emitCount at emitRate or above when the
                            // particle limit stopped it. The backlog is then cut to under one
                            // interval, for example 0.012 with rate 0.005 becomes 0.002.
                            if (emitCount >= emitRate)
                            {
                                emitCount %= emitRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of the keyframe
        /// it is heading to. For example, LifeTime 2 and a target StartTimePercent of 0.5 make the
        /// segment end at 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are multiplied by the layer scale, so those forces follow the scale of
        /// the layer.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// One explicit integration step: linear rates for color, size and frame, then the
        /// acceleration changes the velocity before the new velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;
            // A zero offset has no direction to normalize, so radial and tangential acceleration
            // are skipped at the spawn point.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(particle->Position, out Vector2D radial);
                // (radial.Y, -radial.X) is perpendicular to the radial direction, so
                // TangentialAccel pushes sideways around the emit point.
                Vector2D uTangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                uTangential.X *= particle->TangentialAccel;
                uTangential.Y *= particle->TangentialAccel;

                accel.X = radial.X + uTangential.X;
                accel.Y = radial.Y + uTangential.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The magnetic pull grows with the distance from the particle's unblended position to
            // MagneticPoint.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(accel, magnetic, out accel);

            Vector2D airResistance;
            // Drag is opposite to and proportional to the current velocity.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(accel, airResistance, out accel);

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not change the stored velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age: age 1 s of a 2 s lifetime with multiplier 0.5 gives
            // 0.25. It changes only RenderPosition; Position keeps the physical path.
            float blendFactor = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
        }
        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so that each flagged
        /// value reaches that keyframe's varied value at the keyframe's start time. Returns false
        /// only on the last keyframe when the particle cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // On the last keyframe, a particle without loopback, or with no lifetime, is finished.
            // With loopback it restarts at keyframe 0 with its age reset, keeping its current
            // values as the starting point.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The Length < 2 check makes sure that keyframe 1 exists after the reset to 0.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which values animate during the coming
            // segment.
            ParticlesFlags flags = lastKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float deltaRateTimeInvers;
            float k;
            float value;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the time left until the next keyframe starts. For example,
            // LifeTime 2, StartTimePercent 0.5 and elapsed 0.2 leave 0.8 s, so going from ColorR
            // 0.2 to 1.0 gives a rate of 1.0 per second.
            deltaRateTimeInvers = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.R;
                particle->DeltaColorR = (value + keyFrame.ColorVariance.R * k - particle->ColorR) * deltaRateTimeInvers;
            }
            else
            {
                // A zero rate holds the channel at its current value for the whole segment.
                particle->DeltaColorR = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.G;
                particle->DeltaColorG = (value + keyFrame.ColorVariance.G * k - particle->ColorG) * deltaRateTimeInvers;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.B;
                particle->DeltaColorB = (value + keyFrame.ColorVariance.B * k - particle->ColorB) * deltaRateTimeInvers;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.A;
                particle->DeltaColorA = (value + keyFrame.ColorVariance.A * k - particle->ColorA) * deltaRateTimeInvers;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * k - particle->SizeX) * deltaRateTimeInvers;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                k = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * k - particle->SizeY) * deltaRateTimeInvers;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }
            // k is drawn before the flag test, so both branches use one draw.
            k = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * k - particle->Frame) * deltaRateTimeInvers;
            }
            else
            {
                // Without the Frame flag, the frame speed is drawn again from the emitter
                // settings.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * k;
            }
            return true;
        }
    }
}
