/*
 * Advances one layer of 2D particles by a frame time, retires finished particles into emitters of
 * a death layer, and emits new particles from the layer's emitter contexts. Particles live as
 * Particle16236616 records packed in the layer's byte buffer, with the live ones in slots 0 to
 * ParticlesCount - 1. A new particle needs InitParticle first and then NextKeyFrame, which sets
 * per-second rates that carry each property to the next keyframe's values. After that,
 * ProcessLifeTime and StepParticle advance it. Each frame, Update ages the existing particles
 * before it spawns new ones, so a particle spawned this frame is not stepped again.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073203198 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle16236616 record, which is the stride Update uses when it reads
        /// layer.ParticlesData as an array of these records.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Fills every starting field of one particle from the emitter's base values, their
        /// variances and the emitter context. delta is a fraction from 0 to 1 that says how far
        /// back toward the context's previous position the particle is placed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D texturePosition, position;
            float randomCenterAngle;

            // For NextFloat results from 0 to 1 this gives factors from 1 down to -1, so each
            // variance spreads evenly around its base value. Every call draws a fresh factor, and
            // the number and order of draws fix which values a seeded generator produces.
            randomCenterAngle = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomCenterAngle;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D diff;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, the particle starts at (7.5,0), so particles
            // emitted earlier in the frame trail toward where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
            Vector2D.Multiply(in diff, delta, out diff);
            Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);

            // The emitter's shape function supplies a base offset, and a random box offset of up
            // to ±PositionVariance is then added on each axis.
            emitter.Function.Function(random, emitter, out position);

            // The two uniform values are kept in texturePosition and used again below as
            // coordinates into the color mask, so the mask pixel matches where in the variance box
            // the particle spawned.
            texturePosition.X = random.NextFloat();
            position.X += (texturePosition.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            texturePosition.Y = random.NextFloat();
            position.Y += (texturePosition.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B, C, D) is applied, so the offset is rotated
            // and scaled but not translated. Position stays relative to EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomCenterAngle = 1 - random.NextFloat() * 2;

            float cosinus;
            float sinus;

            // Angle and AngleVariance are in degrees. The unit direction goes through the same 2x2
            // transform as the position, so the emission angle turns with the layer.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomCenterAngle), out cosinus, out sinus);

            particle->Direction.X = transform.A * cosinus + transform.B * sinus;
            particle->Direction.Y = transform.C * cosinus + transform.D * sinus;

            randomCenterAngle = 1 - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * randomCenterAngle;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomCenterAngle;

            // The inherited context direction is added after the transform and the speed scaling,
            // so it is neither rotated nor scaled by speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps 0 to 1 onto pixel indices 0 to size - 1. For example, 0.5 on a 101-pixel-wide
            // mask gives column 50. The pixel is read as one 32-bit ARGB value at row-major offset
            // imageX + imageY * Width.
            int imageX = (int)(texturePosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int imageY = (int)(texturePosition.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* ptr = (uint*)emitter.ColorMaskImage;
            ptr += imageX + imageY * emitter.ColorMaskImageSize.Width;

            Color pixel;

            pixel.Argb = *ptr;

            ColorF colorMask;

            // 0.003921569 is 1/255, which turns each 8-bit channel into 0 to 1.
            colorMask.R = pixel.R * 0.003921569F;
            colorMask.G = pixel.G * 0.003921569F;
            colorMask.B = pixel.B * 0.003921569F;
            colorMask.A = pixel.A * 0.003921569F;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            // Each channel goes through the same four steps: the first keyframe's color, times the
            // mask, blended with the context color, then plus the variance. The mask is also kept
            // in ColorMask* so that NextKeyFrame applies it to later keyframe targets.
            particle->ColorR = emitter.KeyFrames[0].Color.R;

            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;

            // A ColorInheritance of 0 keeps the particle's own color, 1 takes the context color
            // outright, and 0.5 averages the two.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;

            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;

            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;

            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;

            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;

            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;

            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;

            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;

            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;

            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;

            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;

            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * randomCenterAngle;
            // RenderSize starts equal to Size. StepParticle copies Size into it again on every
            // step before adding turbulence, so the turbulence offsets never build up in Size.
            particle->RenderSizeX = particle->SizeX;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * randomCenterAngle;
            particle->RenderSizeY = particle->SizeY;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomCenterAngle;

            randomCenterAngle = 1 - random.NextFloat() * 2;
            // NextKeyFrame, which runs right after this method, replaces FrameSpeed when the first
            // keyframe animates Frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomCenterAngle;
        }

        /// <summary>
        /// Three passes in this order: age or retire the existing particles, emit each context's
        /// remaining initial burst, then emit at the emission rate inside each context's emission
        /// window. The last two passes stop at the smaller of ParticleLimit and Capacity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds; for example, 16 becomes 0.016 seconds.
            float delta = frameTime * 0.001F;
            var invDelta = 1 / delta;

            // The particle buffer is pinned so that pointers into it stay valid while the loops
            // below write through them.
            fixed (byte* arrayPtr = layer.ParticlesData)
            {
                var array = (Particle16236616*)arrayPtr;
                var deathLayer = layer.DeathLayer;
                var emitter = layer.Emitter;

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle is still before its next keyframe's start time, it only
                    // moves and interpolates.
                    if (ProcessLifeTime(array + i, emitter.KeyFrames, delta))
                    {
                        StepParticle(emitter, array + i, delta);
                        continue;
                    }
                    else if (!NextKeyFrame(random, emitter, array + i))
                    {
                        // No keyframe is left, so the particle dies. A new emitter in the death
                        // layer picks up its final position, velocity, color, size and lifetime.
                        ref var emitterContext = ref deathLayer.AddEmitter();

                        emitterContext.Position = array[i].RenderPosition;
                        // Setting PrevPosition equal to Position makes the diff in InitParticle
                        // zero, so every death-emitted particle starts exactly at the dead
                        // particle's spot.
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Direction = array[i].Direction;
                        emitterContext.Color.R = array[i].ColorR;
                        emitterContext.Color.G = array[i].ColorG;
                        emitterContext.Color.B = array[i].ColorB;
                        emitterContext.Color.A = array[i].ColorA;
                        emitterContext.Size.X = array[i].SizeX;
                        emitterContext.Size.Y = array[i].SizeY;
                        emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                        emitterContext.EmitCount = 0;
                        emitterContext.LifeTime = array[i].LifeTime;
                        // A context that loses the probability roll starts at float.MinValue.
                        // Adding frame times leaves it far below any non-negative emitStartTime,
                        // so it only emits its initial burst.
                        emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount--;

                        // Swap-remove: the last live particle moves into this slot, so particle
                        // order is not kept. The i-- below then processes the moved particle.
                        array[i] = array[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back the delta that ProcessLifeTime just added. The repeat pass
                        // adds it again, so the particle ages by one delta toward its new
                        // keyframe.
                        array[i].ElapsedTime -= delta;
                    }

                    // Runs this index again, either with the swapped-in particle or with the same
                    // particle on its new keyframe. The loop ends once ParticlesCount falls to i.
                    i--;
                }

                var emittersArr = layer.EmitterContexts;

                // Emitted particles are written straight into the buffer at index ParticlesCount,
                // so the limit must never exceed the buffer's capacity.
                uint particleLimit = (uint)layer.Emitter.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emittersArr[i];

                    // Burst particles get an interpolation fraction of 0, so they sit at the
                    // context's current position. They are not stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, in origin, in transform, array + layer.ParticlesCount, 0);
                        NextKeyFrame(random, emitter, array + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate works as the seconds between emissions: the accumulator below gives
                // one particle each time it holds that much time. Zero or a negative value turns
                // rate emission off.
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emittersArr[i];
                        // A Duration of -1 means no limit. Otherwise a context stops rate emission
                        // once its elapsed time passes Duration.
                        float elapsedTime = emitterContext.ElapsedTime += delta;

                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                            continue;

                        // The window is a share of the context's lifetime. For example, percents
                        // of 0.2 and 0.8 with a lifetime of 5 emit from 1 s up to, but not
                        // including, 4 s.
                        float emitStartTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                        float emitEndTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime >= emitStartTime && emitterContext.ElapsedTime < emitEndTime)
                        {
                            // step adds this frame's time to the remainder carried over from the
                            // last frame. With EmitCount 0.002, delta 0.016 and rate 0.005, step
                            // is 0.018: three particles are emitted, leaving 0.013, 0.008 and
                            // 0.003, and 0.003 is carried over.
                            float step = emitterContext.EmitCount + delta;
                            while (step >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                step -= emissionRate;

                                // After the subtraction, step is how long ago in this frame the
                                // particle was emitted. step * invDelta turns that into the 0-to-1
                                // fraction (0.8125, 0.5 and 0.1875 in the example) that
                                // InitParticle uses to place it back along the emitter's path.
                                InitParticle(random, emitter, ref emitterContext, in origin, in transform, array + layer.ParticlesCount, step * invDelta);
                                NextKeyFrame(random, emitter, array + layer.ParticlesCount);

                                // The new particle is aged by its own emission age. If that
                                // already takes it past its next keyframe, ParticlesCount is not
                                // raised, so the slot is overwritten and the particle is dropped.
                                if (ProcessLifeTime(array + layer.ParticlesCount, emitter.KeyFrames, step))
                                {
                                    StepParticle(emitter, array + layer.ParticlesCount, step);
                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop can end with step still at or above the rate only when the
                            // particle limit stopped it. The modulo drops that backlog, so 0.018
                            // with a rate of 0.005 keeps 0.003 instead of releasing a burst later.
                            if (step >= emissionRate)
                                step %= emissionRate;

                            emitterContext.EmitCount = step;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time, then reports whether the particle is still before the start of the
        /// keyframe at KeyFrameIndex, which NextKeyFrame has already moved to the target keyframe.
        /// With a lifetime of 2 and StartTimePercent 0.5, this is true until an elapsed time of 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Color, size, rotation and frame change at
        /// their per-second rates. Velocity changes by semi-implicit Euler: acceleration first,
        /// then damping, then position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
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

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;

            // At the emit point the direction outward is undefined, so normalizing is skipped and
            // neither radial nor tangential acceleration applies there.
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                Vector2D pos;

                Vector2D.Normalize(in particle->Position, out pos);

                // (y, -x) is the outward unit vector turned a quarter circle, so TangentialAccel
                // pushes the particle around the emit point.
                Vector2D temp = new Vector2D(pos.Y, -pos.X);

                pos.X *= particle->RadialAccel;
                pos.Y *= particle->RadialAccel;

                temp.X *= particle->TangentialAccel;
                temp.Y *= particle->TangentialAccel;

                accel.X = pos.X + temp.X;
                accel.Y = pos.Y + temp.Y;
            }

            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            Vector2D magnetic;

            // The pull grows linearly with the distance from the particle's absolute position,
            // EmitPosition + Position, to MagneticPoint.
            magnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in accel, in magnetic, out accel);

            Vector2D airResistance;

            // Drag is proportional to the current velocity and opposite to it.
            airResistance.X = -particle->Direction.X * description.AirResistance;
            airResistance.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in accel, in airResistance, out accel);

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // The exponent is the step length in whole milliseconds, so 16.7 ms counts as 16 and a
            // step under 1 ms uses exponent 0.
            float mul = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0F));

            particle->Direction.X *= mul;
            particle->Direction.Y *= mul;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly without adding to the velocity, so it neither
            // carries over after the step nor is damped.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight starts at 0 at birth and reaches BlendAlphaMultiplier at the end of the
            // lifetime. Only RenderPosition is mixed with BlendPosition, so Position keeps
            // integrating freely, and the mix is computed again from scratch on every step.
            float magnetAlpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, magnetAlpha, out particle->RenderPosition);

            Vector2D turbulence;

            // Converts the render position to 0-to-1 coordinates inside TurbulenceArea. Turbulence
            // applies only when both coordinates fall in [0, 1).
            turbulence.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbulence.X >= 0.0F && turbulence.Y >= 0.0F && turbulence.X < 1.0F && turbulence.Y < 1.0F)
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
                // age and then stays at full strength.
                float alphaMultiplier = particle->ElapsedTime / description.TurbulenceFadeInTime;

                if (alphaMultiplier > 1.0F)
                    alphaMultiplier = 1.0F;

                var image = (byte*)description.TurbulenceMapImage;

                // The map holds one byte per pixel. The second sample swaps the two coordinates,
                // which gives a second value from the same map for the Y axis.
                float resX = image[(int)(turbulence.X * description.TurbulenceMapImageSize.Width) +
                    (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                float resY = image[(int)(turbulence.Y * description.TurbulenceMapImageSize.Width) +
                    (int)(turbulence.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

                resX *= 0.003921569F;
                resY *= 0.003921569F;

                turbulence.X = resX * 2 - 1;
                turbulence.Y = resY * 2 - 1;

                Vector2D.Multiply(in turbulence, description.TurbulenceAffectPosition * alphaMultiplier, out turbulence);
                Vector2D.Add(in particle->RenderPosition, in turbulence, out particle->RenderPosition);

                float multiplier = description.TurbulenceAffectSize * alphaMultiplier;

                // resX and resY are still in the 0-to-1 range here, because the position offset
                // was computed into turbulence. The same remap to -1..1 therefore applies: a byte
                // of 255 adds +multiplier and a byte of 0 adds -multiplier, with the size kept at
                // 0 or above.
                resX = resX * 2 - 1;
                resX *= multiplier;
                particle->RenderSizeX += resX;

                if (particle->RenderSizeX < 0.0F)
                    particle->RenderSizeX = 0.0F;

                resY = resY * 2 - 1;
                resY *= multiplier;
                particle->RenderSizeY += resY;

                if (particle->RenderSizeY < 0.0F)
                    particle->RenderSizeY = 0.0F;
            }
        }

        /// <summary>
        /// Moves the particle on to its next keyframe and sets per-second rates that bring each
        /// flagged property to that keyframe's value exactly when ProcessLifeTime turns false. It
        /// returns false only when the particle has run out of keyframes.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // The particle is finished when it is on the last keyframe and looping is off,
                // there are fewer than two keyframes, or the lifetime is not positive.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // On a loop only the index and the age go back to zero. The current color, size
                // and so on stay as they are and become the starting point for reaching keyframe
                // 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate toward the next
            // one. Unflagged properties get a rate of 0 and keep their values.
            var flags = current.UpdateFlags;

            particle->KeyFrameIndex++;

            float invTime, randomCenterAngle;
            float preColorR, preColorG, preColorB, preColorA;
            ref var next = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the target keyframe starts. With a lifetime
            // of 2, a target percent of 0.5 and an elapsed time of 0.2, it is 1/0.8 = 1.25, so
            // ColorA going from 1 to 0 gets a rate of -1.25 per second.
            invTime = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                // Color targets are multiplied by the particle's own mask, just as the starting
                // color was in InitParticle.
                preColorR = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (preColorR + next.ColorVariance.R * randomCenterAngle - particle->ColorR) * invTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                preColorG = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (preColorG + next.ColorVariance.G * randomCenterAngle - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                preColorB = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (preColorB + next.ColorVariance.B * randomCenterAngle - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                preColorA = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (preColorA + next.ColorVariance.A * randomCenterAngle - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * randomCenterAngle - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * randomCenterAngle - particle->SizeY) * invTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomCenterAngle = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * randomCenterAngle - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This factor is drawn whether or not Frame is flagged, so the number of draws per
            // call is the same on both branches.
            randomCenterAngle = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * randomCenterAngle - particle->Frame) * invTime;
            }
            else
            {
                // When Frame is not animated toward a target, the playback speed is rolled again
                // from the emitter's base speed and variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomCenterAngle;
            }

            return true;
        }
    }
}
