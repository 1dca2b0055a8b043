/*
 * Advances one particle layer each frame, keeping particles as unmanaged Particle13877320 records
 * in the layer's byte buffer. Update first ages every live particle. ProcessLifeTime adds the
 * elapsed time, and StepParticle interpolates color, size and frame and runs the physics. Once a
 * particle reaches its target keyframe, NextKeyFrame aims it at the following one; with no
 * keyframe left, the particle seeds an emitter context in the death layer and is swap-removed.
 * Update then fills free slots through InitParticle and NextKeyFrame, first with each context's
 * pending burst and then at the emission rate. Every method draws from the same XorshiftRandom, so
 * the order and count of draws decide every generated value.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Holds no fields; everything it changes lives in the Layer passed to Update, in its particle
    /// buffer and emitter contexts, and in its death layer.
    /// </summary>
    public class LayerUpdater1070843902 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle13877320, the record layout that Update reads
        /// layer.ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a fresh particle for one emitter context. delta is the fraction of this frame's
        /// emitter movement to step back along, where 0 is the current Position and 1 is
        /// PrevPosition. The particle is left at KeyFrameIndex 0 with no per-second deltas, so
        /// callers run NextKeyFrame before any StepParticle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D temp;
            // Maps a 0..1 draw to a factor from +1 down to -1, so each value below is its base
            // plus or minus up to its variance; the same pattern repeats for every varied
            // property.
            var preTeleport = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * preTeleport;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D origPos = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so particles emitted
            // earlier in the frame sit further back along the emitter's path; with delta 0.625 the
            // particle sits 62.5% of the way back toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out origPos);
            Vector2D.Multiply(in origPos, delta, out origPos);
            Vector2D.Add(in emitterContext.Position, in origPos, out particle->EmitPosition);

            Vector2D position;
            // The emitter's shape function supplies the base offset, which is then jittered and
            // shifted by the emitter's position relative to origin.
            emitter.Function.Function(random, emitter, out position);

            // temp.X and temp.Y are kept because the same draws later choose the color-mask pixel,
            // tying the mask color to where in the variance box the particle spawned.
            temp.X = random.NextFloat();
            position.X += ((temp.X * 2) - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            position.Y += ((temp.Y * 2) - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part (A, B, C, D) of transform is applied, with no translation, because
            // Position is an offset from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            preTeleport = 1f - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees; the resulting unit direction goes through
            // the same 2x2 transform as the position and is then scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * preTeleport), out float adx, out float ady);
            particle->Direction.X = transform.A * adx + transform.B * ady;
            particle->Direction.Y = transform.C * adx + transform.D * ady;

            preTeleport = 1f - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * preTeleport;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * preTeleport;

            // Adds the emitter context's own velocity scaled by SpeedInheritance; this comes after
            // the speed scaling, so the inherited part is not multiplied by speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Picks a pixel from the jitter draws: a 64x32 mask with temp 0.5 and 0.25 gives x =
            // (int)(0.5*63) = 31 and y = (int)(0.25*31) = 7.
            var maskPositionX = (int)(temp.X * (emitter.ColorMaskImageSize.Width - 1));
            var maskPositionY = (int)(temp.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as row-major 32-bit ARGB values, so that pixel is element 31 + 7*64
            // = 479; its channels are then scaled from 0..255 to 0..1.
            var maskColorIndex = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            maskColorIndex += maskPositionX + maskPositionY * emitter.ColorMaskImageSize.Width;
            var maskColor = new Color { Argb = *maskColorIndex };
            var maskColorF = new ColorF
            {
                R = maskColor.R * (1f / 255f),
                G = maskColor.G * (1f / 255f),
                B = maskColor.B * (1f / 255f),
                A = maskColor.A * (1f / 255f)
            };

            preTeleport = 1f - random.NextFloat() * 2;
            // Each channel is keyframe 0's color times the mask, blended toward the context's
            // color by ColorInheritance, plus variance. The mask factor is stored so NextKeyFrame
            // scales later keyframe targets the same way.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColorF.R;
            particle->ColorR *= maskColorF.R;
            // With mask 0.5, keyframe R 1.0, context R 0.2 and inheritance 0.25, this gives
            // 0.5*0.75 + 0.2*0.25 = 0.425 before variance.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            // Size blends toward the context's size by SizeInheritance as color does, but with no
            // mask; RenderSizeX starts equal and is changed later only by turbulence.
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * preTeleport;
            particle->RenderSizeX = particle->SizeX;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * preTeleport;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, while all particle times are in seconds. oneSecond
            // converts leftover emission time into the 0..1 fraction that InitParticle expects.
            var updateTime = frameTime * 0.001f;
            float oneSecond = 1f / updateTime;

            // Pins ParticlesData so the raw Particle13877320 pointers stay valid for the whole
            // update.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle13877320*)data;
                var deathLayer = layer.DeathLayer;
                var description = layer.Emitter;
                float teleportSeconds;
                uint particleLimit;

                // Ages live particles. The i-- at the bottom re-runs the same index, either for
                // the particle swapped into the slot or for a particle now aimed at a new
                // keyframe. The index therefore advances only through the continue after
                // StepParticle.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not yet reached its target keyframe's start
                    // time, so it simply advances by the frame.
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, updateTime))
                    {
                        StepParticle(description, &particles[i], updateTime);
                        continue;
                    }
                    // NextKeyFrame returns false when the particle has no keyframe left, and the
                    // particle dies.
                    if (!NextKeyFrame(random, description, &particles[i]))
                    {
                        ref var emit = ref deathLayer.AddEmitter();

                        // The dying particle's state seeds a new emitter context in the death
                        // layer and is copied before the slot is overwritten below. PrevPosition
                        // equals Position, so that context's first emissions are not spread along
                        // a path.
                        emit.Position = particles[i].RenderPosition;
                        emit.PrevPosition = emit.Position;
                        emit.Direction = particles[i].Direction;
                        emit.Color.R = particles[i].ColorR;
                        emit.Color.G = particles[i].ColorG;
                        emit.Color.B = particles[i].ColorB;
                        emit.Color.A = particles[i].ColorA;
                        emit.Size.X = particles[i].SizeX;
                        // The burst count comes from the death layer's emitter. EmitCount 0 starts
                        // the context's rate accumulator empty, and the particle's LifeTime scales
                        // the context's start/end emission window.
                        emit.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                        emit.EmitCount = 0;
                        emit.LifeTime = particles[i].LifeTime;
                        // With probability EmitProbability the context starts at time 0. Otherwise
                        // it starts at float.MinValue, which under a window test like the one in
                        // this Update stays below an ordinary emitTimeStart, keeping the context
                        // out of rate emission.
                        emit.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0 : float.MinValue;

                        // Swap-remove: the last particle moves into slot i, which keeps the live
                        // range contiguous but does not keep particle order.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes ProcessLifeTime's addition, because the re-run of this index adds
                        // updateTime again against the new keyframe target.
                        particles[i].ElapsedTime -= updateTime;
                    }
                    i--;
                }

                var emitsContexts = layer.EmitterContexts;
                // The effective cap is the smaller of the emitter's ParticleLimit and the buffer's
                // Capacity.
                particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // emit the attached particle
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitsContext = ref emitsContexts[i];
                    // Releases each context's pending burst, such as a death emitter's
                    // InitialParticleCount, as far as the cap allows. Delta 0 puts these particles
                    // at the context's current Position, and they start at age zero with no step.
                    // Any unspent count stays for later frames.
                    while (emitsContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, ref emitsContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitsContext.EmitParticleCount--;
                    }
                }

                // emit the particles
                teleportSeconds = description.EmissionRate;
                // EmissionRate is used as seconds between particles; a value of 0 or less turns
                // rate emission off.
                if (teleportSeconds > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitsContext = ref emitsContexts[i];
                        float delta;

                        // Each context's clock advances every frame, even outside its emission
                        // window.
                        emitsContext.ElapsedTime += updateTime;

                        // A Duration of -1 means emission has no time limit; otherwise emission
                        // stops once the context is older than Duration seconds.
                        if (description.Duration == -1 || emitsContext.ElapsedTime <= description.Duration)
                        {
                            // Emission is active only between the start and end percentages of
                            // this context's lifetime; for example, 0.2 and 0.8 of a 5 s life give
                            // 1 s to 4 s.
                            float emitTimeStart = description.StartEmitTimePercent * emitsContext.LifeTime;
                            float emitTimeEnd = description.EndEmitTimePercent * emitsContext.LifeTime;

                            if (emitsContext.ElapsedTime >= emitTimeStart && emitsContext.ElapsedTime < emitTimeEnd)
                            {
                                // EmitCount carries unspent time from earlier frames. With
                                // interval 0.01, carry 0.004 and a 16 ms frame, delta is 0.020 and
                                // two particles are emitted.
                                delta = emitsContext.EmitCount + updateTime;
                                while (delta >= teleportSeconds && layer.ParticlesCount < particleLimit)
                                {
                                    delta -= teleportSeconds;

                                    // delta is how long ago this particle was due, and
                                    // delta*oneSecond turns it into a frame fraction. In the
                                    // example the first particle gets 0.010*62.5 = 0.625 and the
                                    // second gets 0.
                                    InitParticle(random, description, ref emitsContext, origin, transform, &particles[layer.ParticlesCount], delta * oneSecond);
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                                    // The new particle is aged by delta and stepped. It is kept
                                    // only if it has not already reached its target keyframe;
                                    // otherwise the next spawn reuses its slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, delta))
                                    {
                                        StepParticle(description, &particles[layer.ParticlesCount], delta);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the cap stopped the loop. The backlog is cut
                                // to under one interval (0.035 becomes 0.005 with interval 0.01),
                                // so later frames do not emit the whole backlog at once.
                                if (delta >= teleportSeconds)
                                {
                                    delta %= teleportSeconds;
                                }
                                // Stores the leftover time, now under one interval, for the next
                                // frame.
                                emitsContext.EmitCount = delta;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start of
        /// KeyFrames[KeyFrameIndex]. Because NextKeyFrame has already advanced KeyFrameIndex, that
        /// is the keyframe being interpolated toward.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. It first interpolates color, size and frame
        /// linearly along the keyframes, then integrates velocity and position. Last, it applies
        /// render-only effects (blend and turbulence) to RenderPosition and RenderSizeX.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
        {
            // The deltas are per-second rates set by NextKeyFrame, so each value lands on its
            // keyframe target at that keyframe's start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D accelerationRadial = default;
            Vector2D accelerationMagnetic;
            Vector2D accelerationResistance;

            // Process Radial, Tangential Accel
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along the particle's offset from its emit position;
                // tangential acceleration points along that direction rotated by -90 degrees (y,
                // -x). A zero offset is skipped because it has no direction.
                Vector2D.Normalize(in particle->Position, out accelerationRadial);
                var normTemp = new Vector2D(accelerationRadial.Y, -accelerationRadial.X);
                accelerationRadial.X *= particle->RadialAccel;
                accelerationRadial.Y *= particle->RadialAccel;
                normTemp.X *= particle->TangentialAccel;
                normTemp.Y *= particle->TangentialAccel;
                acceleration.X = accelerationRadial.X + normTemp.X;
                acceleration.Y = accelerationRadial.Y + normTemp.Y;
            }

            // Process Gravity
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Process Magnetic
            accelerationMagnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
                * description.MagneticForce;
            accelerationMagnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
                * description.MagneticForce;
            // The magnetic pull toward MagneticPoint grows linearly with the distance from the
            // particle's unblended position (EmitPosition + Position).
            Vector2D.Add(in acceleration, in accelerationMagnetic, out acceleration);

            // Process Air Resistance
            accelerationResistance.X = -particle->Direction.X * description.AirResistance;
            accelerationResistance.Y = -particle->Direction.Y * description.AirResistance;
            // Air resistance opposes the current velocity in proportion to its size.
            Vector2D.Add(in acceleration, in accelerationResistance, out acceleration);

            // Explicit Euler step: velocity gains acceleration times dt before the position uses
            // the new velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // Viscosity damps velocity once per whole millisecond, so 0.99 over 16 ms scales it by
            // 0.99^16, about 0.85. The exponent is truncated, so 16.9 ms also counts as 16.
            var friction = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= friction;
            particle->Direction.Y *= friction;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is not stored in Direction, so viscosity and
            // air resistance do not act on it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position every step, so the blend and
            // turbulence offsets below do not accumulate between steps.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight for mixing toward BlendPosition grows with age fraction; halfway through
            // life with BlendAlphaMultiplier 0.4 it is 0.2.
            float blendSpeed = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendSpeed, out particle->RenderPosition);

            Vector2D temp;
            // Normalizes the render position into TurbulenceArea; area X 100, Width 200 and
            // position X 150 give 0.25. Turbulence applies only inside [0,1) on both axes.
            temp.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            temp.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (temp.X >= 0 && temp.Y >= 0 && temp.X < 1 && temp.Y < 1)
            {
                // Turbulence strength ramps from 0 to full over TurbulenceFadeInTime seconds of
                // particle age and then stays capped at 1.
                float fade = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (fade > 1f) fade = 1f;
                var pixels = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
                // The map holds one byte per pixel, row-major with stride Width; colorX is the
                // sample at (x, y).
                float colorX = (int)pixels[(int)(temp.X * description.TurbulenceMapImageSize.Width)
                                            + (int)(temp.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // colorY swaps the coordinates, taking the column from temp.Y and the row from
                // temp.X, so one map yields a second, different offset.
                float colorY = (int)pixels[(int)(temp.Y * description.TurbulenceMapImageSize.Width) +
                    (int)(temp.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                colorX *= 1f / 255f;
                colorY *= 1f / 255f;
                // Byte values 0..255 map to offsets from -1 to +1, which are then scaled by
                // TurbulenceAffectPosition and the fade.
                temp.X = colorX * 2 - 1;
                temp.Y = colorY * 2 - 1;
                Vector2D.Multiply(in temp, description.TurbulenceAffectPosition * fade, out temp);
                Vector2D.Add(in particle->RenderPosition, in temp, out particle->RenderPosition);
                float sizeModd = description.TurbulenceAffectSize * fade;
                // Size turbulence reuses colorX's offset and is clamped so the render size never
                // goes negative.
                particle->RenderSizeX += ((colorX * 2 - 1) * sizeModd);
                if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Aims the particle at its next keyframe. It reads the flags of the keyframe being left,
        /// advances KeyFrameIndex, and sets per-second deltas that reach the next keyframe's values
        /// exactly at its start time. It returns false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle)
        {
            ParticlesFlags flags;

            // On the last keyframe the particle either dies (false) or restarts its keyframe cycle
            // from time zero. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyFrameCurr = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties interpolate over the
            // coming span.
            flags = keyFrameCurr.UpdateFlags;
            particle->KeyFrameIndex++;

            {
                ref var keyFrameNext = ref emitter.KeyFrames[particle->KeyFrameIndex];
                // winv is 1 divided by the seconds left until the next keyframe. LifeTime 2,
                // StartTimePercent 0.5 and age 0.2 give 1/0.8 = 1.25, so ColorR going from 0.2 to
                // 1.0 changes by 1.0 per second.
                float winv = 1.0f / (keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
                float randtor;
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    // Targets are scaled by the mask color stored at spawn, matching how keyframe
                    // 0's color was scaled.
                    var temp = keyFrameNext.Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (temp + keyFrameNext.ColorVariance.R * randtor - particle->ColorR) * winv;
                }
                else
                {
                    // With the flag clear, the channel holds its current value until the next
                    // keyframe.
                    particle->DeltaColorR = 0;
                }
                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (temp + keyFrameNext.ColorVariance.G * randtor - particle->ColorG) * winv;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }
                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = (temp + keyFrameNext.ColorVariance.B * randtor - particle->ColorB) * winv;
                }
                else
                {
                    particle->DeltaColorB = 0;
                }
                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = (temp + keyFrameNext.ColorVariance.A * randtor - particle->ColorA) * winv;
                }
                else
                {
                    particle->DeltaColorA = 0;
                }
                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    particle->DeltaSizeX = (keyFrameNext.Size.X + keyFrameNext.SizeVariance.X * randtor - particle->SizeX) * winv;
                }
                else
                {
                    particle->DeltaSizeX = 0;
                }
                // Drawn whether or not Frame is flagged, so the number of draws stays fixed for
                // later random values.
                randtor = 1f - random.NextFloat() * 2;
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    // With Frame flagged, the speed is set to land on the target frame; otherwise
                    // it is redrawn from the emitter's FrameSpeed and variance.
                    particle->FrameSpeed = (keyFrameNext.Frame + keyFrameNext.FrameVariance * randtor - particle->Frame) * winv;
                }
                else
                {
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randtor;
                }
            }

            return true;
        }
    }
}
