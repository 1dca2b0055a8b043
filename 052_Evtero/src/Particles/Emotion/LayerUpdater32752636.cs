/*
 * Advances a layer's particles each frame and spawns new ones, tinting each particle from a pixel
 * of the emitter's color mask image. Particles are fixed-size records in the layer's byte buffer.
 * Update steps each live particle with StepParticle while ProcessLifeTime reports time left in its
 * keyframe segment. Otherwise NextKeyFrame starts the next segment, or the particle is dropped by
 * moving the last record into its slot. New particles come from per-context burst counts and from
 * a time-based rate, and each is prepared by InitParticle and then NextKeyFrame. The mask color
 * chosen at birth is stored in the particle and applied to each later keyframe target, so the tint
 * lasts for the particle's whole life.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater32752636 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one record in layer.ParticlesData, which Update reads as an array of
        /// Particle15974472.
        /// </summary>
        public override unsafe int ParticleSize {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => sizeof(Particle15974472);
        }

        /// <summary>
        /// Fills a new record. Position and Direction are relative to EmitPosition, so EmitPosition
        /// + Position is where the particle is, and the deltas and segment lifetime are left for
        /// the caller's NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle15974472 * particle)
        {
            var description = layer.Emitter;
            var tmp = 0f;
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Vector2D emit = default;

            // These two draws drive both the emitter's shape function here and the color-mask
            // lookup below.
            emit.X = random.NextFloat();
            emit.Y = random.NextFloat();
            Vector2D emitPosition;
            description.Function(in emit, in description.PositionVariance, out emitPosition);
            // The offset is shifted by the emitter position relative to origin; then only the 2x2
            // linear part of transform is applied, and EmitPosition supplies the translation.
            emitPosition.X += description.EmitterPosition.X - origin.X;
            emitPosition.Y += description.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // 1 - 2·draw turns a draw in [0, 1) into (-1, 1], so each variance spreads evenly
            // around its base value.
            tmp = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * tmp), out var cosAngle, out var sinAngle);
            // The launch direction uses the same matrix as the position, so emission angles follow
            // the layer's rotation and scale.
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            tmp = 1f - random.NextFloat() * 2f;
            var speed = description.Speed + description.SpeedVariance * tmp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            tmp = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * tmp;

            // Stays zero until NextKeyFrame gives the first segment its lifetime.
            particle->LifeTime = 0f;

            // The mask pixel is picked from the same two draws that set the emit offset, so the
            // tint matches where in the emitter shape the particle starts. Scaling by Width - 1
            // keeps the index inside the image: with Width 100, emit.X 0.5 gives column (int)(0.5
            // × 99) = 49.
            var maskImageX = (int) (emit.X * (description.ColorMaskImageSize.Width - 1));
            var maskImageY = (int) (emit.Y * (description.ColorMaskImageSize.Height - 1));
            var maskImage = (uint*) description.ColorMaskImage;
            // Row-major index with one 32-bit pixel per entry.
            maskImage += maskImageX + maskImageY * description.ColorMaskImageSize.Width;
            var maskColor = new ColorF(new Color(*maskImage));

            tmp = 1f - random.NextFloat() * 2f;
            // The mask channel is stored for NextKeyFrame and scales the base keyframe color but
            // not its variance, so every tint gets the same absolute spread.
            particle->ColorMaskR = maskColor.R;
            particle->ColorR = description.KeyFrames[0].Color.R * maskColor.R + description.KeyFrames[0].ColorVariance.R * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorMaskG = maskColor.G;
            particle->ColorG = description.KeyFrames[0].Color.G * maskColor.G + description.KeyFrames[0].ColorVariance.G * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorMaskB = maskColor.B;
            particle->ColorB = description.KeyFrames[0].Color.B * maskColor.B + description.KeyFrames[0].ColorVariance.B * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorMaskA = maskColor.A;
            particle->ColorA = description.KeyFrames[0].Color.A * maskColor.A + description.KeyFrames[0].ColorVariance.A * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            // Size and frame come straight from keyframe 0 with no mask.
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            // This randomized rate applies only until a keyframe without the Frame flag resets it
            // to the emitter's base rate.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * tmp;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, so 16 becomes 0.016 s.
            var timeInSeconds = frameTime * 0.001f;

            // The pin covers both the stepping loop and emission, which writes new records at
            // ParticlesCount up to the cap.
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                var particle = (Particle15974472 *) particlesDataPtr;

                var description = layer.Emitter;

                // ParticlesCount shrinks inside the loop, so the bound is reread on every pass.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle whose keyframe time ran out is not moved here. It either
                    // advances to the next keyframe segment, and is moved on the revisit below, or
                    // is removed.
                    if (ProcessLifeTime(&particle[i], timeInSeconds))
                    {
                        StepParticle(description, &particle[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer, &particle[i]))
                        {
                            // The last live record fills the freed slot, so live particles stay
                            // packed at the front and their order can change.
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                            particle[i].LifeTime += timeInSeconds;

                        // Slot i is revisited. After a removal it holds the particle moved in from
                        // the end. After a keyframe advance the same particle is given back the
                        // frame time above, so the revisit ages it by the frame once.
                        i--;
                    }
                }

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and the buffer capacity, so emission
                // never writes past the buffer.
                var particleLimit = (uint) description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Burst emission uses the while as the for's body to drain each context's pending
                // count until it reaches zero or the cap is hit. Whatever is left stays pending,
                // and these particles are first moved next frame.
                for (var j = 0; j < layer.EmittersCount; j++)
                while (emitterContexts[j].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, in emitterContexts[j].Position, in origin, in transform, &particle[layer.ParticlesCount]);
                    NextKeyFrame(random, layer, &particle[layer.ParticlesCount]);
                    layer.ParticlesCount++;
                    emitterContexts[j].EmitParticleCount--;
                }

                // EmissionRate works as seconds between particles, and EmitCount holds unspent
                // time from earlier frames.
                var emissionRate = description.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var j = 0; j < layer.EmittersCount; j++)
                    {
                        var elapsedTime = emitterContexts[j].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means no end; otherwise a context stops emitting once
                        // ElapsedTime passes Duration.
                        if (description.Duration == -1 || elapsedTime <= description.Duration)
                        {
                            var frameEmitCount = emitterContexts[j].EmitCount + timeInSeconds;
                            // After each interval is taken, the remaining time is the new
                            // particle's age within this frame, so the particle is aged and moved
                            // by that much. With rate 0.01 and 0.021 available, the first is aged
                            // 0.011, the second 0.001, and 0.001 carries over.
                            while (frameEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                frameEmitCount -= emissionRate;
                                InitParticle(random, layer, in emitterContexts[j].Position, in origin, in transform, &particle[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particle[layer.ParticlesCount]);
                                // A particle whose first segment is shorter than its catch-up age
                                // is not counted, and the next emission reuses its slot.
                                if (ProcessLifeTime(&particle[layer.ParticlesCount], frameEmitCount))
                                {
                                    StepParticle(description, &particle[layer.ParticlesCount], frameEmitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This only happens when the cap stopped emission; whole missed
                            // intervals are dropped so no backlog builds, and 0.035 with rate 0.01
                            // leaves 0.005.
                            if (frameEmitCount >= emissionRate)
                                frameEmitCount %= emissionRate;
                            emitterContexts[j].EmitCount = frameEmitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts down the current segment; the particle stays live while the remaining time is
        /// zero or more.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472 * particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0f;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. It adds up radial, tangential, gravity,
        /// turbulence and magnetic acceleration, updates and damps the velocity, then moves the
        /// position using the new velocity and advances the segment fades.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle15974472 * particle, float timeInSeconds)
        {
            var accel = Vector2D.Zero;
            Vector2D turbulence;

            // A particle sitting on its emit point has no radial direction, so radial and
            // tangential pushes are skipped there and no zero vector is normalized.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radial;
                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is a quarter turn of radial, so TangentialAccel pushes the particle
                // around the emit point.
                var tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // Position as a fraction of TurbulenceArea; the map is read only inside [0, 1) on both
            // axes.
            turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (turbulence.X >= 0f && turbulence.Y >= 0f && turbulence.X < 1f && turbulence.Y < 1f)
            {
                var turbulenceMap = (byte*) description.TurbulenceMapImage;
                // Row-major byte index: the X fraction picks the column and the Y fraction picks
                // the row, multiplied by the row width.
                turbulenceMap += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
                // The byte 0 to 255 maps to an angle from 0 to 2π, so 128 gives about π, close to
                // -X, and the unit vector is scaled by TurbulenceForce.
                MathHelper.CosSin(*turbulenceMap / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in accel, in turbulence, out accel);
            }

            // This is a spring-like pull proportional to the offset from MagneticPoint, which is
            // measured in the same space as Position.
            var magneticX = description.MagneticPoint.X - particle->Position.X;
            var magneticY = description.MagneticPoint.Y - particle->Position.Y;
            if (magneticX != 0f || magneticY != 0f)
            {
                accel.X += magneticX * description.MagneticForce;
                accel.Y += magneticY * description.MagneticForce;
            }

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // Viscosity is raised to the frame's whole milliseconds, so 0.99 over 16 ms gives
            // about 0.851, and the cast drops fractions of a millisecond.
            var viscosity = MathHelper.Power(description.Viscosity, (int) (timeInSeconds * 1000f));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // These linear fades come from NextKeyFrame's deltas, so each flagged value reaches
            // its masked target as the segment ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Starts the next keyframe segment: the lifetime comes from keyframe k and the targets
        /// from keyframe k+1, with deltas of (target - current) / lifetime for the channels flagged
        /// in keyframe k. It returns false, leaving the particle as it is, once the last keyframe
        /// is reached and looping is not possible.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472 * particle)
        {
            // Looping back to keyframe 0 needs at least two keyframes, so the k+1 read below stays
            // in range.
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                    particle->KeyFrameIndex = 0;
                else
                    return false;
            }

            ParticlesFlags updateFlags;
            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags = keyFrame->UpdateFlags;
                // This variance is added one-sided rather than centred, so with a positive
                // LifeTimeVariance it can only lengthen the segment.
                particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
            }

            // The deltas are per second, so a masked ColorR target 0.2 from a current 0.6 over 0.5
            // s gives a delta of -0.8.
            var invLifeTime = 1f / particle->LifeTime;
            particle->KeyFrameIndex++;

            fixed (KeyFrame* nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float tmp;

                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    // The target is scaled by the mask stored at birth, so the particle keeps the
                    // same tint in every segment.
                    var colorR = nextKeyFrame->Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (colorR + nextKeyFrame->ColorVariance.R * tmp - particle->ColorR) * invLifeTime;
                }
                else
                {
                    // A channel without its flag holds its current value for the whole segment.
                    particle->DeltaColorR = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorG = nextKeyFrame->Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (colorG + nextKeyFrame->ColorVariance.G * tmp - particle->ColorG) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorG = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorB = nextKeyFrame->Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = (colorB + nextKeyFrame->ColorVariance.B * tmp - particle->ColorB) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorB = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorA = nextKeyFrame->Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = (colorA + nextKeyFrame->ColorVariance.A * tmp - particle->ColorA) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorA = 0f;
                }

                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    tmp = 1f - (float) random.NextDouble() * 2f;
                    particle->DeltaSizeX = (nextKeyFrame->Size.X + nextKeyFrame->SizeVariance.X * tmp - particle->SizeX) * invLifeTime;
                }
                else
                {
                    particle->DeltaSizeX = 0f;
                }

                if ((updateFlags & ParticlesFlags.SizeY) != 0)
                {
                    tmp = 1f - (float) random.NextDouble() * 2f;
                    particle->DeltaSizeY = (nextKeyFrame->Size.Y + nextKeyFrame->SizeVariance.Y * tmp - particle->SizeY) * invLifeTime;
                }
                else
                {
                    particle->DeltaSizeY = 0f;
                }

                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * tmp - particle->Frame) * invLifeTime;
                }
                else
                {
                    // Without the Frame flag, FrameSpeed goes back to the emitter's base rate,
                    // which drops the variance InitParticle drew.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
