/*
 * Advances one particle layer per frame. Each live particle moves through keyframe segments, with
 * color, size and sprite frame changing linearly, while forces integrate its motion. New particles
 * are spawned from this layer's emitter contexts, both in bursts and at a steady rate. Particles
 * live in the layer's raw byte buffer, viewed as Particle5488712 records, and Update keeps
 * birth-layer emitter context i following particle i every frame. When a particle runs out of
 * keyframes it is swap-removed, and a death-layer emitter context is created at its final state.
 * Update drives the order: ProcessLifeTime, then StepParticle or NextKeyFrame for existing
 * particles, and InitParticle followed by NextKeyFrame for new ones.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for one particle layout. The particle carries keyframe-driven deltas for RGBA
    /// color, a single size axis and a sprite frame, plus radial and tangential acceleration.
    /// </summary>
    public class LayerUpdater1062455295 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record. Update reinterprets ParticlesData as an array of
        /// this struct, so the buffer must hold whole multiples of it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);
        /// <summary>
        /// Fills a fresh particle from the emitter settings and the spawning emitter context. delta
        /// is a fraction of the frame that places the spawn point back along the context's last
        /// move, so particles emitted mid-frame spread along the path. It leaves KeyFrameIndex at 0
        /// and sets no per-second deltas, so callers follow it with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            float tempVariance;
            Vector2D emitTempPosition;

            // Each variance term draws a fresh factor 1 - 2*NextFloat, spreading the value around
            // the base. For example, LifeTime 2 with variance 0.5 and NextFloat 0.25 gives factor
            // 0.5 and a life of 2.25 seconds.
            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * tempVariance);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D deltaPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 keeps the
            // current context position and delta 1 uses the previous one. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, the particle starts at (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter's shape function supplies a local offset. Per-axis jitter from
            // PositionVariance and the emitter offset relative to origin are added before the
            // offset is transformed.
            emitter.Function.Function(random, emitter, out emitTempPosition);
            emitTempPosition.X += (random.NextFloat() * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitTempPosition.X += emitter.EmitterPosition.X - origin.X;
            emitTempPosition.Y += (random.NextFloat() * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitTempPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of the transform is applied, so the offset is rotated and
            // scaled but not translated. EmitPosition carries the translation, and RenderPosition
            // is the sum of the two.
            particle->Position.X = (transform.A * emitTempPosition.X) + (transform.B * emitTempPosition.Y);
            particle->Position.Y = (transform.C * emitTempPosition.X) + (transform.D * emitTempPosition.Y);


            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            // The launch angle is in degrees before conversion. The unit vector goes through the
            // same linear transform as the offset, so direction follows the layer's rotation.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * tempVariance)), out float radialVectorX, out float radialVectorY);

            particle->Direction.X = (transform.A * radialVectorX) + (transform.B * radialVectorY);
            particle->Direction.Y = (transform.C * radialVectorX) + (transform.D * radialVectorY);

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            // Scaling by speed makes Direction a velocity in units per second from here on, since
            // StepParticle adds Direction times seconds to Position.
            float tempSpeedValue = emitter.Speed + emitter.SpeedVariance * tempVariance;
            particle->Direction.X *= tempSpeedValue;
            particle->Direction.Y *= tempSpeedValue;
            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * tempVariance);
            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * tempVariance);

            // SpeedInheritance adds a share of the spawning context's velocity. For contexts
            // filled by Update, that velocity is the source particle's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            // The starting color blends keyframe 0 with the context color by ColorInheritance,
            // then adds variance. With inheritance 0.25, keyframe R 1 and context R 0, R starts at
            // 0.75 before variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * tempVariance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * tempVariance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * tempVariance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * tempVariance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            // Size follows the same inherit-then-vary rule, on X only. RenderSizeX starts equal to
            // SizeX and is later offset by turbulence without touching SizeX.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * tempVariance;
            particle->RenderSizeX = particle->SizeX;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            // Frame and FrameSpeed get their initial values here; NextKeyFrame may replace
            // FrameSpeed right after.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * tempVariance;

            tempVariance = 1.0f - (random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tempVariance;
        }

        /// <summary>
        /// Runs one frame for the layer in three passes over the pinned particle buffer: age and
        /// move existing particles, emit bursts, then emit at the steady rate. The code reads
        /// birth-layer context i for particle i, and it adds or removes that context whenever it
        /// adds or removes a particle.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms gives deltaTime 0.016 s. invDeltaTime turns
            // leftover emission time into a fraction of the frame for InitParticle.
            var deltaTime = frameTime * 0.001f;
            var invDeltaTime = 1.0f / deltaTime;

            // Pinning stops the garbage collector from moving ParticlesData while raw
            // Particle5488712 pointers into it are in use.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle5488712*)particlesPtr;

                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                var description = layer.Emitter;
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds deltaTime to the particle's age and reports whether the
                    // particle is still inside its current keyframe segment. Only then is it
                    // integrated.
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, deltaTime))
                    {
                        StepParticle(description, &particles[i], deltaTime);
                    }
                    else
                    {
                        // The segment has ended. Either the next keyframe segment starts, or, when
                        // none remains, the particle is retired.
                        if (!NextKeyFrame(random, description, &particles[i]))
                        {
                            // The dying particle's child emitter leaves the birth layer. A
                            // death-layer emitter context takes over at the particle's final
                            // position, velocity, color and size, with its burst size and emit
                            // probability taken from the death layer's emitter.
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext newEmitterContext = ref deathLayer.AddEmitter();

                            newEmitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so the new context's first emissions
                            // get no spread along a path.
                            newEmitterContext.PrevPosition = newEmitterContext.Position;
                            newEmitterContext.Direction = particles[i].Direction;

                            newEmitterContext.Color.R = particles[i].ColorR;
                            newEmitterContext.Color.G = particles[i].ColorG;
                            newEmitterContext.Color.B = particles[i].ColorB;
                            newEmitterContext.Color.A = particles[i].ColorA;

                            newEmitterContext.Size.X = particles[i].SizeX;

                            newEmitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            newEmitterContext.EmitCount = 0;
                            newEmitterContext.LifeTime = particles[i].LifeTime;
                            // A context that loses the EmitProbability roll starts at
                            // float.MinValue elapsed time. Adding a small deltaTime leaves that
                            // value unchanged, so steady emission's start-time test fails for any
                            // higher start time. The burst pass does not check ElapsedTime.
                            newEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot i and the count
                            // shrinks, so particle order is not preserved.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's age increment, because the loop revisits slot i
                            // and ProcessLifeTime will add deltaTime again against the new
                            // keyframe.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Revisits slot i, which now holds either the swapped-in last particle,
                        // not yet processed this frame, or the same particle in its new segment.
                        i--;
                        continue;
                    }


                    // The live particle's child emitter tracks it. PrevPosition keeps last frame's
                    // position so the child layer can spread its own emissions along the
                    // particle's path.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;

                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;

                    emitterContext.Size.X = particles[i].SizeX;
                }

                var emitterContexts = layer.EmitterContexts;

                // Emission stops at the smaller of the emitter's ParticleLimit and the buffer
                // capacity, which bounds every write at particles[ParticlesCount].
                var emitLimit = (uint)description.ParticleLimit;
                if (emitLimit > layer.Capacity) emitLimit = layer.Capacity;
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst pass: each context emits its pending EmitParticleCount, all at delta
                    // 0. If the limit is hit, the remainder stays pending for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < emitLimit)
                    {
                        InitParticle(random, description, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, description, &particles[layer.ParticlesCount]);

                        // Every emitted particle gets its own birth-layer emitter context seeded
                        // from its spawn state, which keeps the birth context count in step with
                        // the particle count.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        newEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;

                        newEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Steady pass: EmissionRate acts as seconds between particles, and EmitCount
                // accumulates elapsed time across frames.
                var emissionRate = description.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        var tempElapsedTime = emitterContext.ElapsedTime += deltaTime;
                        // Duration -1 lets the context emit for its whole life; otherwise emission
                        // stops once its elapsed time exceeds Duration.
                        if ((description.Duration == -1) || (tempElapsedTime <= description.Duration))
                        {
                            // The emission window is a fraction of the context's LifeTime. For
                            // example, LifeTime 2 with 0.25 and 0.75 emits only while elapsed time
                            // is in [0.5, 1.5).
                            float emitStartTime = description.StartEmitTimePercent * emitterContext.LifeTime;
                            float emitFinishTime = description.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= emitStartTime && emitterContext.ElapsedTime < emitFinishTime)
                            {
                                // Worked example: EmissionRate 0.01, deltaTime 0.016 and a carried
                                // EmitCount of 0.005 give 0.021. Two particles are emitted, with
                                // leftovers 0.011 and 0.001, placed at frame fractions 0.6875 and
                                // 0.0625, and 0.001 carries over.
                                var tempEmitCount = emitterContext.EmitCount + deltaTime;
                                while ((tempEmitCount >= emissionRate) && (layer.ParticlesCount < emitLimit))
                                {
                                    tempEmitCount -= emissionRate;
                                    InitParticle(random, description, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], tempEmitCount * invDeltaTime);
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                                    // The new particle is aged and stepped by its leftover time,
                                    // as if born that long ago. If that already carries it past
                                    // its first segment end, it is not counted and its slot may be
                                    // overwritten.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, tempEmitCount))
                                    {
                                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                                        // PrevPosition is taken before the catch-up step and
                                        // Position after it, so the child context starts with the
                                        // motion the particle made since its birth.
                                        newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(description, &particles[layer.ParticlesCount], tempEmitCount);

                                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                        newEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;

                                        newEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // Starts the child's accumulator one deltaTime behind the
                                        // leftover time, so that adding one frame's deltaTime
                                        // brings it to exactly the time the particle has existed.
                                        newEmitterContext.EmitCount = tempEmitCount - deltaTime;
                                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                                        layer.ParticlesCount++;
                                    }
                                }

                                // If the limit stopped emission, the backlog is wrapped below one
                                // interval so a full buffer does not build up a burst for later
                                // frames. For example, rate 0.01 with 0.035 left keeps 0.005.
                                if (tempEmitCount >= emissionRate) tempEmitCount %= emissionRate;
                                emitterContext.EmitCount = tempEmitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle by timeInSeconds and returns true while its age is before the start of
        /// the keyframe at KeyFrameIndex, which after NextKeyFrame is the segment's target. For
        /// example, LifeTime 2 and StartTimePercent 0.5 end the segment at age 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds with explicit Euler steps. Keyframe deltas
        /// change color and size linearly, forces update Direction, and then Position and
        /// RenderPosition follow, with blending and turbulence applied to RenderPosition only.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // Particle frame counting, always count frames
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial and tangential acceleration use the offset from the emit point. The
            // zero-offset case is skipped because that offset has no direction to normalize.
            var acceleration = Vector2D.Zero;
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radial = default;
                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is the radial unit vector turned a quarter turn, giving the tangential
                // axis.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Air resistance is a drag term equal to minus the velocity times AirResistance.
            var tempVector = Vector2D.Zero;
            tempVector.X -= particle->Direction.X;
            tempVector.Y -= particle->Direction.Y;
            tempVector.X *= description.AirResistance;
            tempVector.Y *= description.AirResistance;

            var result = Vector2D.Zero;
            // Magnetic pull is proportional to the distance from the particle's unblended world
            // position (EmitPosition + Position) to MagneticPoint.
            result.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            result.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            acceleration.X += result.X;
            acceleration.Y += result.Y;
            acceleration.X += tempVector.X;
            acceleration.Y += tempVector.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity is a per-millisecond damping factor raised to the whole number of
            // milliseconds in the step. A step of 0.016 s gives exponent 16, and a step under 1 ms
            // truncates to 0.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly rather than adding to velocity, so it neither
            // accumulates nor gets damped.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the particle's age fraction times BlendAlphaMultiplier
            // and pulls the rendered point toward BlendPosition; Position itself stays unblended.
            float tempAlphaBlend = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, tempAlphaBlend, out particle->RenderPosition);

            Vector2D tempMapPosition;

            // Maps the rendered point into TurbulenceArea as 0..1 coordinates; outside that unit
            // square the turbulence step is skipped.
            tempMapPosition.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            tempMapPosition.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (tempMapPosition.X >= 0 && tempMapPosition.Y >= 0 && tempMapPosition.X < 1 && tempMapPosition.Y < 1)
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of age, capped at
                // 1.
                float tempAlphaTurbulence = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (tempAlphaTurbulence > 1) tempAlphaTurbulence = 1;
                byte* pMap = (byte*)description.TurbulenceMapImage;
                // resultX samples the byte map at pixel column x*Width and row y*Height. resultY
                // samples it with the two normalized coordinates swapped.
                float resultX = pMap[(int)(tempMapPosition.X * description.TurbulenceMapImageSize.Width) + (int)(tempMapPosition.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                float resultY = pMap[(int)(tempMapPosition.Y * description.TurbulenceMapImageSize.Width) + (int)(tempMapPosition.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                resultX /= 255f;
                resultY /= 255f;
                // Each map byte is scaled to -1..1, so 0 gives -1, 255 gives 1 and 128 gives about
                // 0.004. The result is then scaled by TurbulenceAffectPosition and the fade.
                tempMapPosition.X = resultX * 2 - 1;
                tempMapPosition.Y = resultY * 2 - 1;
                Vector2D.Multiply(in tempMapPosition, description.TurbulenceAffectPosition * tempAlphaTurbulence, out tempMapPosition);
                Vector2D.Add(in particle->RenderPosition, in tempMapPosition, out particle->RenderPosition);
                // Size turbulence reuses the X sample. RenderSizeX is clamped at zero so
                // turbulence cannot produce a negative size.
                float tempAffect = description.TurbulenceAffectSize * tempAlphaTurbulence;
                resultX = resultX * 2 - 1;
                resultX *= tempAffect;
                particle->RenderSizeX += resultX;
                if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Moves the particle into its next keyframe segment and sets per-second deltas so each
        /// flagged channel reaches the next keyframe's value, plus variance, when that segment
        /// ends. Returns false only when the last keyframe is reached and looping is off, there are
        /// fewer than two keyframes, or LifeTime is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // With Loopback, two or more keyframes and a positive LifeTime, the particle
                // restarts at keyframe 0 and age 0, so such a particle never dies through this
                // path.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 curKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            ParticlesFlags flags = curKeyFrame.UpdateFlags;
            // KeyFrameIndex now names the target keyframe, whose start time ProcessLifeTime checks
            // against.
            particle->KeyFrameIndex++;
            float invDeltaTime, tempVariance;

            ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the seconds left until the target keyframe starts. For example, LifeTime
            // 2, target start 0.5 and age 0 give 1 s, so ColorA going from 1 to 0 gets a
            // DeltaColorA of -1 per second.
            invDeltaTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Only channels flagged on the current keyframe interpolate; the others get a zero
            // delta and hold their value through the segment.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                tempVariance = 1.0f - random.NextFloat() * 2.0f;
                float nextColorR = nextKeyFrame.Color.R;
                particle->DeltaColorR = (nextColorR + nextKeyFrame.ColorVariance.R * tempVariance - particle->ColorR) * invDeltaTime;
            }
            else particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                tempVariance = 1.0f - random.NextFloat() * 2.0f;
                float nextColorG = nextKeyFrame.Color.G;
                particle->DeltaColorG = (nextColorG + nextKeyFrame.ColorVariance.G * tempVariance - particle->ColorG) * invDeltaTime;
            }
            else particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                tempVariance = 1.0f - random.NextFloat() * 2.0f;
                float nextColorB = nextKeyFrame.Color.B;
                particle->DeltaColorB = (nextColorB + nextKeyFrame.ColorVariance.B * tempVariance - particle->ColorB) * invDeltaTime;
            }
            else particle->DeltaColorB = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                tempVariance = 1.0f - random.NextFloat() * 2.0f;
                float nextColorA = nextKeyFrame.Color.A;
                particle->DeltaColorA = (nextColorA + nextKeyFrame.ColorVariance.A * tempVariance - particle->ColorA) * invDeltaTime;
            }
            else particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                tempVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * tempVariance - particle->SizeX) * invDeltaTime;
            }
            else particle->DeltaSizeX = 0;

            // One variance draw serves both branches: a flagged Frame channel gets a FrameSpeed
            // that lands on the target frame, and otherwise FrameSpeed is re-rolled from the
            // emitter.
            tempVariance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * tempVariance - particle->Frame) * invDeltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tempVariance;
            }

            return true;
        }
    }
}
