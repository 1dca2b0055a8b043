/*
 * Advances one particle layer by one frame and emits its new particles, keeping them as raw
 * structs packed at the front of the layer's byte buffer. Update first ages each live particle
 * with ProcessLifeTime and moves it with StepParticle while it is still inside its keyframe
 * segment. At a keyframe boundary it calls NextKeyFrame to set per-second rates toward the next
 * keyframe, and a particle whose keyframes are used up is swap-removed and handed to a new emitter
 * context in the death layer. Update then emits pending bursts and rate-based particles from every
 * emitter context, with InitParticle rolling each particle's start state and NextKeyFrame always
 * called right after it. Gravity and wind are scaled into a shared per-frame context before any
 * particle is stepped.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Each particle's Position is its offset from EmitPosition, and RenderPosition is the final
    /// point that death emitters copy; InitParticle and StepParticle are the only methods here that
    /// write RenderPosition.
    /// </summary>
    public class LayerUpdater2121516542 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get
            {
                // This matches the stride Update uses when it reads ParticlesData as an array of
                // this struct.
                return sizeof(Particle7585864);
            }
        }

        /// <summary>
        /// Fills in a new particle's lifetime, position, velocity, accelerations, colour, size and
        /// frame. delta is the fraction of the frame by which the spawn point is pulled back toward
        /// the emitter's previous position.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle7585864* particle,
            float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // If NextFloat yields values in [0,1), each rv = 1 - NextFloat()*2 falls in (-1,1], so
            // base + Variance*rv spreads evenly around the base; for example, LifeTime 2 with
            // variance 0.5 gives 1.5 to 2.5.
            float rv = 1 - random.NextFloat() * 2;

            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * rv);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D positionVariance;
            {
                Vector2D velocity;
                // EmitPosition = Position + (PrevPosition - Position)*delta. Example: Position
                // (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0), so particles born
                // earlier in the frame sit nearer where the emitter was.
                Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out velocity);
                Vector2D.Multiply(velocity, delta, out velocity);
                Vector2D.Add(emitterContext.Position, velocity, out particle->EmitPosition);
            }

            // The emitter function's shape offset, a uniform jitter of up to PositionVariance on
            // each axis, and the emitter's offset from origin together form the local offset that
            // is then put through the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out positionVariance);
            rv = random.NextFloat();
            positionVariance.X += ((rv * 2 - 1) * emitter.PositionVariance.X);
            positionVariance.X += (emitter.EmitterPosition.X - origin.X);

            rv = random.NextFloat();
            positionVariance.Y += ((rv * 2 - 1) * emitter.PositionVariance.Y);
            positionVariance.Y += (emitter.EmitterPosition.Y - origin.Y);

            // The 2x2 part of transform rotates or scales the local offset only; EmitPosition
            // itself is not transformed.
            particle->Position.X = transform.A * positionVariance.X + transform.B * positionVariance.Y;
            particle->Position.Y = transform.C * positionVariance.X + transform.D * positionVariance.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rv = 1 - random.NextFloat() * 2;

            // Angle is in degrees. The unit direction goes through the same matrix as the position
            // and is then scaled by the rolled speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rv), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            rv = 1 - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * rv;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rv = 1 - random.NextFloat() * 2;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;

            rv = 1 - random.NextFloat() * 2;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;

            // Inherited emitter motion is added after the speed scaling and without the transform,
            // so SpeedInheritance 1 carries the emitter's full Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            rv = 1 - random.NextFloat() * 2;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The start colour is keyframe 0 blended toward the emitter's colour by
            // ColorInheritance and then jittered. Example: keyframe R 1, context R 0, inheritance
            // 0.25 and variance 0.1 give 0.75 ± 0.1.
            particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * (emitter.ColorInheritance));
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rv;

            rv = 1 - random.NextFloat() * 2;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance)) + (emitterContext.Color.G * (emitter.ColorInheritance));
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rv;

            rv = 1 - random.NextFloat() * 2;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance)) + (emitterContext.Color.B * (emitter.ColorInheritance));
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rv;

            rv = 1 - random.NextFloat() * 2;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance)) + (emitterContext.Color.A * (emitter.ColorInheritance));
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;

            rv = 1 - random.NextFloat() * 2;

            // Size uses the same blend as colour, with SizeInheritance. RenderSize starts equal to
            // Size, and StepParticle keeps the two equal.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance)) + (emitterContext.Size.X * (emitter.SizeInheritance));
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
            particle->RenderSizeX = particle->SizeX;

            rv = 1 - random.NextFloat() * 2;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = (particle->SizeY * (1 - emitter.SizeInheritance)) + (emitterContext.Size.Y * (emitter.SizeInheritance));
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rv;
            particle->RenderSizeY = particle->SizeY;

            rv = 1 - random.NextFloat() * 2;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rv;

            rv = 1 - random.NextFloat() * 2;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds. A zero frameTime makes invDeltaInSeconds
            // infinite, and rate emission multiplies by it.
            float deltaInSeconds = frameTime * 0.001f;
            float invDeltaInSeconds = 1 / deltaInSeconds;
            layer.ElapsedTime += deltaInSeconds;

            // The pinned bytes are read as an array of particles. The first ParticlesCount entries
            // are live and the rest are free slots.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)(particlesPtr);
                Layer deathLayer = layer.DeathLayer;

                // One stack-allocated context holds the layer time and the scaled gravity and wind
                // that every StepParticle call in this frame shares.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // KeyFrameIndex is the keyframe the particle is heading toward. ProcessLifeTime
                // ages the particle by the frame and returns false once it reaches that keyframe's
                // start time.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, deltaInSeconds);
                    }
                    else
                    {
                        // A false result means the particle's keyframes are used up, so its state
                        // goes to a new emitter in DeathLayer and the particle is removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // The follow-on emitter starts where the particle was drawn.
                            // PrevPosition equals Position, so its spawn interpolation adds no
                            // motion, and it gets the death layer's InitialParticleCount as a
                            // pending burst.
                            ref EmitterContext emitterKey = ref deathLayer.AddEmitter();

                            emitterKey.Position = particles[i].RenderPosition;
                            emitterKey.PrevPosition = emitterKey.Position;
                            emitterKey.Direction = particles[i].Direction;
                            emitterKey.Color.R = particles[i].ColorR;
                            emitterKey.Color.G = particles[i].ColorG;
                            emitterKey.Color.B = particles[i].ColorB;
                            emitterKey.Color.A = particles[i].ColorA;
                            emitterKey.Size.X = particles[i].RenderSizeX;
                            emitterKey.Size.Y = particles[i].RenderSizeY;
                            emitterKey.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterKey.EmitCount = 0;
                            // The particle's lifetime becomes the emitter's, which sets the length
                            // of the start/end emit-time window in the death layer.
                            emitterKey.LifeTime = particles[i].LifeTime;
                            // float.MinValue keeps the emitter's elapsed time below zero, so the
                            // rate loop skips it and the follow-on emitter emits nothing by rate
                            // when the probability roll fails. Its initial burst still runs.
                            emitterKey.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            // Swap-remove moves the last live particle into slot i. Particle order
                            // is not kept, but live particles stay packed at the front.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This frame's time is taken back so the retry below adds it again
                            // against the new keyframe's boundary. After a loopback reset this
                            // leaves ElapsedTime at -delta, and the retry brings it back to 0.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }

                        // Revisiting slot i handles either the particle that swap-remove moved in
                        // or this particle against its new keyframe. A particle that crosses
                        // several keyframes in one frame comes back here once per keyframe.
                        i--;
                    }
                }

                {
                    // Update layer
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                    EmitterContext[] emitterContexts = layer.EmitterContexts;
                    uint maxParticles = (uint)(layer.EmitterEnvironment.ParticleLimit);
                    // The cap is the smaller of ParticleLimit and Capacity, so emission stops at
                    // whichever limit is lower.
                    maxParticles = (maxParticles > layer.Capacity) ? layer.Capacity : maxParticles;

                    // 1.1 Process initial emitters
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        // Burst particles spawn at the emitter's current position (delta 0) and
                        // are not stepped this frame. Any count left when the cap is hit stays in
                        // EmitParticleCount and is emitted in later frames.
                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                        {
                            /* emit a particle */
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
                            // NextKeyFrame sets the rates toward keyframe 1. Its result is not
                            // checked here, so the particle is counted either way.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            layer.ParticlesCount++;

                            emitterContext.EmitParticleCount--;
                        }
                    }

                    ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                    // EmissionRate acts as seconds between particles: EmitCount gathers elapsed
                    // time, and each particle spends one EmissionRate of it. A rate of zero or
                    // less turns rate emission off.
                    float emitterRate = emitterEnvironment.EmissionRate;

                    // 2.1 Process emitters
                    if (emitterRate > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];
                            float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0)
                                continue;

                            // Duration -1 means no time limit. Otherwise a context stops emitting
                            // by rate once its elapsed time passes Duration.
                            if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                                continue;

                            // The window check is skipped for the default 0..1 range. Example:
                            // LifeTime 4 with percents 0.25 and 0.5 lets the context emit only
                            // between 1 s and 2 s of its elapsed time. Skipped contexts gather no
                            // EmitCount, so no backlog builds outside the window.
                            if (emitterEnvironment.StartEmitTimePercent != 0 ||
                                emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Example: rate 0.01, frame 0.016 and a stored EmitCount of 0.005 give
                            // 0.021. The loop below then emits two particles, leaving 0.011 and
                            // then 0.001.
                            float emitCount = emitterContext.EmitCount + deltaInSeconds;

                            while (emitCount >= emitterRate && layer.ParticlesCount < maxParticles)
                            {
                                // After this subtraction, emitCount is how long ago in this frame
                                // the particle was born, and multiplying by invDeltaInSeconds
                                // gives that as a fraction of the frame. In the example the first
                                // particle spawns about 0.69 of the way toward PrevPosition and
                                // the second 0.0625 of the way.
                                emitCount -= emitterRate;

                                /* emit a particle */
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * invDeltaInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The particle is aged by that leftover time. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Stepping by the same leftover time means that in the example
                                    // the first particle has moved for 0.011 s and the second for
                                    // 0.001 s.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the cap stopped the loop. The modulo trims
                            // the backlog to under one interval, so 0.035 with rate 0.01 becomes
                            // 0.005, and freeing the cap later does not release a flood of stored
                            // particles.
                            if (emitCount >= emitterRate)
                            {
                                emitCount %= emitterRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The boundary is the target keyframe's StartTimePercent times LifeTime; for example,
        /// LifeTime 2 and StartTimePercent 0.5 keep the segment going until ElapsedTime reaches 1
        /// s. The time is added even when the method returns false, and Update's rollback depends
        /// on that.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            if (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime)
                return true;

            return false;
        }

        /// <summary>
        /// Gravity and wind are scaled once per Update into the shared context, so every particle
        /// in the frame uses the same scaled values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// The linear rates set by NextKeyFrame move colour, size and frame. Forces then change the
        /// velocity held in Direction before Position uses it, so each step moves the particle with
        /// the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle7585864* particle, float timeInSeconds)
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

            Vector2D resultantForce = Vector2D.Zero;

            // Radial and tangential forces follow the direction of the offset from EmitPosition. A
            // zero offset has no direction, so both are skipped. vec2 is vec turned a quarter
            // turn, (y, -x).
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D vec);
                Vector2D vec2 = new Vector2D(vec.Y, -vec.X);

                vec.X *= particle->RadialAccel;
                vec.Y *= particle->RadialAccel;

                vec2.X *= particle->TangentialAccel;
                vec2.Y *= particle->TangentialAccel;

                resultantForce.X = vec.X + vec2.X;
                resultantForce.Y = vec.Y + vec2.Y;
            }

            resultantForce.X += context->Gravity.X;
            resultantForce.Y += context->Gravity.Y;

            var emitPosition = particle->EmitPosition;

            Vector2D magneticForce;

            // The magnetic pull grows linearly with the distance from the particle's physics
            // position (EmitPosition + Position) to MagneticPoint. The blend and curve offsets
            // added below do not feed into it.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - emitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - emitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(resultantForce, magneticForce, out resultantForce);

            Vector2D airResistance;
            // Air resistance is proportional to velocity and points against it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(resultantForce, airResistance, out resultantForce);


            particle->Direction.X += resultantForce.X * timeInSeconds;
            particle->Direction.Y += resultantForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly instead of adding to velocity, so its effect does
            // not build up from step to step.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend and the Bezier offset change only RenderPosition and depend on the
            // fraction of life, so halfway through life with multiplier 1 gives blendAlpha 0.5.
            // Position is left alone, so the next step starts from the unblended path.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float percent = particle->ElapsedTime / particle->LifeTime;

            // resultantForce is reused to hold the curve point at percent, which is then added as
            // an offset.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint, percent, out resultantForce);

            Vector2D.Add(particle->RenderPosition, resultantForce, out particle->RenderPosition);
        }

        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle7585864* particle)
        {
            // The last keyframe has been reached. With loopback the particle restarts at keyframe
            // 0 with its elapsed time reset and keeps its current colour and size. Without
            // loopback, or with no lifetime, it returns false, which marks it expired.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }

            // keyFrame1 is the keyframe just passed. Its UpdateFlags choose which properties
            // change on the way to keyFrame2.
            ref KeyFrame2 keyFrame1 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrame1.UpdateFlags;
            particle->KeyFrameIndex++;
            float rv, duration;
            float nextColor;
            float nextSize;

            ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];

            // duration holds the inverse of the time left until keyFrame2, so each delta below is
            // a per-second rate. Example: LifeTime 2, StartTimePercent 0.75 and ElapsedTime 1
            // leave 0.5 s, so duration is 2, and ColorR 0.2 heading to 0.8 gets 1.2 per second.
            duration = 1 / (keyFrame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextColor = keyFrame2.Color.R;
                // The target's variance is rolled fresh for each keyframe, and the rate runs from
                // the particle's current value, so the rolled target is reached wherever the value
                // stands now.
                particle->DeltaColorR = (nextColor + (keyFrame2.ColorVariance.R * rv) - particle->ColorR) * duration;
            }
            else
            {
                // Without the flag, the property keeps its value for the whole segment.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextColor = keyFrame2.Color.G;
                particle->DeltaColorG = (nextColor + (keyFrame2.ColorVariance.G * rv) - particle->ColorG) * duration;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextColor = keyFrame2.Color.B;
                particle->DeltaColorB = (nextColor + (keyFrame2.ColorVariance.B * rv) - particle->ColorB) * duration;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextColor = keyFrame2.Color.A;
                particle->DeltaColorA = (nextColor + (keyFrame2.ColorVariance.A * rv) - particle->ColorA) * duration;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextSize = keyFrame2.Size.X;
                particle->DeltaSizeX = (nextSize + (keyFrame2.SizeVariance.X * rv) - particle->SizeX) * duration;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rv = 1 - random.NextFloat() * 2;
                nextSize = keyFrame2.Size.Y;
                particle->DeltaSizeY = (nextSize + (keyFrame2.SizeVariance.Y * rv) - particle->SizeY) * duration;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // This draw happens whether or not the Frame flag is set, so that flag does not change
            // how many NextFloat values are used or which values later draws receive.
            rv = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches the jittered
                // target frame at keyFrame2. Without it, FrameSpeed is rolled again from the
                // emitter's speed and variance.
                particle->FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * rv - particle->Frame) * duration;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
            }

            return true;
        }
    }
}
