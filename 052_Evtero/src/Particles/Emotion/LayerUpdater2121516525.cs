/*
 * Simulates one particle layer per frame. It ages and advances existing particles through their
 * keyframes and removes dead ones, then spawns new particles from the layer's emitter contexts:
 * first as a per-context initial burst, then at a fixed time interval. Particles are raw
 * Particle7585864 structs packed in layer.ParticlesData and reached by pointer. Each live particle
 * is mirrored by an emitter context in layer.BirthLayer at the same index, refreshed every frame
 * with its render position, velocity, color and size, so a child layer can emit from moving
 * particles. InitParticle sets a particle up, NextKeyFrame computes per-second rates toward the
 * next keyframe, ProcessLifeTime tests whether the current keyframe span is still running, and
 * StepParticle integrates rates and forces.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Every helper takes a raw pointer into ParticlesData, and in this class they are only called
    /// inside the fixed block of Update, where that pointer is valid.
    /// </summary>
    public class LayerUpdater2121516525 : LayerUpdater
    {
        /// <summary>
        /// Gets the size of one <see cref="Particle7585864"/> structure.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Sets position, velocity, accelerations, color, size and frame from the emitter and
        /// keyframe 0. The Delta rates are left for NextKeyFrame, which Update calls right after. A
        /// delta of 0 places the emit point at the context's current position and 1 at its previous
        /// position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
                                   Layer layer, ref EmitterContext emitterContext,
                                   in Vector2D origin, in Matrix2D transform,
                                   Particle7585864* particle, float delta)
        {
            Vector2D position, direction;
            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat to a signed factor: 0 gives 1, 0.5 gives 0 and 1 gives -1, so each
            // variance spreads its base value both ways. It is redrawn before every randomized
            // field.
            float random13 = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random13;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D prevPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: Position
            // (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0). Particles spawned partway
            // through a frame therefore spread along last frame's path instead of stacking.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out prevPosition);
            Vector2D.Multiply(prevPosition, delta, out prevPosition);
            Vector2D.Add(emitterContext.Position, prevPosition, out particle->EmitPosition);

            // Builds the local offset: an emitter-function sample, plus uniform jitter of up to
            // ±PositionVariance per axis, shifted by EmitterPosition minus origin. It stays
            // untransformed here because the direction below reuses it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            float randomX = random.NextFloat();
            position.X += ((randomX * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            float randomY = random.NextFloat();
            position.Y += ((randomY * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part A, B, C, D of transform is applied. The translation comes from
            // EmitPosition, and Position stays relative to it for the particle's whole life.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction points from -DirectionOrigin through the local spawn point. Example:
            // DirectionOrigin (0,0) and position (3,4) give (0.6,0.8) after normalizing. The zero
            // check skips normalizing a zero vector, which then stays zero, so the particle gets
            // no initial speed apart from inheritance.
            direction.X = position.X + emitter.DirectionOrigin.X;
            direction.Y = position.Y + emitter.DirectionOrigin.Y;
            if (direction.X != 0.0f || direction.Y != 0.0f)
                Vector2D.Normalize(direction, out direction);

            // Direction is normalized before the transform, so a scaling transform also scales the
            // initial speed.
            particle->Direction.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Direction.Y = transform.C * direction.X + transform.D * direction.Y;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            // Direction becomes a velocity: the unit direction times Speed ± SpeedVariance.
            float random2 = emitter.Speed + emitter.SpeedVariance * random13;

            particle->Direction.X *= random2;
            particle->Direction.Y *= random2;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random13;
            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random13;

            // Adds the emitting context's velocity weighted by SpeedInheritance. For a child
            // layer, Update fills that context with its parent particle's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            // Each color channel blends keyframe 0's color with the context color by
            // ColorInheritance, then adds its own random variance. Example: Color.R 1, context R 0
            // and inheritance 0.25 give 0.75, then ±ColorVariance.R.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random13;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random13;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random13;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random13;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same blend as color, with SizeInheritance. RenderSize starts equal to
            // Size, and StepParticle keeps the two in step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random13;
            particle->RenderSizeX = particle->SizeX;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random13;
            particle->RenderSizeY = particle->SizeY;

            random13 = 1.0f - random.NextFloat() * 2.0f;
            // Starting frame and frame speed are randomized here. NextKeyFrame may replace
            // FrameSpeed when it advances keyframes.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random13;
            random13 = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random13;
        }

        /// <summary>
        /// Update <paramref name="layer"/> particles.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s. oneOverDelta turns leftover
            // emission time into the fraction InitParticle uses to place a spawn between this
            // frame's and last frame's position.
            float deltaInSeconds = frameTime * 0.001f;
            float oneOverDelta = 1.0f / deltaInSeconds;

            // The layer's clock is advanced before the physics context copies it, so every
            // particle this frame sees the same updated time.
            layer.ElapsedTime += deltaInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesData;
                Layer birthLayer = layer.BirthLayer;

                // A single context per call holds gravity and wind scaled by scale, so
                // StepParticle need not rescale them for each particle.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Step particles (& removal emitter)
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still inside its current keyframe span is integrated with this
                    // frame's time. Otherwise it is advanced to the next keyframe or removed, and
                    // the same index is processed again.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSeconds))
                    {
                        // Step which is applying acceleration to particle
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, deltaInSeconds);
                    }
                    else
                    {
                        // Try to process next keyframe
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Remove particle & emitter
                            birthLayer.RemoveEmitter(i);
                            // Swap-remove: the last particle moves into slot i and the count
                            // drops, so particle order is not kept. This loop reads
                            // birthLayer.EmitterContexts[i] for particle i, so it relies on
                            // RemoveEmitter keeping the contexts aligned with the particles in the
                            // same way.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time. Undoing it lets the
                            // retry add it again without counting it twice.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }

                        // Revisits index i. After a keyframe change, the same particle is tested
                        // against its new span, so one frame may cross several keyframes. After a
                        // removal, the particle swapped into slot i is processed. If the removed
                        // particle was the last, i equals the new count and the loop ends.
                        i--;
                        continue;
                    }

                    // Surviving particles publish their state to the matching child context.
                    // PrevPosition keeps last frame's position so the child layer's InitParticle
                    // can interpolate spawn points between the two.
                    ref EmitterContext ctx = ref birthLayer.EmitterContexts[i];
                    ctx.PrevPosition = ctx.Position;
                    ctx.Position = particles[i].RenderPosition;
                    ctx.Direction = particles[i].Direction;
                    ctx.Color.R = particles[i].ColorR;
                    ctx.Color.G = particles[i].ColorG;
                    ctx.Color.B = particles[i].ColorB;
                    ctx.Color.A = particles[i].ColorA;
                    ctx.Size.X = particles[i].RenderSizeX;
                    ctx.Size.Y = particles[i].RenderSizeY;
                }

                // Step emitters
                {
                    // Prepare runs once per frame, before any Emit call on this layer's emitter
                    // function.
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                    EmitterContext[] emitterContexts = layer.EmitterContexts;

                    // A negative ParticleLimit wraps to a huge uint and is then clamped to
                    // Capacity. The clamp keeps every write at particles + ParticlesCount below
                    // Capacity.
                    uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    if (particleLimit > layer.Capacity)
                        particleLimit = (uint)layer.Capacity;

                    // Emit particles by `initial particle count`.
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext context = ref emitterContexts[i];
                        // Initial burst: each context spends its EmitParticleCount one particle
                        // per pass until it reaches zero or the layer is full. What is left stays
                        // in the context and is spent on a later frame once room frees up.
                        while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                        {
                            // A delta of 0 spawns at the context's current position. NextKeyFrame
                            // then sets the rates toward keyframe 1 and moves KeyFrameIndex to 1.
                            InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, 0.0f);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The child context is appended at the moment the particle takes slot
                            // ParticlesCount, which keeps contexts and particles index-aligned.
                            // PrevPosition equals Position, so the child's first interpolation has
                            // no movement to spread over.
                            ref EmitterContext newContext = ref birthLayer.AddEmitter();
                            newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                            newContext.PrevPosition = newContext.Position;
                            newContext.Direction = particles[layer.ParticlesCount].Direction;
                            newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                            newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                            newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                            newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                            newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            newContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                            // The child starts with its own layer's InitialParticleCount as its
                            // burst and no accumulated emission time.
                            newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            newContext.EmitCount = 0;
                            newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            // float.MinValue keeps the child emitter's time below zero, so the
                            // rate loop skips it. Failing the probability roll therefore silences
                            // its rate emission; its initial burst still fires.
                            newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            layer.ParticlesCount++;
                            context.EmitParticleCount--;
                        }
                    }

                    // Emit particles by `emission rate`.
                    ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                    // emissionRate is the interval in seconds between spawns per context, not a
                    // count per second: with 0.1, a context emits once every 0.1 s. A value of
                    // zero or less disables this pass.
                    float emissionRate = environment.EmissionRate;
                    if (emissionRate > 0.0f)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext context = ref emitterContexts[i];
                            // Adds this frame's time to the context's own clock, which the
                            // duration and window checks use. Contexts skipped by those checks add
                            // nothing to EmitCount, so time outside the emission window builds no
                            // backlog.
                            float elapsedTime = context.ElapsedTime += deltaInSeconds;
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0)
                                continue;

                            // Detect duration is end
                            if (environment.Duration != -1.0f && elapsedTime > environment.Duration)
                                continue;

                            // Start-End time filtering
                            if (environment.StartEmitTimePercent != 0.0f ||
                                environment.EndEmitTimePercent != 1.0f)
                            {
                                // Detect out of emit time range 
                                float startTime = environment.StartEmitTimePercent * context.LifeTime;
                                // The window is a fraction of the context's LifeTime. Example:
                                // LifeTime 2 s with StartEmitTimePercent 0.25 and
                                // EndEmitTimePercent 0.75 emits only from 0.5 s to 1.5 s. The
                                // defaults 0 and 1 skip the check.
                                float endTime = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < startTime ||
                                    context.ElapsedTime > endTime)
                                    continue;
                            }

                            // Remain emit
                            float elapsedTimeForEmit = context.EmitCount + deltaInSeconds;
                            // EmitCount holds leftover seconds from earlier frames. Example: rate
                            // 0.1, EmitCount 0.05 and delta 0.2 give 0.25. The loop spawns at
                            // leftovers 0.15 and 0.05, passing fractions 0.75 and 0.25 to
                            // InitParticle, and keeps 0.05 for the next frame.
                            while (elapsedTimeForEmit >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // Subtracting first makes elapsedTimeForEmit the time this
                                // particle has already lived by the end of the frame. That value
                                // sets both its spawn point and its catch-up step.
                                elapsedTimeForEmit -= emissionRate;
                                InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount,
                                             elapsedTimeForEmit * oneOverDelta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // Step directly
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedTimeForEmit);
                                // A particle whose leftover time already passes its first keyframe
                                // span is advanced span by span with no extra time. If it runs out
                                // of keyframes, it is dropped by not incrementing ParticlesCount,
                                // and the next spawn reuses the slot.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // PrevPosition is taken before the catch-up step and Position
                                    // after it, so the child context sees the movement the
                                    // particle made since its spawn time.
                                    ref EmitterContext newContext = ref birthLayer.AddEmitter();
                                    newContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
                                                 particles + layer.ParticlesCount, elapsedTimeForEmit);
                                    newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's leftover is seeded as this particle's age minus
                                    // the frame time, which is zero or negative. Example: age 0.05
                                    // with delta 0.2 gives -0.15.
                                    newContext.EmitCount = elapsedTimeForEmit - deltaInSeconds;
                                    newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }
                            // When the particle limit stopped the loop early, whole intervals are
                            // dropped instead of carried over. Example: 0.35 with rate 0.1 keeps
                            // 0.05, so a full layer does not burst once space frees.
                            if (elapsedTimeForEmit >= emissionRate)
                                elapsedTimeForEmit %= emissionRate;

                            context.EmitCount = elapsedTimeForEmit;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the keyframe it
        /// is heading to, which starts at StartTimePercent times LifeTime. Example: LifeTime 2 and
        /// StartTimePercent 0.5 keep it true until the age reaches 1 s. KeyFrameIndex here is the
        /// target that NextKeyFrame already moved to.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Transform physics environment parameters by specified scale.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
                                                         in Vector2D scale,
                                                         PhysicsEnvironmentContext* context)
        {
            // Only gravity and wind are scaled. StepParticle reads the magnetic point, blend and
            // path parameters unscaled.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Performs simulation of specified particle with scaled physics environment.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
                                           PhysicsEnvironmentContext* context, 
                                           Particle7585864* particle, float timeInSeconds)
        {
            // Color, size and frame advance linearly by the per-second rates NextKeyFrame set, so
            // they reach the next keyframe's values when the age reaches its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Acceleration sums the radial, tangential, gravity, magnetic and air-resistance terms
            // before one explicit Euler step: velocity first, then position from the new velocity.
            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential terms use Position, the offset from EmitPosition, so they act
            // around the spawn point. They are skipped at the spawn point itself, where the offset
            // cannot be normalized. The tangential vector is the radial unit vector turned a
            // quarter turn.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radial = default;
                Vector2D.Normalize(particle->Position, out radial);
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
            Vector2D magneticAcceleration;
            // Magnetic pull is proportional to the distance from the absolute position,
            // EmitPosition + Position, to MagneticPoint, like a spring. A negative MagneticForce
            // pushes away instead.
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(acceleration, magneticAcceleration, out acceleration);

            Vector2D airResistanceAcceleration;
            // Air resistance opposes the current velocity in proportion to it.
            airResistanceAcceleration.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAcceleration.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(acceleration, airResistanceAcceleration, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly and does not change Direction, so it adds no
            // lasting velocity and is not passed on to child contexts.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition starts from the simulated position. The blend and path offsets below
            // change only RenderPosition, never Position or Direction, so they do not feed back
            // into the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Both offsets use the life fraction, age divided by LifeTime. Example: age 0.5 s of a
            // 2 s LifeTime gives percent 0.25, and blendAlpha is that times BlendAlphaMultiplier,
            // the weight passed to Mix toward BlendPosition.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
            float percent = particle->ElapsedTime / particle->LifeTime;
            Vector2D pathPosition = default;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1,
                                              physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, percent,
                                              out pathPosition);
            // The Bezier point is added as an offset on top of the blended position.
            Vector2D.Add(particle->RenderPosition, pathPosition, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle from keyframe KeyFrameIndex to the next one. It sets per-second rates
        /// that carry each flagged property from its current value to the target's value, plus
        /// variance, by the target's start time. Returns false only when the particle sits on the
        /// last keyframe and may not loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last keyframe the particle either dies or, with Loopback, restarts at
            // keyframe 0 with its elapsed time reset. A particle with no lifetime dies even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The keyframes.Length < 2 test also guards the increment below: with a single
                // keyframe, index 1 would be out of range.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
            // Which properties change is decided by the flags of the keyframe being left, not
            // those of the target.
            ParticlesFlags updateFlags = frame.UpdateFlags;

            particle->KeyFrameIndex++;

            float random03, scale;
            ref KeyFrame2 target = ref keyframes[particle->KeyFrameIndex];

            // scale is one over the seconds left until the target's start. Example: LifeTime 2,
            // target StartTimePercent 0.5 and age 0 give 1 / 1 s, so ColorA going from 1 to 0
            // changes at -1 per second.
            scale = 1.0f / (target.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // An unflagged property gets rate 0 and holds its value through the span. Each flagged
            // property draws its own random factor.
            if ((updateFlags & ParticlesFlags.ColorR) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Color.R;
                particle->DeltaColorR = (value + target.ColorVariance.R * random03 - particle->ColorR) * scale;
            }
            else particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Color.G;
                particle->DeltaColorG = (value + target.ColorVariance.G * random03 - particle->ColorG) * scale;
            }
            else particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Color.B;
                particle->DeltaColorB = (value + target.ColorVariance.B * random03 - particle->ColorB) * scale;
            }
            else particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Color.A;
                particle->DeltaColorA = (value + target.ColorVariance.A * random03 - particle->ColorA) * scale;
            }
            else particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Size.X;
                particle->DeltaSizeX = (value + target.SizeVariance.X * random03 - particle->SizeX) * scale;
            }
            else particle->DeltaSizeX = 0;

            if ((updateFlags & ParticlesFlags.SizeY) != ParticlesFlags.None)
            {
                random03 = 1.0f - random.NextFloat() * 2.0f;

                float value = target.Size.Y;
                particle->DeltaSizeY = (value + target.SizeVariance.Y * random03 - particle->SizeY) * scale;
            }
            else particle->DeltaSizeY = 0;

            // This factor is drawn whether or not Frame is flagged, so the number of draws per
            // call depends only on the color and size flags. When flagged, FrameSpeed is set to
            // land on the target frame. Otherwise it is re-rolled from the emitter's base and
            // variance.
            random03 = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != ParticlesFlags.None)
            {
                particle->FrameSpeed = (target.Frame + target.FrameVariance * random03 - particle->Frame) * scale;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random03;

            // After a loopback, the particle is heading to keyframe 1 with age 0.
            return true;
        }
    }
}
