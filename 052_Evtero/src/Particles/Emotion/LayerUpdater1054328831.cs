/*
 * Advances one layer of particles each frame and spawns new ones. Each live particle also drives
 * an emitter context in the birth layer, and each particle that runs out of keyframes passes its
 * final state to a new context in the death layer. Update ages and moves the existing particles
 * first, then spawns bursts from this layer's emitter contexts, then spawns particles at a fixed
 * time interval inside each context's emit window. InitParticle sets a particle's randomized start
 * state, NextKeyFrame sets per-second deltas toward the next keyframe, ProcessLifeTime detects
 * when that keyframe is reached, and StepParticle applies the deltas and forces.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054328831 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; Update reinterprets layer.ParticlesData as an array of this
        /// struct, so the buffer layout and this value must agree.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle14139464);

        /// <summary>
        /// Fills a new particle from the emitter's settings and the spawning emitter context. delta
        /// is a fraction of the frame: 0 places the emit point at the context's current position
        /// and 1 at its previous one, so particles born earlier in a frame start further back along
        /// the context's path. Each random draw feeds one property, so reordering the draws changes
        /// every result for a given seed.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D uvRandom;
            Vector2D emitOffset;
            float speed;
            // 1 minus a value in [0,2] gives a random scale in [-1,1], centred on zero, so the
            // variance spreads both ways around the base value. The same form is used for every
            // variance in this method.
            float sclS = 1.0f - (random.NextFloat() * 2.0f);
            // Example: LifeTime 2, LifeTimeVariance 0.5 and sclS -0.4 give 1.8.
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * sclS);
            // Starts at keyframe 0 with no elapsed time; Update calls NextKeyFrame right after,
            // which moves it toward keyframe 1 and sets the deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D lerpPos = default;
            // Interpolates the emit point as Position + (PrevPosition - Position) * delta.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lerpPos);
            Vector2D.Multiply(in lerpPos, delta, out lerpPos);
            Vector2D.Add(in emitterContext.Position, in lerpPos, out particle->EmitPosition);

            // The emitter's shape function supplies the base offset; the variance and the
            // emitter's position relative to origin are added to it.
            emitter.Function.Function(random, emitter, out emitOffset);

            // The draw is kept in uvRandom because it also picks the colour-mask pixel below. For
            // example, uvRandom.X 0.75 moves the particle by +0.5 × PositionVariance.X and, with a
            // 100-pixel-wide mask, samples column (int)(0.75 × 99) = 74.
            uvRandom.X = random.NextFloat();
            emitOffset.X += ((uvRandom.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            emitOffset.X += emitter.EmitterPosition.X - origin.X;
            uvRandom.Y = random.NextFloat();
            emitOffset.Y += ((uvRandom.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            emitOffset.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied, so the offset is rotated, scaled or
            // skewed but not translated; Position stays relative to EmitPosition, and
            // RenderPosition is their sum.
            particle->Position.X = transform.A * emitOffset.X + transform.B * emitOffset.Y;
            particle->Position.Y = transform.C * emitOffset.X + transform.D * emitOffset.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            float cosA, sinA;
            // Angle and AngleVariance are in degrees; the unit vector is turned by the same 2x2
            // transform as the offset.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * sclS)), out cosA, out sinA);
            particle->Direction.X = transform.A * cosA + transform.B * sinA;
            particle->Direction.Y = transform.C * cosA + transform.D * sinA;

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            speed = emitter.Speed + (emitter.SpeedVariance * sclS);
            // From here on Direction holds a velocity, not a unit vector.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * sclS);

            // The parent context's direction is added untransformed, scaled by SpeedInheritance; a
            // value of 0 ignores the parent's motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Selects pixel (uv, uh) of the mask, which is read as rows of Width 32-bit ARGB
            // values, so ColorMaskImage must hold at least Width × Height of them.
            int uv = (int)(uvRandom.X * (emitter.ColorMaskImageSize.Width - 1));
            int uh = (int)(uvRandom.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* uvc = (uint*)emitter.ColorMaskImage;
            uvc += uv + (uh * emitter.ColorMaskImageSize.Width);
            Color uvcc;
            uvcc.Argb = *uvc;
            ColorF uvcf;
            // Each channel is scaled from 0–255 to 0–1.
            uvcf.R = uvcc.R * (1.0f / 255.0f);
            uvcf.G = uvcc.G * (1.0f / 255.0f);
            uvcf.B = uvcc.B * (1.0f / 255.0f);
            uvcf.A = uvcc.A * (1.0f / 255.0f);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            // The start colour is keyframe 0's colour times the mask, blended with the parent
            // context's colour by ColorInheritance, then varied. Example: Color.R 1, mask 0.5,
            // ColorInheritance 0.25, parent R 0.8 and sclS 0 give 0.5 × 0.75 + 0.8 × 0.25 = 0.575.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The mask is kept so that NextKeyFrame scales each later keyframe colour by the same
            // pixel.
            particle->ColorMaskR = uvcf.R;
            particle->ColorR *= uvcf.R;
            particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += (emitter.KeyFrames[0].ColorVariance.R * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = uvcf.G;
            particle->ColorG *= uvcf.G;
            particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += (emitter.KeyFrames[0].ColorVariance.G * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = uvcf.B;
            particle->ColorB *= uvcf.B;
            particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += (emitter.KeyFrames[0].ColorVariance.B * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = uvcf.A;
            particle->ColorA *= uvcf.A;
            particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += (emitter.KeyFrames[0].ColorVariance.A * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            // Size follows the colour pattern without the mask; RenderSizeX starts equal to SizeX
            // and StepParticle keeps the two equal.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += (emitter.KeyFrames[0].SizeVariance.X * sclS);
            particle->RenderSizeX = particle->SizeX;

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->Rotate = emitter.KeyFrames[0].Rotate + (emitter.KeyFrames[0].RotateVariance * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            // Frame starts from keyframe 0 while FrameSpeed comes from the emitter; NextKeyFrame
            // may replace FrameSpeed straight away.
            particle->Frame = emitter.KeyFrames[0].Frame + (emitter.KeyFrames[0].FrameVariance * sclS);

            sclS = 1.0f - (random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * sclS);
        }

        /// <summary>
        /// Runs three passes in order: age and move existing particles, burst spawning, then
        /// interval spawning. frameTime is treated as milliseconds and converted to seconds by the
        /// 0.001 factor.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Holds 1 / timeInSeconds; multiplying a leftover time by it gives the fraction of the
            // frame that is passed to InitParticle.
            float timeInMilliseconds = 1.0f / timeInSeconds;

            // Pinning keeps the byte array from moving, so the particle pointers are valid only
            // inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesData;

                // birthLayer's contexts are paired with this layer's particles by index: particle
                // x drives context x, which is why removing a particle also removes emitter x from
                // birthLayer.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                Emitter emitter = layer.Emitter;

                // particle life-cycle processing
                for (int x = 0; x < layer.ParticlesCount; x++)
                {
                    // Returns false once the particle's elapsed time reaches its current
                    // keyframe's start time; the particle is then not stepped in this pass.
                    if (ProcessLifeTime(&particles[x], emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, &particles[x], timeInSeconds);
                    }
                    else
                    {
                        // With no further keyframe the particle dies, and its final state seeds a
                        // new context in deathLayer.
                        if (!NextKeyFrame(random, emitter, &particles[x]))
                        {
                            birthLayer.RemoveEmitter(x);

                            ref EmitterContext newEmitterContext = ref deathLayer.AddEmitter();
                            newEmitterContext.Position = particles[x].RenderPosition;
                            newEmitterContext.PrevPosition = newEmitterContext.Position;
                            newEmitterContext.Direction = particles[x].Direction;
                            newEmitterContext.Color.R = particles[x].ColorR;
                            newEmitterContext.Color.G = particles[x].ColorG;
                            newEmitterContext.Color.B = particles[x].ColorB;
                            newEmitterContext.Color.A = particles[x].ColorA;
                            newEmitterContext.Size.X = particles[x].SizeX;
                            // The death context gets its emitter's full burst count, which that
                            // layer's burst pass emits.
                            newEmitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            newEmitterContext.EmitCount = 0.0f;
                            newEmitterContext.LifeTime = particles[x].LifeTime;
                            // With probability EmitProbability the context starts at elapsed time
                            // 0 and can emit by rate. Otherwise float.MinValue keeps its elapsed
                            // time below any start time built from non-negative percentages and
                            // lifetime, which leaves it only its burst.
                            newEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot x, so particle order
                            // is not kept; when x is the last slot it copies onto itself.
                            layer.ParticlesCount--;
                            particles[x] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The keyframe advanced, so this pass's time is undone; the retry of
                            // slot x (via x-- below) then adds it once, against the next
                            // keyframe's boundary. Example: a 2 s life with boundary 0.5 (1.0 s),
                            // elapsed 0.98 and a 0.033 s step gives 1.013, so the keyframe
                            // advances and elapsed returns to 0.98 before the retry.
                            particles[x].ElapsedTime -= timeInSeconds;
                        }

                        // Re-processes slot x, which now holds either the swapped-in particle that
                        // has not been processed this frame or the same particle with its new
                        // keyframe.
                        x--;
                        continue;
                    }

                    // Moves the paired child context along with the particle; its previous
                    // position is kept so child particles spawned by rate can be spread along the
                    // motion.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[x];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[x].RenderPosition;
                    emitterContext.Direction = particles[x].Direction;
                    emitterContext.Color.R = particles[x].ColorR;
                    emitterContext.Color.G = particles[x].ColorG;
                    emitterContext.Color.B = particles[x].ColorB;
                    emitterContext.Color.A = particles[x].ColorA;
                    emitterContext.Size.X = particles[x].SizeX;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Capped by Capacity so ParticlesCount, the write index for new particles, stays
                // within the layer's capacity.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // new particle creation process
                for (int x = 0; x < layer.EmittersCount; x++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[x];
                    // Burst: the context's remaining count is spent as far as the limit allows,
                    // and anything left stays for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 makes burst particles start exactly at the context's
                        // current position.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // The return value is ignored here; the call sets the deltas toward
                        // keyframe 1.
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        // Each new particle gets its own child context in birthLayer at the
                        // matching index, set from its start state.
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
                        newEmitterContext.EmitCount = 0.0f;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate works as seconds per particle: EmitCount accumulates time, and each
                // spawn consumes one EmissionRate.
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    // new particle creation process as per-second
                    for (int x = 0; x < layer.EmittersCount; x++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[x];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;

                        // A Duration of -1 means no time limit; otherwise rate emission stops once
                        // the context's elapsed time passes Duration.
                        if (emitter.Duration == -1 || elapsedTime <= emitter.Duration)
                        {
                            // The emit window is given as fractions of the context's LifeTime.
                            float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime)
                            {
                                // Example: EmissionRate 0.01, EmitCount 0.005 and a 0.016 s frame
                                // give 0.021. Two particles spawn, leaving 0.011 and then 0.001;
                                // the value after each subtraction is that particle's age within
                                // the frame.
                                float emitCount = emitterContext.EmitCount + timeInSeconds;
                                while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionRate;
                                    // emitCount × timeInMilliseconds is that age as a fraction of
                                    // the frame (0.011 / 0.016 ≈ 0.69), which places the particle
                                    // that far back toward PrevPosition.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * timeInMilliseconds);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // Ages the particle by its share of the frame. A particle that
                                    // already passes its first keyframe boundary is not counted,
                                    // and its slot is reused by the next spawn.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                                        // PrevPosition is taken before the catch-up step and
                                        // Position after it, so the child context covers the
                                        // particle's movement.
                                        newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                        newEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
                                        newEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // Offsets the child's accumulator by one frame, so its
                                        // next rate pass, adding the same timeInSeconds, brings it
                                        // to this particle's age.
                                        newEmitterContext.EmitCount = emitCount - timeInSeconds;
                                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                                        layer.ParticlesCount++;
                                    }
                                }

                                // Reached only when the particle limit stopped the loop; the
                                // modulo drops whole missed intervals instead of spawning them
                                // later. Example: 0.035 % 0.01 = 0.005.
                                if (emitCount >= emissionRate)
                                {
                                    emitCount %= emissionRate;
                                }

                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and reports whether it is still before the start
        /// time of the keyframe at KeyFrameIndex, which is the keyframe it heads toward once
        /// NextKeyFrame has advanced the index.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds in this order: linear deltas set by NextKeyFrame,
        /// then forces added to the velocity in Direction, then position from the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds)
        {
            // color and size update
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += (timeInSeconds * particle->FrameSpeed);

            // position update process
            Vector2D amt = Vector2D.Zero;

            // Radial and tangential acceleration use the direction from the emit point; a particle
            // exactly at that point has no such direction and gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D posDt = default;
                Vector2D.Normalize(in particle->Position, out posDt);

                // The tangent is the radial unit vector turned a quarter turn, (y, -x).
                Vector2D tangent = new Vector2D(posDt.Y, -posDt.X);
                posDt.X *= particle->RadialAccel;
                posDt.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                amt.X = posDt.X + tangent.X;
                amt.Y = posDt.Y + tangent.Y;
            }

            amt.X += description.Gravity.X;
            amt.Y += description.Gravity.Y;

            Vector2D mdt;
            // The pull toward MagneticPoint grows with the distance from it, measured from the
            // particle's absolute position (emit point plus offset).
            mdt.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            mdt.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in amt, in mdt, out amt);

            Vector2D ahat;
            // Drag opposes the current velocity in proportion to it.
            ahat.X = -particle->Direction.X * description.AirResistance;
            ahat.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in amt, in ahat, out amt);

            // Velocity is updated before position, so this step's acceleration already moves the
            // particle in this same step.
            particle->Direction.X += amt.X * timeInSeconds;
            particle->Direction.Y += amt.Y * timeInSeconds;

            // The exponent is the step length in whole milliseconds, truncated: a 16.7 ms step
            // gives 16.
            float viscosityPerFrame = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosityPerFrame;
            particle->Direction.Y *= viscosityPerFrame;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is never stored in Direction, so viscosity and
            // drag do not act on it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position each step, so the blend
            // below does not compound across steps.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend amount grows with the particle's age fraction; for example, half its
            // lifetime with a multiplier of 0.4 gives 0.2.
            float amtBlend = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, amtBlend, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas that reach that
        /// keyframe's values when ProcessLifeTime's boundary is hit; returns false when there is no
        /// next keyframe.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Emitter emitter, Particle14139464* particle)
        {
            // Stepping from the last keyframe either fails or, with Loopback, starts again at
            // index 0 with elapsed time reset. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            float amt, amtEnd;
            // newKfd is the keyframe being left and supplies the flags that choose which
            // properties change; oldKfd, read after the increment, is the target whose values and
            // start time are used.
            ref KeyFrame2 newKfd = ref emitter.KeyFrames[particle->KeyFrameIndex];

            ParticlesFlags flags = newKfd.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 oldKfd = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // initialize.
            amt = 1.0f / ((oldKfd.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

            float amtS;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                // Target colours are scaled by the particle's mask, matching how InitParticle
                // built the start colour.
                amtEnd = oldKfd.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((amtEnd + (oldKfd.ColorVariance.R * amtS)) - particle->ColorR) * amt;
            }
            else
            {
                // An unflagged property stays constant until a later keyframe flags it.
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                amtEnd = oldKfd.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((amtEnd + (oldKfd.ColorVariance.G * amtS)) - particle->ColorG) * amt;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                amtEnd = oldKfd.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((amtEnd + (oldKfd.ColorVariance.B * amtS)) - particle->ColorB) * amt;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                amtEnd = oldKfd.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((amtEnd + (oldKfd.ColorVariance.A * amtS)) - particle->ColorA) * amt;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((oldKfd.Size.X + (oldKfd.SizeVariance.X * amtS)) - particle->SizeX) * amt;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                amtS = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaRotate = ((oldKfd.Rotate + (oldKfd.RotateVariance * amtS)) - particle->Rotate) * amt;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw is made whether or not Frame is flagged, so the random sequence does not
            // depend on the flag.
            amtS = 1.0f - (random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // When Frame is flagged, FrameSpeed becomes the rate that reaches the target
                // frame; otherwise a fresh speed is drawn from the emitter settings.
                particle->FrameSpeed = ((oldKfd.Frame + (oldKfd.FrameVariance * amtS)) - particle->Frame) * amt;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * amtS);
            }

            return true;
        }
    }
}
