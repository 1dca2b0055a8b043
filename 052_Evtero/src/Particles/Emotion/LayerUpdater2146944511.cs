/*
 * Runs one particle layer each frame. It ages and moves the live particles held in the layer's raw
 * byte buffer, retires or loops them at their last keyframe, then emits new particles from the
 * layer's emitter contexts. Update drives all of this. InitParticle seeds a particle from the
 * emitter settings and keyframe 0, NextKeyFrame sets the per-second rates that carry it to the
 * next keyframe, ProcessLifeTime ages it and reports whether that keyframe is still ahead, and
 * StepParticle integrates colour, size and motion. Each live particle also feeds an emitter
 * context in the birth layer, and a particle that ends during the aging pass hands its final state
 * to a new context in the death layer.
 */
using System;
using System.Numerics;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// LayerUpdater for the Particle16236616 record layout; it links this layer to its birth and
    /// death layers through emitter contexts.
    /// </summary>
    public class LayerUpdater2146944511 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update reads layer.ParticlesData as a packed array
        /// of records of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Seeds one particle from the emitter settings, keyframe 0 and the emitting context. delta
        /// is the fraction of the frame, 0 to 1, by which the emission lies in the past: it places
        /// EmitPosition on the segment from the context's current position (0) back to its previous
        /// one (1). This sets only starting values and no Delta fields, so callers follow it with
        /// NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D position;
            Vector2D normalizedPosition;

            ref Emitter emitter = ref layer.Emitter;

            // Turns a NextFloat draw into a factor centred on zero (0.25 gives 0.5, 0.75 gives
            // -0.5), so base + variance * factor spreads a value on both sides of base; each
            // property below takes a fresh draw.
            float randomVariance = 1f - random.NextFloat() * 2f;

            // Life time
            {
                // Lifetime is in seconds, spread by up to LifeTimeVariance either way; keyframe
                // start times are fractions of it.
                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;

                // Index 0 with a zero clock; the caller's NextKeyFrame then moves the index to 1
                // and aims the particle at that keyframe.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // Position
            {
                // Interpolates the emission point back along the context's last move: with
                // Position (10, 0), PrevPosition (0, 0) and delta 0.25, d becomes (-2.5, 0) and
                // EmitPosition (7.5, 0).
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var d);
                Vector2D.Multiply(in d, delta, out d);

                Vector2D.Add(in emitterContext.Position, in d, out particle->EmitPosition);

                // The emitter function's shape offset is widened by a uniform jitter of up to
                // PositionVariance per axis and shifted by the emitter position relative to
                // origin. The jitter draws are kept in normalizedPosition because the colour mask
                // below samples at the same fractions, so the mask colour matches where the
                // particle fell inside the variance box.
                layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
                normalizedPosition.X = random.NextFloat();
                position.X += ((normalizedPosition.X * 2f) - 1f) * emitter.PositionVariance.X;
                position.X += emitter.EmitterPosition.X - origin.X;
                normalizedPosition.Y = random.NextFloat();
                position.Y += ((normalizedPosition.Y * 2f) - 1f) * emitter.PositionVariance.Y;
                position.Y += emitter.EmitterPosition.Y - origin.Y;

                // Only the local offset goes through the 2x2 transform (A, B / C, D); EmitPosition
                // stays untransformed, and RenderPosition starts as the sum of the two.
                particle->Position.X = transform.A * position.X + transform.B * position.Y;
                particle->Position.Y = transform.C * position.X + transform.D * position.Y;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            }

            // Direction
            {
                randomVariance = 1f - random.NextFloat() * 2f;
                // Angle is in degrees; the unit direction is rotated by the same 2x2 transform as
                // the position and then scaled to speed, so Direction holds a velocity, not a unit
                // vector.
                Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance), out var cos, out var sin);
                particle->Direction.X = transform.A * cos + transform.B * sin;
                particle->Direction.Y = transform.C * cos + transform.D * sin;

                randomVariance = 1f - random.NextFloat() * 2f;
                float speed = emitter.Speed + emitter.SpeedVariance * randomVariance;
                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;
            }

            // Acceleration
            {
                randomVariance = 1f - random.NextFloat() * 2f;
                // RadialAccel and TangentialAccel stay fixed for the particle's life; StepParticle
                // applies them along and across its offset from EmitPosition.
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;

                randomVariance = 1f - random.NextFloat() * 2f;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;
            }

            // Inheritance
            {
                // Adds SpeedInheritance times the parent context's velocity after the transform,
                // so the inherited part is not rotated.
                particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            }

            // Mask
            {
                // Picks the mask pixel at the jitter fractions scaled to the last pixel: with a
                // 64-pixel-wide mask and a fraction of 0.5, maskU is (int)(0.5 * 63) = 31. The
                // pixel is read row-major, maskV times Width plus maskU, as a packed 32-bit ARGB
                // value.
                int maskU = (int)(normalizedPosition.X * (emitter.ColorMaskImageSize.Width - 1));
                int maskV = (int)(normalizedPosition.Y * (emitter.ColorMaskImageSize.Height - 1));

                uint* mask = (uint*)emitter.ColorMaskImage;
                mask += maskU + maskV * emitter.ColorMaskImageSize.Width;

                Color color;
                color.Argb = *mask;

                ColorF colorF;
                // Each channel is scaled from 0..255 to 0..1; the factors are stored in the
                // ColorMask fields so NextKeyFrame scales later keyframe colours by the same mask.
                colorF.R = 1f / byte.MaxValue * color.R;
                colorF.G = 1f / byte.MaxValue * color.G;
                colorF.B = 1f / byte.MaxValue * color.B;
                colorF.A = 1f / byte.MaxValue * color.A;

                // Color
            {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    // Per channel: keyframe 0 colour times mask, blended with the parent colour by
                    // ColorInheritance (0 keeps the particle's own, 1 takes the parent's), then
                    // jittered. With R 1, mask 0.5, inheritance 0.25 and parent R 0.8, the value
                    // before jitter is 0.5 * 0.75 + 0.8 * 0.25 = 0.575. The G, B and A blocks
                    // repeat this.
                    particle->ColorR = layer.KeyFrames[0].Color.R;

                    particle->ColorMaskR = colorF.R;
                    particle->ColorR *= colorF.R;

                    particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;

                    particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomVariance;
                }

                {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    particle->ColorG = layer.KeyFrames[0].Color.G;

                    particle->ColorMaskG = colorF.G;
                    particle->ColorG *= colorF.G;

                    particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;

                    particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomVariance;
                }

                {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    particle->ColorB = layer.KeyFrames[0].Color.B;

                    particle->ColorMaskB = colorF.B;
                    particle->ColorB *= colorF.B;

                    particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;

                    particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomVariance;
                }

                {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    particle->ColorA = layer.KeyFrames[0].Color.A;

                    particle->ColorMaskA = colorF.A;
                    particle->ColorA *= colorF.A;

                    particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;

                    particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomVariance;
                }

                // Size
                {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    // Size follows the colour recipe without a mask, blending with the parent size
                    // by SizeInheritance; RenderSizeX starts equal to SizeX because StepParticle
                    // rebuilds the render size from it each step.
                    particle->SizeX = layer.KeyFrames[0].Size.X;

                    particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;

                    particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;
                    particle->RenderSizeX = particle->SizeX;
                }

                {
                    randomVariance = 1f - random.NextFloat() * 2f;

                    particle->SizeY = layer.KeyFrames[0].Size.Y;

                    particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;

                    particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomVariance;
                    particle->RenderSizeY = particle->SizeY;
                }

                // Rotating
                {
                    randomVariance = 1f - random.NextFloat() * 2f;
                    // Rotate and Frame start from keyframe 0 with their own variance, while
                    // FrameSpeed comes from the emitter; NextKeyFrame may replace FrameSpeed right
                    // after.
                    particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomVariance;
                }

                // Frame
                {
                    randomVariance = 1f - random.NextFloat() * 2f;
                    particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomVariance;
                }

                // Frame speed
                {
                    randomVariance = 1f - random.NextFloat() * 2f;
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
                }
            }
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds in three passes over one particle buffer:
        /// age and step or retire live particles, emit each context's pending burst, then emit over
        /// time at the layer's rate. Emission appends at index ParticlesCount and removal swaps the
        /// last particle into the hole, so live particles stay packed at the front.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 16 ms gives 0.016 s and a reciprocal of 62.5, which later turns leftover emission
            // time into the 0..1 delta that InitParticle expects.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsReciprocal = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pins the managed byte array for the whole update so the raw particle pointers stay
            // valid.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)particlesData;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per update into a single stack context shared
                // by every StepParticle call this frame.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                this.TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // The loop adjusts i itself: when a particle reaches its keyframe, i is
                // decremented so the slot is visited again, holding either the particle swapped in
                // or the same particle aimed at its next keyframe.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's target keyframe is still ahead; such a particle
                    // needs only a physics step.
                    if (this.ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        this.StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // NextKeyFrame returns false when the particle has no keyframe left and
                        // does not loop, so it dies.
                        if (!this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The birth-layer context at index i is the one this particle drives,
                            // so it is removed with the particle.
                            birthLayer.RemoveEmitter(i);

                            // The dying particle's final position, velocity, colour, size and
                            // lifetime seed a death-layer context with InitialParticleCount
                            // pending particles. Its ElapsedTime is 0 when the EmitProbability
                            // roll passes and float.MinValue otherwise; a negative clock is what
                            // the rate pass checks to skip a context.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position so the new context's first emissions
                            // are not spread along a path it never travelled.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last live particle is copied into slot i and the
                            // count shrinks, which is why the slot is revisited.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the revisit
                            // adds it again; without this the particle would age twice in one
                            // frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;

                        continue;
                    }

                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    // A surviving particle updates its birth-layer context in place; the old
                    // Position becomes PrevPosition so that context's emissions spread along this
                    // frame's movement.
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = particles[i].RenderPosition;
                    birthEmitterContext.Direction = particles[i].Direction;
                    birthEmitterContext.Color.R = particles[i].ColorR;
                    birthEmitterContext.Color.G = particles[i].ColorG;
                    birthEmitterContext.Color.B = particles[i].ColorB;
                    birthEmitterContext.Color.A = particles[i].ColorA;
                    birthEmitterContext.Size.X = particles[i].RenderSizeX;
                    birthEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Runs once per update, before either emission pass calls Emit through
                // InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The layer limit is capped at the buffer capacity, so emission never places more
                // than layer.Capacity particles.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst emission: a context's pending particles come out at once with delta 0,
                    // at its current position and without a physics step. This pass ignores the
                    // context's ElapsedTime, so the probability roll does not gate it; when the
                    // limit is hit, the rest stays pending for a later update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        this.InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        // Sets the new particle's rates toward keyframe 1; a birth-layer context
                        // is then appended for it in the same order as the particle.
                        this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0f;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        // Counts down the burst only for particles actually placed.
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the interval in seconds between particles, not a count
                // per second; zero or less turns rate emission off.
                float emitInterval = emitterEnvironment.EmissionRate;
                if (emitInterval > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // Duration -1 lets the context emit for as long as it runs; otherwise it
                        // stops once its clock passes Duration.
                        if (emitterEnvironment.Duration == -1f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is checked only when it is not the full 0..1 range. With
                            // LifeTime 4, start 0.25 and end 0.5, the context emits only between 1
                            // s and 2 s; outside it, continue skips the EmitCount update, so that
                            // time is not banked.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount banks time since the last emission. With interval 0.01,
                            // 0.004 banked and a 0.016 s frame, emitCount is 0.02: the first
                            // particle leaves 0.01, so it was emitted 0.625 of the frame ago and
                            // is placed that far back; the second leaves 0 and starts at the
                            // current position.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emitInterval && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitInterval;
                                this.InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * timeInSecondsReciprocal);
                                this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Ages and steps the new particle by its leftover time, so
                                // particles emitted in one frame are staggered rather than bunched.
                                // If that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // A particle that already passed keyframes within its leftover
                                // time is advanced with zero extra time, one keyframe at a time,
                                // until one is still ahead or none is left.
                                while (!kept && this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends here is not counted, so the next emission
                                // reuses its slot, and no death-layer context is made for it.
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the leftover step and Position
                                    // after it, so the child context spans the distance moved in
                                    // that time.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    this.StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);

                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    birthEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the particle limit stopped the loop: the backlog
                            // drops below one interval so a later update does not release a burst;
                            // with interval 0.01 and 0.035 banked, 0.005 is kept.
                            if (emitCount >= emitInterval)
                            {
                                emitCount %= emitInterval;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether the keyframe it is heading for, at KeyFrameIndex,
        /// is still ahead. With LifeTime 2 and a target StartTimePercent of 0.5, it returns true
        /// until ElapsedTime reaches 1 s; a time of zero only rechecks.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind component-wise by scale into the per-frame context, leaving the
        /// physics parameters unchanged.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit Euler steps: keyframe rates move
        /// colour, size, rotation and frame, then the forces build an acceleration that changes
        /// Direction before Direction moves Position. Position is the offset from EmitPosition;
        /// RenderPosition and the render sizes are rebuilt from it on each call before the blend,
        /// curve and turbulence offsets are added, so those offsets never feed back into the
        /// motion.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Render sizes restart from the integrated sizes so turbulence does not accumulate
            // across steps.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Acceleration (radial and tangential)
            if (particle->Position.X != 0f || particle->Position.Y != 0)
            {
                // Radial acceleration points along the offset from EmitPosition, tangential along
                // its perpendicular (y, -x); the enclosing check skips a zero offset, which has no
                // direction to normalize.
                Vector2D.Normalize(in particle->Position, out var normalizedPosition);

                var tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);

                normalizedPosition.X *= particle->RadialAccel;
                normalizedPosition.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = normalizedPosition.X + tangential.X;
                acceleration.Y = normalizedPosition.Y + tangential.Y;
            }

            // Acceleration (gravity)
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // Acceleration (magnetic)
            {
                Vector2D point;
                // Magnetic pull grows with distance: the vector from the particle's absolute
                // position to MagneticPoint, times MagneticForce.
                point.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                point.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

                Vector2D.Add(in acceleration, in point, out acceleration);
            }

            // Acceleration (air resistance)
            {
                Vector2D airResistance;
                // Air resistance opposes the current velocity in proportion to it.
                airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

                Vector2D.Add(in acceleration, in airResistance, out acceleration);
            }

            // Calculate Direction
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Calculate Position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind shifts the position directly instead of adding to Direction, so air resistance
            // never damps it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend position
            {
                // Both the blend and the curve are driven by the life fraction ElapsedTime /
                // LifeTime; the blend factor is that fraction times BlendAlphaMultiplier.
                float blendPositionFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
                Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPositionFactor, out particle->RenderPosition);
            }

            // Cubic bezier interpolation
            {
                float bezierTimePercent = particle->ElapsedTime / particle->LifeTime;
                // The curve point at the life fraction is added to the render position as an
                // offset.
                Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierTimePercent, out var bezierResult);
                Vector2D.Add(in particle->RenderPosition, in bezierResult, out particle->RenderPosition);
            }

            // Turbulence position
            {
                // Samples a byte map at the render position shifted by TurbulenceEvolution times
                // the layer clock, so the field drifts over time; negative coordinates are
                // mirrored to positive.
                int mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                int mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

                mapX = mapX < 0 ? -mapX : mapX;
                mapY = mapY < 0 ? -mapY : mapY;

                // Tiles the map with mirroring so it has no seams: even tiles read straight, odd
                // tiles reversed. With Width 100, 250 lands in tile 2 at 50; 130 lands in tile 1
                // at 30, which becomes 99 - 30 = 69.
                int imageOffsetX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
                int imageOffsetY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;

                mapX -= imageOffsetX * physicsEnvironment.TurbulenceMapImageSize.Width;
                mapY -= imageOffsetY * physicsEnvironment.TurbulenceMapImageSize.Height;
                mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (imageOffsetX & 1);
                mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (imageOffsetY & 1);

                // Turbulence ramps in linearly from nothing at birth to full strength at
                // TurbulenceFadeInTime seconds.
                float fadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

                if (fadeInFactor > 1f)
                {
                    fadeInFactor = 1f;
                }

                var turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
                turbulenceMap += mapX;

                Vector2D turbulenceValue;
                // X comes from row mapY and Y from the mirrored row Height - 1 - mapY in the same
                // column, so one single-channel map supplies both axes.
                turbulenceValue.X = turbulenceMap[mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
                turbulenceValue.Y = turbulenceMap[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];

                // Maps a byte from 0..255 to -1..1: 0 gives -1, 255 gives 1.
                Vector2D.Multiply(in turbulenceValue, 2f / byte.MaxValue, out turbulenceValue);
                Vector2D.Subtract(in turbulenceValue, 1, out turbulenceValue);

                Vector2D.Multiply(in turbulenceValue, physicsEnvironment.TurbulenceAffectPosition * fadeInFactor, out var v);
                Vector2D.Add(in particle->RenderPosition, in v, out particle->RenderPosition);
                float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * fadeInFactor;
                // Turbulence changes only the render size, clamped at zero so a strong negative
                // value cannot give a negative size.
                particle->RenderSizeX += turbulenceValue.X * turbulenceAffectSize;
                if (particle->RenderSizeX < 0f)
                {
                    particle->RenderSizeX = 0f;
                }

                particle->RenderSizeY += turbulenceValue.Y * turbulenceAffectSize;
                if (particle->RenderSizeY < 0f)
                {
                    particle->RenderSizeY = 0f;
                }
            }
        }

        /// <summary>
        /// Aims the particle at its next keyframe: the current keyframe's UpdateFlags pick which
        /// properties animate, and each picked one gets a per-second delta that reaches its
        /// jittered target when the next keyframe starts. Unflagged properties get a zero delta and
        /// hold their value. Returns false only when there is no next keyframe and the particle
        /// does not loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last keyframe the particle either dies (return false) or, with Loopback,
            // restarts at keyframe 0 with its clock reset. A particle with no lifetime dies even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs at least two keyframes, since after the reset index 1 is read as
                // the target.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = keyFrame2.UpdateFlags;

            particle->KeyFrameIndex++;

            float sum, randomVariance;

            ref KeyFrame2 nextKeyFrame2 = ref keyframes[particle->KeyFrameIndex];

            // sum is one over the seconds left until the next keyframe. With LifeTime 2, a target
            // StartTimePercent of 0.75 and ElapsedTime 0.5, 1 s remains and sum is 1; moving
            // ColorR from 0.2 to 0.8 then gives DeltaColorR 0.6 per second.
            sum = 1f / (nextKeyFrame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                // Target colours are scaled by the mask factors stored by InitParticle, so the
                // mask tint carries through every keyframe.
                float value = nextKeyFrame2.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((value + nextKeyFrame2.ColorVariance.R * randomVariance) - particle->ColorR) * sum;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                float value = nextKeyFrame2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((value + nextKeyFrame2.ColorVariance.G * randomVariance) - particle->ColorG) * sum;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                float value = nextKeyFrame2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((value + nextKeyFrame2.ColorVariance.B * randomVariance) - particle->ColorB) * sum;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                float value = nextKeyFrame2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((value + nextKeyFrame2.ColorVariance.A * randomVariance) - particle->ColorA) * sum;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX = ((nextKeyFrame2.Size.X + nextKeyFrame2.SizeVariance.X * randomVariance) - particle->SizeX) * sum;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeY = ((nextKeyFrame2.Size.Y + nextKeyFrame2.SizeVariance.Y * randomVariance) - particle->SizeY) * sum;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomVariance = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate = ((nextKeyFrame2.Rotate + nextKeyFrame2.RotateVariance * randomVariance) - particle->Rotate) * sum;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // One draw serves either branch: it jitters the target frame when Frame is flagged,
            // otherwise it re-rolls the emitter's frame speed for this segment.
            randomVariance = 1f - random.NextFloat() * 2f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With Frame flagged, FrameSpeed becomes the rate that reaches the target frame at
                // the next keyframe, replacing the emitter speed.
                particle->FrameSpeed = ((nextKeyFrame2.Frame + nextKeyFrame2.FrameVariance * randomVariance) - particle->Frame) * sum;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
            }

            return true;
        }
    }
}
