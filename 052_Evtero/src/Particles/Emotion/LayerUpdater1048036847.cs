/*
 * Advances one particle layer per frame and spawns new particles into it, keeping each particle as
 * a raw struct inside the layer's byte buffer. Update ages each live particle with ProcessLifeTime
 * and moves it with StepParticle; when the particle reaches a keyframe it calls NextKeyFrame,
 * which either sets new per-second rates or ends the particle. Each live particle is mirrored into
 * the birth layer's emitter context at the same index, and each ended particle adds a context to
 * the death layer, so those layers can emit from it. New particles come from burst counts and from
 * a time-interval emission rate for each emitter context; InitParticle builds them and
 * NextKeyFrame then sets their first rates.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048036847 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle. Update reads the layer's byte buffer as an array of this
        /// struct and writes new particles at index ParticlesCount up to Capacity, so the buffer
        /// must hold that many.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning emitter
        /// context. delta places the spawn point along the context's motion during the frame: 0
        /// uses its current Position and 1 its PrevPosition. The Delta fields are not written here;
        /// both callers run NextKeyFrame right after, which sets them.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D rand, p;
            ref var emitter = ref layer.Emitter;
            // 1 − 2r turns a draw r into a signed factor, in −1..1 if NextFloat returns 0..1; each
            // variance below is applied this way.
            float value = 1f - random.NextFloat() * 2.0f;
            // For example LifeTime 2 with variance 0.5 gives a lifetime between 1.5 and 2.5
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            // Index 0 with a zero clock; NextKeyFrame then moves the index to 1, so
            // ProcessLifeTime measures time toward the second keyframe.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D inprogress;
            // EmitPosition = Position + (PrevPosition − Position) × delta; with delta 0.7 the
            // spawn point sits 70% of the way back toward where the emitter was at the start of
            // the frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out inprogress);
            Vector2D.Multiply(in inprogress, delta, out inprogress);
            Vector2D.Add(in emitterContext.Position, in inprogress, out particle->EmitPosition);

            // The emitter function writes a local spawn offset into p; the jitter, emitter
            // position and origin terms below are added to it before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out p);

            rand.X = random.NextFloat();
            // Jitter of up to ± PositionVariance.X, drawn separately from the Y jitter.
            p.X += (rand.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;

            rand.Y = random.NextFloat();
            p.Y += (rand.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the particle's offset from EmitPosition, passed through the 2×2 matrix
            // with rows (A, B) and (C, D); physics later moves this offset, never EmitPosition.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            // Convert to screen-space
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction is the untransformed offset p shifted by DirectionOrigin, so it points
            // from −DirectionOrigin toward the spawn offset.
            p.X += emitter.DirectionOrigin.X;
            p.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left zero instead of being normalized, so such a particle gets no
            // speed-driven motion, only inherited velocity.
            if (p.X != 0.0f || p.Y != 0.0f)
                Vector2D.Normalize(in p, out p);

            // The same matrix as for Position, applied to the unit direction.
            particle->Direction.X = transform.A * p.X + transform.B * p.Y;
            particle->Direction.Y = transform.C * p.X + transform.D * p.Y;

            value = 1f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            value = 1f - random.NextFloat() * 2.0f;
            // Radial and tangential accelerations are stored per particle; StepParticle applies
            // them along and across the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Inherited velocity is added after the speed scaling, so SpeedInheritance 1 adds the
            // emitter context's Direction unchanged on top of the particle's own speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            value = 1f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Linear blend of keyframe 0 color with the context color: with ColorInheritance 0.25,
            // keyframe 1.0 and context 0.2 the result is 1.0 × 0.75 + 0.2 × 0.25 = 0.8, before
            // variance is added; G, B and A follow the same steps.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size inherits from the context in the same way as color, weighted by
            // SizeInheritance.
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
            // RenderSize mirrors Size at birth; StepParticle keeps the two equal, and the emitter
            // contexts copy the render fields.
            particle->RenderSizeX = particle->SizeX;

            value = 1f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * value;
            particle->RenderSizeY = particle->SizeY;

            value = 1f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

            value = 1f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

            value = 1f - random.NextFloat() * 2.0f;
            // NextKeyFrame overwrites this value with either a fresh roll from the emitter or a
            // rate aimed at a keyframe's Frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds. The update runs four phases in this order: age and step
        /// live particles, copy survivors into the birth layer's contexts, emit bursts, then emit
        /// by rate. The rate phase divides by the frame length through invTimeInSeconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1f / timeInSeconds;
            // Layer clock in seconds, handed to the physics context below.
            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so the particle pointer stays valid for the whole update.
            fixed (byte* bytes = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)bytes;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One context on the stack for each update, holding the layer time plus gravity
                // and wind already multiplied by scale; every StepParticle call below shares it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Update particles
                for (int n = 0; n < layer.ParticlesCount; ++n)
                {
                    // True while the particle has not reached the start time of its target
                    // keyframe; either way the clock has already been advanced by this frame.
                    if (ProcessLifeTime(&particles[n], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[n], timeInSeconds);
                    }
                    else
                    {
                        // The particle reached its target keyframe: NextKeyFrame either retargets
                        // it or, by returning false, ends it.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[n]))
                        {
                            // Death
                            birthLayer.RemoveEmitter(n);
                            // The death layer gets a context carrying the particle's final
                            // rendered state, with EmitParticleCount set to that layer's
                            // InitialParticleCount and the clock from an EmitProbability roll.
                            ref var emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[n].RenderPosition;
                            // PrevPosition equals Position, so particles spawned from this context
                            // start at that point whatever their delta.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[n].Direction;
                            emitterContext.Color.R = particles[n].ColorR;
                            emitterContext.Color.G = particles[n].ColorG;
                            emitterContext.Color.B = particles[n].ColorB;
                            emitterContext.Color.A = particles[n].ColorA;
                            emitterContext.Size.X = particles[n].RenderSizeX;
                            emitterContext.Size.Y = particles[n].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[n].LifeTime;
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

                            // Remove particle
                            --layer.ParticlesCount;
                            particles[n] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time so that the retry through
                            // ProcessLifeTime adds it once; a particle that passes several
                            // keyframes in one frame goes around here once per keyframe.
                            particles[n].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot n, which now holds either the moved particle or the same
                        // particle with its new target keyframe.
                        --n;
                        continue;
                    }

                    // Update emitter context
                    ref var emitterContextSelf = ref birthLayer.EmitterContexts[n];
                    emitterContextSelf.PrevPosition = emitterContextSelf.Position;
                    emitterContextSelf.Position = particles[n].RenderPosition;
                    emitterContextSelf.Direction = particles[n].Direction;
                    emitterContextSelf.Color.R = particles[n].ColorR;
                    emitterContextSelf.Color.G = particles[n].ColorG;
                    emitterContextSelf.Color.B = particles[n].ColorB;
                    emitterContextSelf.Color.A = particles[n].ColorA;
                    emitterContextSelf.Size.X = particles[n].RenderSizeX;
                    emitterContextSelf.Size.Y = particles[n].RenderSizeY;
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission stops at the smaller of the configured limit and the buffer capacity; a
                // negative ParticleLimit becomes a large value in the cast and is then clamped to
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Burst phase: each context spends its remaining EmitParticleCount at once, with
                // delta 0 so all spawn at its current Position; a count cut short by the limit
                // carries over to later frames.
                for (int n = 0; n < layer.EmittersCount; ++n)
                {
                    ref var emitterContext = ref emitterContexts[n];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);

                        // The return value is ignored here, so the particle is counted either way.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets a birth-layer context appended as it is appended,
                        // which keeps the index pairing used in the survivor loop.
                        ref var birthContext = ref birthLayer.AddEmitter();
                        birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthContext.PrevPosition = birthContext.Position;
                        birthContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthContext.EmitCount = 0;
                        birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // With EmitProbability 0.3, a draw of 0.2 starts the clock at 0 and a draw
                        // of 0.5 sets float.MinValue.
                        birthContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;
                // EmissionRate is an interval in seconds between particles, not a count per
                // second: the accumulator gains frame time and loses one EmissionRate per
                // particle.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int n = 0; n < layer.EmittersCount; ++n)
                    {
                        ref var emitterContext = ref emitterContexts[n];
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                            continue;
                        // Duration −1 means no limit; otherwise a context stops emitting once its
                        // age passes Duration seconds.
                        if (environment.Duration != -1 && emitterContext.ElapsedTime > environment.Duration)
                            continue;

                        // Unless the window is the full 0..1 range, emission is limited to
                        // StartEmitTimePercent..EndEmitTimePercent of the context's LifeTime; for
                        // LifeTime 2 and 0.25..0.5 that is ages 0.5 to 1.0 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Accumulator = carried remainder plus this frame. Example: EmitCount
                        // 0.02, frame 0.1 and rate 0.05 give 0.12, so two particles are made and
                        // 0.02 is carried.
                        float inprogress = emitterContext.EmitCount + timeInSeconds;
                        while (inprogress >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After the subtraction, inprogress is the time between this
                            // particle's birth and the end of the frame: 0.07 for the first
                            // particle above, then 0.02.
                            inprogress -= emissionRate;
                            // delta 0.07 / 0.1 = 0.7 places the first particle 70% of the way back
                            // toward PrevPosition, matching its earlier birth within the frame.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], inprogress * invTimeInSeconds);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its time since birth. If that time passes
                            // a keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, inprogress);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var birthContext = ref birthLayer.AddEmitter();
                                birthContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                // Steps the particle by its age, so particles born earlier in the
                                // frame have moved further; the context's PrevPosition is taken
                                // before this step and its Position after it.
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], inprogress);

                                birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                birthContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The carry is negative; with the numbers above it is 0.07 − 0.1 =
                                // −0.03.
                                birthContext.EmitCount = inprogress - timeInSeconds;
                                birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

                                ++layer.ParticlesCount;
                            }
                        }

                        // If the limit stopped emission, whole intervals are dropped so no backlog
                        // builds: 0.12 % 0.05 = 0.02.
                        if (inprogress >= emissionRate)
                            inprogress %= emissionRate;

                        emitterContext.EmitCount = inprogress;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's clock and returns true while the clock is below
        /// StartTimePercent × LifeTime of keyframe KeyFrameIndex. With LifeTime 2 and the target
        /// keyframe at 0.5, the particle stays on this segment until its clock reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Only gravity and wind are scaled; StepParticle uses the magnetic point, blend position
        /// and the other physics values unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit Euler steps: color, size, rotation
        /// and frame change at their stored per-second rates, then the summed acceleration updates
        /// Direction, and the updated Direction moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances by FrameSpeed, which NextKeyFrame may have set so that it reaches a
            // keyframe's Frame value.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Movement
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration need a direction away from EmitPosition, so a
            // particle sitting exactly on it gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalized;
                Vector2D.Normalize(in particle->Position, out normalized);

                // (y, −x) is the unit offset turned a quarter turn, so TangentialAccel pushes the
                // particle around its emit point while positive RadialAccel pushes it outward.
                Vector2D tangentialVelocity = new Vector2D(normalized.Y, -normalized.X);
                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;

                tangentialVelocity.X *= particle->TangentialAccel;
                tangentialVelocity.Y *= particle->TangentialAccel;

                acceleration.X = normalized.X + tangentialVelocity.X;
                acceleration.Y = normalized.Y + tangentialVelocity.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The pull toward MagneticPoint grows with the distance from the unblended position
            // EmitPosition + Position, scaled by MagneticForce.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magnetic, out acceleration);

            Vector2D airResistance;
            // Drag opposite to the current velocity, proportional to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // Velocity is updated before position, so this step's position change already uses the
            // new velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly and never enters Direction, so air resistance does
            // not act on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Convert to screen-space
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // phase is the fraction of lifetime lived times BlendAlphaMultiplier: a clock of 0.5 s
            // with LifeTime 2 and multiplier 1 gives 0.25, the Mix weight toward BlendPosition.
            float phase = (particle->ElapsedTime) / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, phase, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so that each flagged
        /// property reaches the new keyframe's value, plus variance, at that keyframe's start time.
        /// A false return leaves the particle untouched.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // At the last keyframe the particle dies, unless Loopback is set and it has a
            // lifetime. In that case its clock and keyframe index go back to 0 and it goes on from
            // keyframe 0 without being given a new lifetime.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate on this
            // segment; unflagged ones get a rate of 0 and hold their value.
            var flags = keyframe0.UpdateFlags;
            particle->KeyFrameIndex++;

            float inverse, rand, color, inproduct;
            ref var keyframe1 = ref keyframes[particle->KeyFrameIndex];
            // inverse = 1 / seconds until the target keyframe starts. Example: LifeTime 2, target
            // at 0.5 and clock 0.2 give 1 / (1.0 − 0.2) = 1.25.
            inverse = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                color = keyframe1.Color.R;
                // Rate = (target − current) × inverse; ColorR 1 moving toward a target of 0 with
                // inverse 1.25 gives −1.25 per second and reaches 0 when the clock hits 1.0.
                particle->DeltaColorR = (color + keyframe1.ColorVariance.R * rand - particle->ColorR) * inverse;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                color = keyframe1.Color.G;
                particle->DeltaColorG = (color + keyframe1.ColorVariance.G * rand - particle->ColorG) * inverse;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                color = keyframe1.Color.B;
                particle->DeltaColorB = (color + keyframe1.ColorVariance.B * rand - particle->ColorB) * inverse;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                color = keyframe1.Color.A;
                particle->DeltaColorA = (color + keyframe1.ColorVariance.A * rand - particle->ColorA) * inverse;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                inproduct = keyframe1.Size.X;
                particle->DeltaSizeX = (inproduct + keyframe1.SizeVariance.X * rand - particle->SizeX) * inverse;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                inproduct = keyframe1.Size.Y;
                particle->DeltaSizeY = (inproduct + keyframe1.SizeVariance.Y * rand - particle->SizeY) * inverse;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * rand - particle->Rotate) * inverse;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // One draw is made whether or not the Frame flag is set, and whichever branch runs
            // uses it.
            rand = 1f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * rand - particle->Frame) * inverse;
            }
            else
            {
                // Without the Frame flag, FrameSpeed is rolled again from the emitter at each
                // keyframe instead of aiming at a frame value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
