/*
 * Advances one layer of particles, stored as raw structs in a pinned byte buffer, and spawns new
 * ones from the layer's emitter contexts. Update first walks the live particles. While a particle
 * has not reached the start of its next key frame, StepParticle integrates its color, size,
 * rotation, frame and motion. Once it has, NextKeyFrame computes per-second deltas toward the
 * following key frame; if NextKeyFrame returns false, the particle is removed and seeds a new
 * emitter context in the death layer. Update then emits each context's pending burst count, and
 * rate-based particles from accumulated leftover time while the context is inside its emit window.
 * Every new particle goes through InitParticle and then NextKeyFrame, so its deltas toward key
 * frame 1 exist before any stepping, and layer.ParticlesCount is the shared live count that all of
 * these steps read and change.
 */
using System;
using Evtero.Images;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater whose particles are Particle14139464 structs laid out back to back in the
    /// layer's byte buffer.
    /// </summary>
    public class LayerUpdater1054328830 : LayerUpdater
    {
        /// <summary>
        /// Gets the size,in bytes,of the particle.
        /// </summary>
        /// <value>
        /// The size of the particle.
        /// </value>
        public override unsafe int ParticleSize
        {
            get
            {
                // Update reinterprets ParticlesData as an array of this struct, so this size is
                // the stride between consecutive particles.
                return sizeof(Particle14139464);
            }
        }
        /// <summary>
        /// Initializes the particle.
        /// </summary>
        /// <param name="random">The random.</param>
        /// <param name="emitter">The emitter.</param>
        /// <param name="emitterContext">The emitter context.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="particle">The particle.</param>
        /// <param name="delta">The interpolation between the previous and the current emitter position.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            float rndfloat1111;
            float rndtangleangle2222222, rndtangleangleSin, rndtangleangleCos, rndtangleangle, v4000;
            float colorMaskX;
            float colorMaskY;

            // Turns a random value into a symmetric factor: 0 gives 1, 0.5 gives 0 and 1 gives -1,
            // so each variance spreads the value both above and below its base. The same pattern
            // is reused for every randomized property below.
            Color cMColor = default(Color); rndfloat1111 = 1f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rndfloat1111);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;

            // EmitPosition is Position + (PrevPosition - Position) * delta, so delta 0 places the
            // particle at the current emitter position and delta 0.5 places it halfway back toward
            // the previous one.
            Vector2D mov = default(Vector2D);
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out mov);
            Vector2D.Multiply(in mov, delta, out mov);
            Vector2D.Add(in emitterContext.Position, in mov, out (*particle).EmitPosition);
            Vector2D pos;
            // The emitter's shape function supplies the base spawn offset, which is then jittered
            // and shifted below.
            emitter.Function.Function(random, emitter, out pos);
            // colorMaskX is used twice: here as the horizontal jitter, where 0.75 gives +0.5 *
            // PositionVariance.X, and later as the color mask column, so a particle's mask color
            // follows its jitter position.
            colorMaskX = random.NextFloat();
            pos.X += ((colorMaskX * 2) - 1) * emitter.PositionVariance.X;
            // The offset is made relative to origin, then multiplied by the transform (X = A*x +
            // B*y, Y = C*x + D*y) to give Position, which stays relative to EmitPosition;
            // RenderPosition is their sum.
            pos.X += emitter.EmitterPosition.X - origin.X;
            // Same reuse as colorMaskX: this drives both the vertical jitter and the color mask
            // row.
            colorMaskY = random.NextFloat();
            pos.Y += ((colorMaskY * 2) - 1) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * pos.X + transform.B * pos.Y;
            (*particle).Position.Y = transform.C * pos.X + transform.D * pos.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            // Angle and AngleVariance are in degrees and are converted to radians for CosSin. For
            // example, Angle 90 with no variance gives cos 0 and sin 1, so the direction becomes
            // (B, D), which is (0, 1) under an identity transform.
            rndtangleangle2222222 = emitter.Angle + (emitter.AngleVariance * rndfloat1111);
            rndtangleangle = MathHelper.ToRadians(rndtangleangle2222222);
            MathHelper.CosSin(rndtangleangle, out rndtangleangleCos, out rndtangleangleSin);
            (*particle).Direction.X = transform.A * rndtangleangleCos + transform.B * rndtangleangleSin;
            (*particle).Direction.Y = transform.C * rndtangleangleCos + transform.D * rndtangleangleSin;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            // The unit direction, rotated by the same transform as the position, is scaled by the
            // randomized speed to become the initial velocity.
            v4000 = emitter.Speed + (emitter.SpeedVariance * rndfloat1111);
            (*particle).Direction.X *= v4000;
            (*particle).Direction.Y *= v4000;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * rndfloat1111);
            // Radial and tangential accelerations are fixed per particle here and applied every
            // step by StepParticle. The speed inheritance added next comes after the speed
            // scaling, so the emitter context's velocity is not multiplied by Speed.
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * rndfloat1111);
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The jitter randoms pick a pixel in the color mask image. For example, colorMaskX 0.5
            // with a width of 101 gives column 50, and the truncating cast keeps the index in
            // 0..Width-1 for inputs in [0, 1).
            int i = (int)(colorMaskX * (emitter.ColorMaskImageSize.Width - 1));
            int j = (int)(colorMaskY * (emitter.ColorMaskImageSize.Height - 1));
            uint* mask = (uint*)((IntPtr)emitter.ColorMaskImage).ToPointer();
            // Pixels are addressed row by row, with Width 32-bit values per row, so the pixel
            // offset is column + row * Width.
            mask = mask + i + (j * emitter.ColorMaskImageSize.Width);
            cMColor.Argb = *mask;
            ColorF cM;
            // Each 0-255 byte channel is scaled to a float where 255 maps to 1.
            cM.R = (float)cMColor.R * 0.00392156862745098f;
            cM.G = (float)cMColor.G * 0.00392156862745098f;
            cM.B = (float)cMColor.B * 0.00392156862745098f;
            cM.A = (float)cMColor.A * 0.00392156862745098f;

            // Each channel follows the same recipe: the key frame 0 color times the mask, blended
            // with the context color by ColorInheritance (0 keeps its own, 1 takes the context's),
            // plus variance. For example, R 1, mask 0.5, inheritance 0.25 and context R 0.2 give
            // 0.5*0.75 + 0.2*0.25 = 0.425. The mask is also stored so NextKeyFrame can apply it to
            // later targets.
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorMaskR = cM.R;
            (*particle).ColorR = emitter.KeyFrames[0].Color.R * cM.R;
            (*particle).ColorR = ((*particle).ColorR * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * rndfloat1111;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorMaskG = cM.G;
            (*particle).ColorG = emitter.KeyFrames[0].Color.G * cM.G;
            (*particle).ColorG = ((*particle).ColorG * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * rndfloat1111;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorMaskB = cM.B;
            (*particle).ColorB = emitter.KeyFrames[0].Color.B * cM.B;
            (*particle).ColorB = ((*particle).ColorB * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * rndfloat1111;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorMaskA = cM.A;
            (*particle).ColorA = emitter.KeyFrames[0].Color.A * cM.A;
            (*particle).ColorA = ((*particle).ColorA * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * rndfloat1111;
            // Size uses the same inheritance blend without a mask, and RenderSizeX starts equal to
            // SizeX.
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = ((*particle).SizeX * (1.0f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * rndfloat1111;
            (*particle).RenderSizeX = (*particle).SizeX;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * rndfloat1111;
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rndfloat1111;
            // This base frame speed is replaced by NextKeyFrame when the current key frame
            // animates Frame, and redrawn there otherwise.
            rndfloat1111 = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndfloat1111;
        }
        /// <summary>
        /// Updates the specified layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="random">The random.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="frameTime">The frame time.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is multiplied by 0.001, so it is taken in milliseconds: 16 gives 0.016
            // seconds.
            float deltaTime = frameTime * 0.001f;
            // Converts leftover emission time into the 0..1 interpolation fraction that
            // InitParticle uses for the spawn position.
            float frameDelta = 1.0f / deltaTime;

            // Pins the byte buffer so the particle pointers stay valid; they must not be used
            // outside this block.
            fixed (byte* layerData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)layerData;

                Layer deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;

                // The loop bound is re-read on each pass because removals shrink ParticlesCount
                // during the walk.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds deltaTime to the particle's elapsed time whether or not
                    // it returns true; true means the next key frame's start has not been reached
                    // yet.
                    if (ProcessLifeTime(particles + i, description.KeyFrames, deltaTime))
                    {
                        StepParticle(description, particles + i, deltaTime);
                    }
                    else
                    {
                        // On a false return, the particle has passed its last key frame and is
                        // either not looping or has no lifetime, so it dies.
                        if (!NextKeyFrame(random, description, particles + i))
                        {
                            // The dying particle seeds a new emitter context in the death layer,
                            // passing on its render position, velocity, color, size and lifetime.
                            ref EmitterContext nextEmitterUnsafe = ref deathLayer.AddEmitter();
                            nextEmitterUnsafe.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so any spawn interpolation in the
                            // death layer has no effect.
                            nextEmitterUnsafe.PrevPosition = nextEmitterUnsafe.Position;
                            nextEmitterUnsafe.Direction = particles[i].Direction;
                            nextEmitterUnsafe.Color.R = particles[i].ColorR;
                            nextEmitterUnsafe.Color.G = particles[i].ColorG;
                            nextEmitterUnsafe.Color.B = particles[i].ColorB;
                            nextEmitterUnsafe.Color.A = particles[i].ColorA;
                            nextEmitterUnsafe.Size.X = particles[i].SizeX;
                            // The death layer's initial burst is emitted by its own Update, in the
                            // burst loop below.
                            nextEmitterUnsafe.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            nextEmitterUnsafe.EmitCount = 0;
                            nextEmitterUnsafe.LifeTime = particles[i].LifeTime;
                            // With probability EmitProbability the context starts its rate timer
                            // at 0. Otherwise float.MinValue keeps ElapsedTime far below any start
                            // time, so it never enters its rate emission window and only the
                            // initial burst is produced.
                            nextEmitterUnsafe.ElapsedTime = (random.NextFloat() <= deathLayer.Emitter.EmitProbability) ? 0f : float.MinValue;

                            // Swap-remove: the last live particle is moved into this slot, so
                            // particle order is not preserved.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the retry
                            // below adds deltaTime again. The particle is re-checked against its
                            // new key frame with a net elapsed time unchanged.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        // Revisits index i, which now holds either the swapped-in particle or the
                        // same particle after its key frame advanced. A particle can therefore
                        // cross several short key frames in one update.
                        --i;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to layer.Capacity, so both emission loops keep
                // ParticlesCount at or below the emitter's limit and the layer's capacity.
                uint particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission: each context's pending EmitParticleCount is spawned at its
                    // current position with delta 0, as far as the limit allows. Any remainder
                    // stays pending for later updates.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        // The return value is ignored, and a fresh particle is left at key frame 1
                        // with its deltas set.
                        NextKeyFrame(random, description, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                float emissionRate = description.EmissionRate;
                // Rate emission produces one particle every emissionRate seconds, so a rate of 0
                // or less disables it.
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        ref float elapsed = ref emitterContext.ElapsedTime;
                        // Advances the context's own elapsed time through the reference and keeps
                        // the new value for the duration test.
                        float skipTime = elapsed += deltaTime;
                        // A Duration of -1 means the context never stops emitting by time.
                        if (description.Duration == -1 || skipTime <= description.Duration)
                        {
                            // The emit window runs from StartEmitTimePercent to EndEmitTimePercent
                            // of the context's lifetime, inclusive at the start and exclusive at
                            // the end.
                            float start = description.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = description.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= start && emitterContext.ElapsedTime < end)
                            {
                                // EmitCount holds the leftover time carried over from the previous
                                // update. For example, with rate 0.05, leftover 0.02 and delta
                                // 0.1, elapsedTime is 0.12: two particles are emitted with
                                // remainders 0.07 and 0.02, and 0.02 is stored.
                                float elapsedTime = emitterContext.EmitCount + deltaTime;
                                while (elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    elapsedTime -= emissionRate;

                                    // The remaining time sets how far back the particle was
                                    // emitted. Remainder 0.07 of a 0.1 frame gives delta 0.7,
                                    // placing it 70% of the way back toward PrevPosition.
                                    InitParticle(random, description, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, elapsedTime * frameDelta);
                                    NextKeyFrame(random, description, particles + layer.ParticlesCount);
                                    // The particle is aged by its remaining time so earlier
                                    // emissions are further along. If that already reaches its
                                    // next key frame, ParticlesCount is not incremented and the
                                    // next emission overwrites the slot.
                                    if (ProcessLifeTime(particles + layer.ParticlesCount, description.KeyFrames, elapsedTime))
                                    {
                                        StepParticle(description, particles + layer.ParticlesCount, elapsedTime);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the particle limit stopped the loop. Trimming
                                // the remainder to below one interval (0.12 % 0.05 = 0.02) stops a
                                // backlog from bursting out once space frees up.
                                if (elapsedTime >= emissionRate)
                                {
                                    elapsedTime %= emissionRate;
                                }
                                emitterContext.EmitCount = elapsedTime;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Processes the lifetime of the particle.
        /// </summary>
        /// <param name="particle">The particle.</param>
        /// <param name="keyFrames">The key frames.</param>
        /// <param name="timeInSeconds">The elapsed time in seconds.</param>
        /// <returns><c>true</c> while the current key frame has not been reached.</returns>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // True while elapsed time is before the target key frame's start. For example,
            // LifeTime 2 and StartTimePercent 0.5 keep stepping until 1 second has elapsed.
            return (*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }
        /// <summary>
        /// Steps the particle.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential acceleration are only applied when the particle is away from
            // its emit point, because a zero Position has no direction to normalize.
            Vector2D acceleration = Vector2D.Zero;
            Vector2D magneticAccel;
            Vector2D resistance;
            float velocityVariation;
            float normalVariation;
            Vector2D normal = default(Vector2D);
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize(in (*particle).Position, out normal);
                // The tangential direction is the outward normal turned a quarter turn, so
                // TangentialAccel swirls the particle around EmitPosition and RadialAccel pushes
                // it outward, or inward when negative.
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);

                normal.X *= (*particle).RadialAccel;
                normal.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                acceleration.X = normal.X + tangential.X;
                acceleration.Y = normal.Y + tangential.Y;
            }

            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // The magnetic pull grows linearly with the distance from the particle's world
            // position (EmitPosition + Position) to MagneticPoint.
            magneticAccel.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            magneticAccel.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;

            Vector2D.Add(in acceleration, in magneticAccel, out acceleration);

            // Air resistance is a drag opposite to the current velocity, proportional to
            // AirResistance.
            resistance.X = -(*particle).Direction.X * description.AirResistance;
            resistance.Y = -(*particle).Direction.Y * description.AirResistance;

            Vector2D.Add(in acceleration, in resistance, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity is raised to the number of whole milliseconds in the step, so a 16.6 ms
            // step uses Viscosity^16 and the fractional millisecond is dropped.
            velocityVariation = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            (*particle).Direction.X *= velocityVariation;
            (*particle).Direction.Y *= velocityVariation;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Fraction of life elapsed times BlendAlphaMultiplier. For example, elapsed 1,
            // lifetime 4 and multiplier 0.8 give 0.2, which mixes the render position toward
            // BlendPosition. Position itself stays unblended.
            normalVariation = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, normalVariation, out (*particle).RenderPosition);
        }
        /// <summary>
        /// Processes the key frame.
        /// </summary>
        /// <param name="random">The random.</param>
        /// <param name="emitter">The emitter.</param>
        /// <param name="particle">The particle.</param>
        /// <returns><c>false</c> when the particle has passed its last key frame and does not loop.</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle14139464* particle)
        {
            // At the last key frame the particle either expires or, with Loopback, restarts from
            // frame 0 with its elapsed time reset. A particle with no lifetime expires even with
            // Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0;
                }
            }
            float rndnum, rndnum2, rndnum3, rndnum4, rndfloat111, rndfloat11112;
            // The flags of the key frame being left decide which properties animate toward the
            // next key frame; unflagged deltas are zeroed.
            ref KeyFrame2 currentKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            // The pre-increment advances the particle's key frame index, and that index is what
            // ProcessLifeTime checks afterwards.
            ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[++(*particle).KeyFrameIndex];
            // Reciprocal of the time left until the next key frame starts, so each delta reaches
            // its target exactly then. For example, LifeTime 2, StartTimePercent 0.5 and elapsed
            // 0.2 leave 0.8 s, giving a factor of 1.25, so ColorR moving from 0.2 to 0.6 changes
            // by 0.5 per second.
            rndfloat111 = 1f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rndnum = 1f - (random.NextFloat() * 2f);
                // The target color is multiplied by the particle's stored mask channel, matching
                // how InitParticle built its starting color.
                float ColorR = nextKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (ColorR + (nextKeyFrame.ColorVariance.R * rndnum) - (*particle).ColorR) * rndfloat111;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rndnum2 = 1f - (random.NextFloat() * 2f);
                float ColorG = nextKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (ColorG + (nextKeyFrame.ColorVariance.G * rndnum2) - (*particle).ColorG) * rndfloat111;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rndnum3 = 1f - (random.NextFloat() * 2f);
                float ColorB = nextKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (ColorB + (nextKeyFrame.ColorVariance.B * rndnum3) - (*particle).ColorB) * rndfloat111;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rndnum4 = 1f - (random.NextFloat() * 2.0f);
                float ColorA = nextKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (ColorA + (nextKeyFrame.ColorVariance.A * rndnum4) - (*particle).ColorA) * rndfloat111;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                // Size targets have no mask and use the next key frame's size plus variance.
                rndfloat11112 = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * rndfloat11112) - (*particle).SizeX) * rndfloat111;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rndfloat11112 = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaRotate = (nextKeyFrame.Rotate + (nextKeyFrame.RotateVariance * rndfloat11112) - (*particle).Rotate) * rndfloat111;
            }
            else
            {
                (*particle).DeltaRotate = 0f;
            }
            // This random value is drawn before the flag test, so both Frame branches use one
            // draw.
            rndfloat11112 = 1.0f - (random.NextFloat() * 2.0f);
            // With the Frame flag, FrameSpeed is set to reach the next key frame's frame on time.
            // Without it, FrameSpeed is redrawn from the emitter's base speed and variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame + (nextKeyFrame.FrameVariance * rndfloat11112) - (*particle).Frame) * rndfloat111;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndfloat11112;
            }
            // True means the particle continues toward the key frame just selected.
            return true;
        }
    }
}
