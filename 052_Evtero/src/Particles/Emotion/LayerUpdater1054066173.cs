/*
 * Runs one particle layer for one frame: it ages, moves and removes live particles, then creates
 * new ones from the layer's emitter contexts. Particle slot i is paired with the birth layer's
 * EmitterContexts[i]. Update copies each live particle's position, direction, color and size into
 * that context, and removes it with the same index when the particle ends. New particles come
 * first from each context's pending burst count and then from time-based emission at one particle
 * per EmissionRate seconds. Both are capped by the smaller of the particle limit and the layer
 * capacity. Each new particle is set up by InitParticle and NextKeyFrame, and a matching context
 * is added through birthLayer.AddEmitter.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054066173 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle; Update reads layer.ParticlesData as an array of
        /// Particle13877320 at this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills every starting field of a new particle from the emitter settings, the spawning
        /// context and keyframe 0. Each varied value is base + variance * t with t = 1 - 2 *
        /// NextFloat(), so a draw of 0.25 gives t = 0.5. delta places the birth between the
        /// context's current and previous positions. With Position (8,0), PrevPosition (0,0) and
        /// delta 0.25, EmitPosition is (6,0). Update passes 0 for bursts and the particle's age
        /// divided by the frame time for rate emission.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D randVector, densVector;
            ref Emitter emitter = ref layer.Emitter;

            // Example: LifeTime 2, variance 0.5 and a draw of 0.25 give 2.25 seconds.
            float t = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D timeOffset;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out timeOffset);
            Vector2D.Multiply(in timeOffset, delta, out timeOffset);
            Vector2D.Add(in emitterContext.Position, in timeOffset, out particle->EmitPosition);

            // densVector starts as the emitter function's offset, gets jittered by
            // PositionVariance and is shifted by the emitter position relative to origin. The two
            // raw draws stay in randVector because the color-mask lookup below reuses them.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out densVector);
            randVector.X = random.NextFloat();
            densVector.X += (randVector.X * 2 - 1) * emitter.PositionVariance.X;
            densVector.X += emitter.EmitterPosition.X - origin.X;
            randVector.Y = random.NextFloat();
            densVector.Y += (randVector.Y * 2 - 1) * emitter.PositionVariance.Y;
            densVector.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is kept as an offset from EmitPosition and goes only through the 2x2 part
            // of the transform. RenderPosition is always EmitPosition + Position.
            particle->Position.X = transform.A * densVector.X + transform.B * densVector.Y;
            particle->Position.Y = transform.C * densVector.X + transform.D * densVector.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1 - random.NextFloat() * 2;
            // The angle is in degrees. The unit direction goes through the same matrix and is then
            // scaled by speed, so a scaling transform also scales the starting velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t),
                out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            t = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * t;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            t = 1 - random.NextFloat() * 2;
            // Radial and tangential accelerations are fixed for the particle's life; StepParticle
            // applies them along and across its offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;


            t = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;


            // Adds the spawning context's velocity: a SpeedInheritance of 0 ignores it and 1 adds
            // all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The mask pixel comes from the same draws as the position jitter, so a particle
            // jittered to one side samples that side of the image. Example: width 64 and a draw of
            // 0.5 give cx = (int)(0.5 * 63) = 31.
            int cx = (int)(randVector.X * (emitter.ColorMaskImageSize.Width - 1));
            int cy = (int)(randVector.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* maskData = (uint*)emitter.ColorMaskImage;
            // The image is read as packed 32-bit pixels in rows of exactly Width entries.
            maskData += (cy * emitter.ColorMaskImageSize.Width) + cx;
            Color mask;
            mask.Argb = *maskData;
            ColorF maskF;
            // Converts each byte channel to a 0..1 factor.
            maskF.R = mask.R * (1 / 255.0f);
            maskF.G = mask.G * (1 / 255.0f);
            maskF.B = mask.B * (1 / 255.0f);
            maskF.A = mask.A * (1 / 255.0f);

            // Each channel is keyframe 0's color times the mask, blended toward the context color
            // by ColorInheritance, plus variance. Example: color 1, mask 0.5, context 0.2 and
            // inheritance 0.25 give 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance. The mask is
            // stored so NextKeyFrame scales later targets by it as well.
            t = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskF.R;
            particle->ColorR *= maskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;


            t = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskF.G;
            particle->ColorG *= maskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;


            t = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskF.B;
            particle->ColorB *= maskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;


            t = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskF.A;
            particle->ColorA *= maskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            // Size follows the color blending without a mask; RenderSizeX starts equal to SizeX.
            t = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) +
                              emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            particle->RenderSizeX = particle->SizeX;

            t = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            // NextKeyFrame, which Update calls right after this, overwrites FrameSpeed.
            t = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime is in milliseconds and becomes seconds below. Live particles are processed
        /// before emission, so particles made this frame are not stepped again by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float elapsedTime = frameTime * 0.001f;
            float invElapsedTime = 1f / elapsedTime;

            // The layer's running total goes to the physics context as ElapsedTime.
            layer.ElapsedTime += elapsedTime;
            // ParticlesData stays pinned only inside this block, so no particle pointer may be
            // kept after it.
            fixed (byte* particles = layer.ParticlesData)
            {
                Particle13877320* particlesLocal = (Particle13877320*)particles;
                Layer birthLayer = layer.BirthLayer;
                // One stack context per frame holds gravity and wind already multiplied by scale,
                // shared by every StepParticle call below.
                PhysicsEnvironmentContext* physContext = stackalloc PhysicsEnvironmentContext[1];
                physContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still before the end of its current keyframe segment.
                    if (ProcessLifeTime(&particlesLocal[i], layer.KeyFrames, elapsedTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physContext, &particlesLocal[i], elapsedTime);
                    }
                    else
                    {
                        // The segment has ended. If no keyframe follows, the last particle moves
                        // into slot i and the paired child context is removed with the same index.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesLocal[i]))
                        {
                            birthLayer.RemoveEmitter(i);
                            --layer.ParticlesCount;
                            particlesLocal[i] = particlesLocal[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved on to a new segment, so the frame time is taken
                            // back. The repeat visit adds it again without counting it twice: 1.02
                            // becomes 1.00 and then 1.02 again.
                            particlesLocal[i].ElapsedTime -= elapsedTime;
                        }

                        // Stepping i back makes the loop visit slot i again, which now holds
                        // either the swapped-in particle or the same particle in its new segment.
                        --i;
                        continue;
                    }


                    ref EmitterContext ec = ref birthLayer.EmitterContexts[i];
                    // The old position is saved before it is overwritten, so the child layer can
                    // place births between the two points.
                    ec.PrevPosition = ec.Position;
                    ec.Position = particlesLocal[i].RenderPosition;
                    ec.Direction = particlesLocal[i].Direction;
                    ec.Color.R = particlesLocal[i].ColorR;
                    ec.Color.G = particlesLocal[i].ColorG;
                    ec.Color.B = particlesLocal[i].ColorB;
                    ec.Color.A = particlesLocal[i].ColorA;
                    ec.Size.X = particlesLocal[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // The cap is the smaller of the environment's ParticleLimit and the layer's
                // Capacity.
                uint capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                {
                    capacity = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitters[i];
                    // Burst particles are placed at the context's current position (delta 0) and
                    // are not stepped this frame. A burst cut short by the cap keeps its remaining
                    // count for later frames.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < capacity)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform,
                            &particlesLocal[layer.ParticlesCount], 0.0f);

                        // Sets the per-second changes toward keyframe 1. The result is ignored
                        // here, so a burst particle is counted even with fewer than two keyframes.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesLocal[layer.ParticlesCount]);
                        ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
                        {
                            birthEmitter.Position = particlesLocal[layer.ParticlesCount].RenderPosition;
                            birthEmitter.PrevPosition = birthEmitter.Position;
                            birthEmitter.Direction = particlesLocal[layer.ParticlesCount].Direction;
                            birthEmitter.Color.R = particlesLocal[layer.ParticlesCount].ColorR;
                            birthEmitter.Color.G = particlesLocal[layer.ParticlesCount].ColorG;
                            birthEmitter.Color.B = particlesLocal[layer.ParticlesCount].ColorB;
                            birthEmitter.Color.A = particlesLocal[layer.ParticlesCount].ColorA;
                            birthEmitter.Size.X = particlesLocal[layer.ParticlesCount].RenderSizeX;
                            // The child context gets its own burst count. A failed probability
                            // roll stores float.MinValue, which stays negative however much frame
                            // time is added.
                            birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            birthEmitter.EmitCount = 0.0f;
                            birthEmitter.LifeTime = particlesLocal[layer.ParticlesCount].LifeTime;
                            birthEmitter.ElapsedTime =
                                random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                    ? 0.0f
                                    : float.MinValue;
                            // The count goes up only after all writes, because it is also the
                            // index of the slot being filled.
                            ++layer.ParticlesCount;
                        }

                        --emitter.EmitParticleCount;
                    }
                }


                EmitterEnvironment environment = layer.EmitterEnvironment;
                // Despite its name, this is the time between particles in seconds; zero or less
                // turns time-based emission off.
                float inverseEmissionRate = environment.EmissionRate;
                if (inverseEmissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        float elapsed = emitter.ElapsedTime += elapsedTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context emits for its whole life.
                        if (environment.Duration != -1.0f && elapsed > environment.Duration)
                        {
                            continue;
                        }

                        // The emission window is a fraction of the context's LifeTime. Example:
                        // LifeTime 2, start 0.25 and end 0.5 allow emission only between 0.5 s and
                        // 1 s. Outside the window EmitCount is left as it is, so skipped time
                        // never builds up a backlog.
                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // emitCount is the time accumulator. After each subtraction, what is left
                        // is how long ago in this frame that particle was born. Example: interval
                        // 0.01, a carried value of 0.004 and frame time 0.016 give 0.02. The first
                        // particle is 0.01 s old (delta 0.625), the second is 0 s old, and 0 is
                        // carried.
                        float emitCount = emitter.EmitCount + elapsedTime;
                        while (emitCount >= inverseEmissionRate && layer.ParticlesCount < capacity)
                        {
                            emitCount -= inverseEmissionRate;

                            InitParticle(random, layer, ref emitter, origin, transform,
                                &particlesLocal[layer.ParticlesCount], emitCount * invElapsedTime);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesLocal[layer.ParticlesCount]);

                            // The new particle is aged by the time since its birth. If that time
                            // passes a keyframe, the particle moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame ends
                            // it. One that is not counted gets no child emitter, so the pairing
                            // stays intact.
                            bool kept = ProcessLifeTime(&particlesLocal[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesLocal[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particlesLocal[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child context sees the path covered since
                                // birth.
                                birthEmitter.PrevPosition = particlesLocal[layer.ParticlesCount].RenderPosition;

                                // Moves the particle forward by its age so that earlier births in
                                // the frame have travelled further.
                                StepParticle(layer.PhysicsEnvironment, physContext,
                                    &particlesLocal[layer.ParticlesCount], emitCount);

                                birthEmitter.Position = particlesLocal[layer.ParticlesCount].RenderPosition;
                                birthEmitter.Direction = particlesLocal[layer.ParticlesCount].Direction;
                                birthEmitter.Color.R = particlesLocal[layer.ParticlesCount].ColorR;
                                birthEmitter.Color.G = particlesLocal[layer.ParticlesCount].ColorG;
                                birthEmitter.Color.B = particlesLocal[layer.ParticlesCount].ColorB;
                                birthEmitter.Color.A = particlesLocal[layer.ParticlesCount].ColorA;
                                birthEmitter.Size.X = particlesLocal[layer.ParticlesCount].RenderSizeX;
                                birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The child's accumulator starts below zero by the part of the
                                // frame before this birth: age 0.01 and frame time 0.016 give
                                // -0.006.
                                birthEmitter.EmitCount = emitCount - elapsedTime;
                                birthEmitter.LifeTime = particlesLocal[layer.ParticlesCount].LifeTime;
                                birthEmitter.ElapsedTime =
                                    random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                        ? 0.0f
                                        : float.MinValue;
                                ++layer.ParticlesCount;
                            }
                        }

                        // When the cap stopped emission, whole intervals are dropped instead of
                        // bursting later: 0.035 with an interval of 0.01 keeps 0.005.
                        if (emitCount >= inverseEmissionRate)
                        {
                            emitCount %= inverseEmissionRate;
                        }

                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }


        /// <summary>
        /// After NextKeyFrame, KeyFrameIndex points at the target keyframe, so the segment ends at
        /// its StartTimePercent * LifeTime. Example: LifeTime 2 and 0.5 return true until
        /// ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                   keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by scale once per frame; the magnetic point,
            // resistance and blend values are used without scaling.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Color and size move linearly by the
        /// per-second changes NextKeyFrame set, and the frame index advances by FrameSpeed. The
        /// acceleration is the sum of radial and tangential pulls around EmitPosition, gravity, a
        /// pull toward MagneticPoint and air resistance. Velocity is updated before position, so
        /// the position step uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle13877320* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;


            Vector2D vector = Vector2D.Zero;
            // At zero offset the radial direction is undefined, so radial and tangential
            // acceleration are skipped and only the other forces act.
            if ((particle->Position.X != 0.0f || particle->Position.Y != 0.0f))
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialVector);
                // (y, -x) is perpendicular to the radial direction and has the same length, so
                // tangential acceleration pushes the particle around EmitPosition.
                Vector2D perpendicularRadialVector = new Vector2D(radialVector.Y, -radialVector.X);
                radialVector.X *= particle->RadialAccel;
                radialVector.Y *= particle->RadialAccel;
                perpendicularRadialVector.X *= particle->TangentialAccel;
                perpendicularRadialVector.Y *= particle->TangentialAccel;
                vector.X = radialVector.X + perpendicularRadialVector.X;
                vector.Y = radialVector.Y + perpendicularRadialVector.Y;
            }

            vector.X += context->Gravity.X;
            vector.Y += context->Gravity.Y;


            Vector2D point;
            // The pull grows with the distance between the particle's world position and
            // MagneticPoint, like a spring with stiffness MagneticForce.
            point.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X -
                       particle->Position.X) * physicsEnvironment.MagneticForce;
            point.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y -
                       particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vector, in point, out vector);


            Vector2D resistance;
            // Resistance is opposite to the velocity and proportional to it, so it damps speed and
            // not the wind below.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in vector, in resistance, out vector);

            particle->Direction.X += vector.X * timeInSeconds;
            particle->Direction.Y += vector.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly and never builds up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age within the current lifetime run: halfway through
            // life with a multiplier of 0.4 it is 0.2. Only RenderPosition is blended; Position
            // keeps being integrated without it.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) *
                physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition,
                blendAlpha, out particle->RenderPosition);
        }


        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second changes so each animated
        /// value reaches that keyframe's target, plus variance and masked for color, exactly when
        /// ElapsedTime reaches the keyframe's start. It returns false only at the last keyframe
        /// when looping is off, there are fewer than two keyframes or LifeTime is not positive. In
        /// that case the particle is left unchanged.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                // When looping, the particle starts its life again from keyframe 0, while color,
                // size and frame go on from their current values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they choose which values change
            // during the coming segment.
            ParticlesFlags flags = current.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the seconds left until the next keyframe. Example: LifeTime 2,
            // next start 0.5 and elapsed 0.2 give 1 / 0.8 = 1.25, so moving color from 0.2 to 1.0
            // gives 1.0 per second.
            float invDenominator = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float t, nextV;


            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                t = 1 - random.NextFloat() * 2;
                nextV = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((nextV + next.ColorVariance.R * t) - particle->ColorR) * invDenominator;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                t = 1 - random.NextFloat() * 2;
                nextV = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((nextV + next.ColorVariance.G * t) - particle->ColorG) * invDenominator;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                t = 1 - random.NextFloat() * 2;
                nextV = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((nextV + next.ColorVariance.B * t) - particle->ColorB) * invDenominator;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                t = 1 - random.NextFloat() * 2;
                nextV = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((nextV + next.ColorVariance.A * t) - particle->ColorA) * invDenominator;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                t = 1 - random.NextFloat() * 2;
                nextV = next.Size.X;
                particle->DeltaSizeX = ((nextV + next.SizeVariance.X * t) - particle->SizeX) * invDenominator;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // t is drawn before the branch, so both frame paths use up one random value.
            t = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                nextV = next.Frame;
                particle->FrameSpeed = ((nextV + next.FrameVariance * t) - particle->Frame) * invDenominator;
            }
            else
            {
                // Without the Frame flag, the frame speed is drawn again from the emitter instead
                // of being aimed at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
            }

            return true;
        }
    }
}
