/*
 * Advances one layer's particle pool by a frame and spawns new particles. When a particle ends, an
 * emitter is handed to the layer's death layer at its last world position. Update ages each
 * particle with ProcessLifeTime, moves it with StepParticle and, when a segment ends, asks
 * NextKeyFrame for the next one. A particle is removed once no segment is left. Free slots are
 * then filled first from burst counts, then by time-based emission. Each new slot runs
 * InitParticle before NextKeyFrame, since the latter reads the keyframe index, masks and current
 * values the former writes.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Its particles are Particle13877320 structs stored raw in the layer's byte buffer and handled
    /// through pointers.
    /// </summary>
    public class LayerUpdater30655486 : LayerUpdater
    {
        /// <summary>
        /// The struct size is the slot stride used when Update casts Layer.ParticlesData to a
        /// particle pointer.
        /// </summary>
        public unsafe override int ParticleSize { get { return sizeof(Particle13877320); } }
        #region Functions

        /// <summary>
        /// Sets up a new slot from the emitter's values and signed random spreads. The order of
        /// random draws is fixed, so results can be repeated for a given seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle13877320* particle)
        {
            var description = layer.Emitter;

            // Index 0 makes the first NextKeyFrame call interpolate from keyframe 0 toward
            // keyframe 1.
            particle->KeyFrameIndex = 0;

            // Emission position
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            // Position
            Vector2D rounded, temp;

            // This random pair sets both the position inside the variance shape and the
            // colour-mask pixel sampled below.
            rounded.X = random.NextFloat();
            rounded.Y = random.NextFloat();

            description.Function(in rounded, in description.PositionVariance, out temp);

            // The offset is moved by the emitter position relative to origin, so the following
            // transform rotates and scales about origin.
            temp.X += description.EmitterPosition.X - origin.X;
            temp.Y += description.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is applied. The result stays relative to
            // EmitPosition, and the two are added to give the world position.
            particle->Position.X = transform.A * temp.X + transform.B * temp.Y;
            particle->Position.Y = transform.C * temp.X + transform.D * temp.Y;

            // Direction
            float temp1 = 1.0f - (float)random.NextFloat() * 2;
            // 1 - 2r gives a signed factor, for example 0.5 for r = 0.25 and -0.5 for r = 0.75.
            // The angle is in degrees and converted to radians.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * temp1), out temp.X, out temp.Y);

            particle->Direction.X = transform.A * temp.X + transform.B * temp.Y;
            particle->Direction.Y = transform.C * temp.X + transform.D * temp.Y;

            // Speed
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            // The unit direction from CosSin is scaled into a velocity here.
            float speed = description.Speed + description.SpeedVariance * temp1;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Acceleration
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * temp1;

            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * temp1;

            // Life time
            particle->LifeTime = 0;

            // Color mask
            int colorMaskX = (int)(rounded.X * (description.ColorMaskImageSize.Width - 1));
            // The truncated coordinate stays within the image because it is scaled by size minus
            // one. For example, a height of 32 and r = 0.9 give row (int)27.9 = 27.
            int colorMaskY = (int)(rounded.Y * (description.ColorMaskImageSize.Height - 1));

            uint* colorMask = (uint*)(void*)(IntPtr)description.ColorMaskImage;

            // The pixel is read as a row-major 32-bit value: element column + row * width.
            colorMask += (colorMaskX + colorMaskY * description.ColorMaskImageSize.Width);

            // The four mask channels are stored so NextKeyFrame can tint each later colour target
            // the same way.
            var mask = new ColorF(new Color(*colorMask));

            // Color
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->ColorMaskR = mask.R;
            // The starting colour is keyframe 0 times the mask, plus a signed spread.
            particle->ColorR = description.KeyFrames[0].Color.R * mask.R + description.KeyFrames[0].ColorVariance.R * temp1;

            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->ColorMaskG = mask.G;
            particle->ColorG = description.KeyFrames[0].Color.G * mask.G + description.KeyFrames[0].ColorVariance.G * temp1;

            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->ColorMaskB = mask.B;
            particle->ColorB = description.KeyFrames[0].Color.B * mask.B + description.KeyFrames[0].ColorVariance.B * temp1;

            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->ColorMaskA = mask.A;
            particle->ColorA = description.KeyFrames[0].Color.A * mask.A + description.KeyFrames[0].ColorVariance.A * temp1;

            // Size
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            // Only X size is set, and only X size is animated later.
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * temp1;

            // Frame
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * temp1;

            // Frame speed
            temp1 = 1.0f - (float)random.NextFloat() * 2;
            // This value is overwritten by the first NextKeyFrame call.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * temp1;
        }

        #endregion

        #region Implementation of LayerUpdater

        /// <summary>
        /// Works in three phases on one pinned buffer: move or retire live particles, emit bursts,
        /// then emit at a rate. Live particles always fill slots 0 to ParticlesCount - 1.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is read as milliseconds; 33 becomes 0.033 seconds.
            float deltaInSeconds = frameTime * 0.001f;

            // The pin lasts for the whole method because every helper works on raw pointers into
            // the buffer.
            fixed (byte* pointer = layer.ParticlesData)
            {
                var particlesData = (Particle13877320*)pointer;

                var backLayer = layer.DeathLayer;
                var description = layer.Emitter;

                // Movement
                int i;
                // The bound is re-read each pass, so removals shorten the loop.
                for (i = 0; i < layer.ParticlesCount; ++i)
                {
                    // The particle still has time in its current segment, so it just moves.
                    if (ProcessLifeTime(&particlesData[i], deltaInSeconds))
                    {
                        StepParticle(description, &particlesData[i], deltaInSeconds);
                    }
                    else
                    {
                        // No next keyframe and no loopback: the particle ends, and its last world
                        // position is handed to the death layer before the slot is reused.
                        if (!NextKeyFrame(random, layer, &particlesData[i]))
                        {
                            // Save last positions for trail effect
                            backLayer.AddEmitter(particlesData[i].EmitPosition + particlesData[i].Position);

                            // Remove
                            layer.ParticlesCount--;
                            // Removal copies the last live particle into slot i, so order is not
                            // kept. If i was the last slot, the copy is onto itself and the loop
                            // ends.
                            particlesData[i] = particlesData[layer.ParticlesCount];
                        }
                        else
                        {
                            particlesData[i].LifeTime += deltaInSeconds;
                        }

                        // Slot i is run again. It now holds either the swapped-in particle or the
                        // same particle with a new keyframe lifetime, which takes this frame's
                        // time, given back above, once.
                        i--;
                        continue;
                    }
                }

                // Emission
                var emitterContexts = layer.EmitterContexts;

                uint maxCount = (uint)description.ParticleLimit;
                // The limit is capped at capacity, so the slot at index ParticlesCount always
                // exists.
                if (maxCount > layer.Capacity) maxCount = layer.Capacity;

                // Each context spends its pending burst count while free slots remain; any
                // leftover stays for a later frame.
                for (i = 0; i < layer.EmittersCount; ++i)
                {
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < maxCount)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position, origin, transform, &particlesData[layer.ParticlesCount]);
                        // The result is ignored, so a particle with only one keyframe is still
                        // spawned.
                        NextKeyFrame(random, layer, &particlesData[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // Continous emission
                float rate = description.EmissionRate;

                // EmissionRate is used as seconds between particles.
                if (rate > 0)
                {
                    for (i = 0; i < layer.EmittersCount; ++i)
                    {
                        // ElapsedTime adds up across frames and is checked against Duration.
                        float time = (emitterContexts[i].ElapsedTime += deltaInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;

                        // A Duration of -1 keeps the emitter running for good.
                        if ((description.Duration == -1) || (time <= description.Duration))
                        {
                            // Example: rate 0.05, a stored EmitCount of 0.03 and a 0.033 frame
                            // give 0.063, which emits one particle and leaves 0.013.
                            float count = emitterContexts[i].EmitCount + deltaInSeconds;

                            while (count >= rate && layer.ParticlesCount < maxCount)
                            {
                                count -= rate;

                                InitParticle(random, layer, emitterContexts[i].Position, origin, transform, &particlesData[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particlesData[layer.ParticlesCount]);

                                // The new particle is aged and moved by the leftover time so it
                                // appears as if born earlier. If that leftover already ends its
                                // first segment, it is not counted and the slot is reused by the
                                // next spawn.
                                if (ProcessLifeTime(&particlesData[layer.ParticlesCount], count))
                                {
                                    StepParticle(description, &particlesData[layer.ParticlesCount], count);

                                    layer.ParticlesCount++;
                                }
                            }

                            // If the particle limit cut the loop short, the backlog is cut to
                            // under one interval.
                            if (count >= rate) count %= rate;

                            // The remainder is kept so emission stays in time over frames.
                            emitterContexts[i].EmitCount = count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the remaining segment time is zero or more; otherwise the negative remainder
        /// stays on the particle.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;

            if (particle->LifeTime >= 0) return true;

            return false;
        }

        /// <summary>
        /// Adds the radial, tangential, gravity, turbulence and magnetic forces into one
        /// acceleration. It updates and damps the velocity, moves the particle, then advances
        /// colour, size and frame at their per-second rates.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
        {
            var gravity = Vector2D.Zero;

            // Radial acceleration
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // The radial direction is taken from the position relative to the birth point and
                // is skipped at the exact origin, where it has no direction.
                Vector2D.Normalize(in particle->Position, out var radialAccel);

                // Turning the radial unit vector a quarter turn gives the tangential direction.
                var tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;

                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                gravity.X = radialAccel.X + tangentialAccel.X;
                gravity.Y = radialAccel.Y + tangentialAccel.Y;
            }

            // Gravity
            gravity.X += description.Gravity.X;
            gravity.Y += description.Gravity.Y;

            // Turbulence
            Vector2D turbulence;

            // Maps the position into the turbulence area's unit square; the map is read only
            // inside [0, 1) on both axes.
            turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
            {
                byte* turbulenceMap = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;

                // Example: with a 64 by 64 map, u = 0.25 and v = 0.5 give byte index 16 + 32 * 64
                // = 2064.
                turbulenceMap += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte is spread over a full turn of angle (0 gives 0, 255 gives 2π), and the
                // push length is TurbulenceForce.
                MathHelper.CosSin(((float)*turbulenceMap) / 255 * 6.2831855f, out turbulence.X, out turbulence.Y);

                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in gravity, in turbulence, out gravity);
            }

            // Magnetic point
            float deltaX = description.MagneticPoint.X - particle->Position.X;
            // The pull toward MagneticPoint grows with the distance from it.
            float deltaY = description.MagneticPoint.Y - particle->Position.Y;

            if (deltaX != 0 || deltaY != 0)
            {
                gravity.X += deltaX * description.MagneticForce;
                gravity.Y += deltaY * description.MagneticForce;
            }

            // Velocity
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            // Damping is applied once for each whole millisecond. A 33 ms step uses Viscosity to
            // the power 33, and steps under 1 ms are not damped.
            float damping = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= damping;
            particle->Direction.Y *= damping;

            // Position moves with the velocity just updated and damped.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // The rates from NextKeyFrame are linear, so each channel reaches its target when the
            // segment time runs out.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            // Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Draws the segment lifetime from the current keyframe, moves the index on, and sets the
        /// per-second rates toward the new keyframe. It returns false only on the last keyframe
        /// when looping is not possible.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping needs two or more keyframes, because the index is raised right after the
                // reset.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            // Life time
            float invLifeTime;

            ParticlesFlags updateFlags;

            fixed (KeyFrame* description = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags = description->UpdateFlags;

                // The variance is only added here: LifeTime 2 with variance 1 lies between 2 and 3
                // seconds when the random value is in [0, 1).
                particle->LifeTime = description->LifeTime + description->LifeTimeVariance * random.NextFloat();
            }

            // Each rate below is the total change times this reciprocal, so rate times LifeTime
            // covers the whole change.
            invLifeTime = 1.0f / particle->LifeTime;

            // Update flags
            particle->KeyFrameIndex++;

            // Flags are read from the source keyframe; target values come from this destination
            // keyframe.
            fixed (KeyFrame* description = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                // Color
                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    float colorValue = 1.0f - (float)random.NextFloat() * 2;
                    float first = description->Color.R * particle->ColorMaskR;

                    // Example: ColorA 1.0, a target of 0.0 and a lifetime of 0.5 give a rate of -2
                    // per second, which fades to 0 by the end of the segment.
                    particle->DeltaColorR = (first + description->ColorVariance.R * colorValue - particle->ColorR) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorR = 0.0f;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    float colorValue = 1.0f - (float)random.NextFloat() * 2;
                    float first = description->Color.G * particle->ColorMaskG;

                    particle->DeltaColorG = (first + description->ColorVariance.G * colorValue - particle->ColorG) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }

                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    float colorValue = 1.0f - (float)random.NextFloat() * 2;
                    float first = description->Color.B * particle->ColorMaskB;

                    particle->DeltaColorB = (first + description->ColorVariance.B * colorValue - particle->ColorB) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    float colorValue = 1.0f - (float)random.NextFloat() * 2;
                    float first = description->Color.A * particle->ColorMaskA;

                    particle->DeltaColorA = (first + description->ColorVariance.A * colorValue - particle->ColorA) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }

                // Size
                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    float sizeValue = 1.0f - (float)random.NextDouble() * 2;

                    // The size target ignores the colour mask.
                    particle->DeltaSizeX = (description->Size.X + description->SizeVariance.X * sizeValue - particle->SizeX) * invLifeTime;
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }

                // Frame
                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    float frameValue = 1.0f - (float)random.NextFloat() * 2;

                    // The frame speed is set so the target frame is reached just as the segment
                    // ends.
                    particle->FrameSpeed = (description->Frame + description->FrameVariance * frameValue - particle->Frame) * invLifeTime;
                }
                else
                {
                    // Falls back to the emitter's base FrameSpeed, not the particle's randomised
                    // one.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            // True tells Update's movement loop to keep the particle and give it back this frame's
            // time.
            return true;
        }

        #endregion
    }
}
