/*
 * Simulates one particle layer whose particles live as raw structs in the layer's byte buffer.
 * Update ages each particle, steps its motion, moves it on to its next key-frame segment, and
 * turns a particle that has no segment left into a new emitter context on the death layer. It then
 * spawns particles for each emitter context, first its pending initial count and then at the
 * emission rate. A new particle always goes through InitParticle and then NextKeyFrame before
 * StepParticle runs, because StepParticle applies the per-second rates that NextKeyFrame stores.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Specialized layer updater for particles laid out as <see cref="Particle5488712"/>.
    /// </summary>
    public class LayerUpdater1062455294 : LayerUpdater
    {
        /// <summary>
        /// Gets the size of the particle.
        /// </summary>
        /// <value>
        /// The size of the particle.
        /// </value>
        public override unsafe int ParticleSize
        {
            get
            {
                // Byte size of one particle struct, which is the stride Update relies on when it
                // reinterprets the layer's byte buffer as an array of these structs.
                return sizeof(Particle5488712);
            }
        }
        /// <summary>
        /// Initializes the particle.
        /// </summary>
        /// <param name="random">The random.</param>
        /// <param name="emitter">The emitter.</param>
        /// <param name="emitterContext">The emitter state.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="particle">The particle.</param>
        /// <param name="delta">Fraction of the way from the current emitter position back to the previous one.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D emitPosition;
            // Each random draw becomes a factor in (-1, 1] if NextFloat returns values in [0, 1).
            // Every property below is then its base value plus its variance times such a factor.
            float sign = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * sign;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D delta1;
            // The emit position is placed on the emitter's path: Position + (PrevPosition -
            // Position) * delta. With delta 0.25, Position (0,0) and PrevPosition (8,0), the
            // particle starts at (2,0).
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out delta1);
            Vector2D.Multiply(delta1, delta, out delta1);
            Vector2D.Add(emitterContext.Position, delta1, out (*particle).EmitPosition);

            // The emitter's shape function gives a local offset. This offset is jittered by
            // PositionVariance on each axis and shifted by the emitter position relative to
            // origin.
            emitter.Function.Function(random, emitter, out Vector2D result);
            emitPosition.X = random.NextFloat();
            result.X += (emitPosition.X * 2 - 1) * emitter.PositionVariance.X;
            result.X += emitter.EmitterPosition.X - origin.X;
            emitPosition.Y = random.NextFloat();
            result.Y += (emitPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
            result.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 linear part of the transform is applied, so Position stays an offset
            // relative to EmitPosition and carries no translation.
            particle->Position.X = transform.A * result.X + transform.B * result.Y;
            particle->Position.Y = transform.C * result.X + transform.D * result.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            sign = 1f - random.NextFloat() * 2;
            // The angle is in degrees and becomes a unit direction. It is then rotated by the same
            // transform, and any scaling in that transform also scales the speed applied below.
            MathHelper.CosSin(
                MathHelper.ToRadians(
                    emitter.Angle + emitter.AngleVariance * sign),
                    out float xcosa,
                    out float ysina);
            particle->Direction.X = transform.A * xcosa + transform.B * ysina;
            particle->Direction.Y = transform.C * xcosa + transform.D * ysina;

            sign = 1f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * sign;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            sign = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * sign;

            sign = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * sign;

            // A share of the emitter context's own velocity, set by SpeedInheritance, is added
            // after the speed scaling.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            sign = 1f - random.NextFloat() * 2;
            // Each color channel is blended between key frame 0 and the emitter context's color by
            // ColorInheritance, and then jittered. For example, with a key value of 1, a context
            // value of 0 and an inheritance of 0.25, the result is 0.75 plus variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * sign;

            sign = 1f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * sign;

            sign = 1f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * sign;

            sign = 1f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * sign;

            sign = 1f - random.NextFloat() * 2;
            // Only the X size is tracked. It is blended the same way as color, and the render size
            // starts out equal to it.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * sign;
            particle->RenderSizeX = particle->SizeX;

            sign = 1f - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * sign;
            sign = 1f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * sign;
        }

        /// <summary>
        /// Updates particles from the layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="random">The random.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="transform">The transform.</param>
        /// <param name="frameTime">Time in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {            
            // frameTime is converted from milliseconds to seconds, so 16 ms gives 0.016 s and an
            // inverse of 62.5. When frameTime is 0 the inverse is positive infinity.
            float timeInSeconds = frameTime * 0.001f;
            float inverseTimeInSeconds = 1f / timeInSeconds;
            // The buffer is pinned so the struct pointer stays valid for the whole update. Writes
            // only reach indexes below particleLimit, which is capped at layer.Capacity.
            fixed (byte* parray = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)parray;
                Layer deadLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;

                // ParticlesCount is read again on every pass because removals shrink it inside the
                // loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // When this returns true, the particle is still inside its current key-frame
                    // segment and is simulated for the full frame time.
                    if (ProcessLifeTime(particles + i, emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // no further key frame: the particle dies and becomes an emitter of the death layer
                        if (!NextKeyFrame(random, emitter, particles + i))
                        {
                            // The dead particle's position, velocity, color, size and lifetime are
                            // copied into a fresh emitter context on the death layer.
                            ref EmitterContext emitterContext = ref deadLayer.AddEmitter();                            
                            emitterContext.Position = particles[i].RenderPosition;
                            // Setting PrevPosition equal to Position means that interpolating
                            // along the path inside this new context starts out with no trail.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].SizeX;

                            // The new context always gets the death layer's initial burst count,
                            // whatever the probability roll below decides.
                            emitterContext.EmitParticleCount = deadLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed roll sets ElapsedTime to float.MinValue. Adding frame times
                            // keeps it far below any start time built from non-negative
                            // percentages and lifetimes, so only the rate-based emission of that
                            // context is suppressed.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deadLayer.Emitter.EmitProbability) ? 0 : float.MinValue;

                            layer.ParticlesCount--; // removes the dead particle
                            // Removal overwrites the slot with the last live particle, so particle
                            // order is not kept.
                            particles[i] = particles[layer.ParticlesCount]; // swap old and last alive particle
                        }
                        else
                        {
                            // Time is taken back here because the i-- below makes ProcessLifeTime
                            // add this frame's time again for the same particle. Without this, the
                            // frame would be counted twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // The same slot is processed again. That slot now holds either the
                        // particle swapped in from the end or the same particle in its new
                        // segment. If the removed particle was the last one, the shrunk count ends
                        // the loop.
                        i--;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a huge unsigned number through the cast and is
                // then capped at Capacity. For example, -1 becomes 4294967295.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // This is the initial burst: pending particles are created at the current emitter
                // position (delta 0). If the limit stops the burst, the remaining
                // EmitParticleCount stays on the context for the next update.
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
                        // This moves the new particle from key frame 0 into the segment toward key
                        // frame 1 and sets its rates.
                        NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the number of seconds between particles, because the loop
                // below collects time and spends e seconds per particle.
                float e = emitter.EmissionRate;
                if (e > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's age advances here, so it only advances while EmissionRate
                        // is positive.
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);

                        // A Duration of -1 means the emitter never stops. Otherwise emission stops
                        // once the context's age is past Duration.
                        if (emitter.Duration == -1 || elapsedTime <= emitter.Duration)
                        {
                            // The emission window is a slice of the context's lifetime. With a
                            // lifetime of 4 s and percents 0.25 and 0.5, particles emit while the
                            // age is in [1, 2).
                            float timeFrom = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float timeTo = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= timeFrom &&
                                emitterContext.ElapsedTime < timeTo)
                            {
                                // Leftover time from the last frame is added to this frame's time.
                                // For example, with e = 0.01, a leftover of 0.005 and a frame of
                                // 0.016, the total is 0.021, which gives two particles and leaves
                                // 0.001.
                                float emitCount = emitterContext.EmitCount + timeInSeconds;
                                while (emitCount >= e && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= e;

                                    // The time left after subtracting e is the part of this frame
                                    // that the particle has already lived. Taken as a fraction of
                                    // the frame, it places the particle back along the emitter's
                                    // path. In the example above, 0.011 * 62.5 = 0.6875 puts the
                                    // first particle 68.75% of the way toward PrevPosition.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * inverseTimeInSeconds);
                                    NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                                    // The particle is then simulated for that same leftover time.
                                    // It is only counted if its first segment is still running.
                                    // Otherwise its slot is reused by the next particle.
                                    if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, emitCount))
                                    {
                                        StepParticle(emitter, particles + layer.ParticlesCount, emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // When the particle limit stops the loop, whole intervals are
                                // dropped so they do not burst out later. With e = 0.01, a total
                                // of 0.035 keeps 0.005.
                                if (emitCount >= e)
                                    emitCount %= e;
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Processes the life time.
        /// </summary>
        /// <param name="particle">The particle.</param>
        /// <param name="keyFrames">The key frames.</param>
        /// <param name="timeInSeconds">Time in seconds..</param>
        /// <returns>
        /// False if time limit exceeded.
        /// </returns>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // KeyFrameIndex already points at the key frame this segment ends on. With LifeTime 2
            // and StartTimePercent 0.5, the result stays true while the elapsed time is under 1 s.
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Simulates the particle.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="particle">The particle.</param>
        /// <param name="timeInSeconds">Time in seconds.</param>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial acceleration points along the offset from the emit point, and tangential
            // acceleration points along that direction turned by -90°. Both are skipped while the
            // offset is zero, so a zero vector is never normalized.
            Vector2D resultAcceleration = Vector2D.Zero;
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize((*particle).Position, out Vector2D p1);
                Vector2D p2 = new Vector2D(p1.Y, -p1.X);
                p1.X *= (*particle).RadialAccel;
                p1.Y *= (*particle).RadialAccel;
                p2.X *= (*particle).TangentialAccel;
                p2.Y *= (*particle).TangentialAccel;
                resultAcceleration.X = p1.X + p2.X;
                resultAcceleration.Y = p1.Y + p2.Y;
            }
            // Gravity is constant. The magnetic pull grows with the distance from the particle's
            // unblended position (EmitPosition + Position) to MagneticPoint.
            resultAcceleration.X += description.Gravity.X;
            resultAcceleration.Y += description.Gravity.Y;
            Vector2D magnetVector;
            magnetVector.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            magnetVector.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            Vector2D.Add(resultAcceleration, magnetVector, out resultAcceleration);
            Vector2D airResistance;
            // Air resistance opposes the velocity in proportion to it and is applied as part of
            // the acceleration.
            airResistance.X = -(*particle).Direction.X * description.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(resultAcceleration, airResistance, out resultAcceleration);
            (*particle).Direction.X += resultAcceleration.X * timeInSeconds;
            (*particle).Direction.Y += resultAcceleration.Y * timeInSeconds;
            // The damping exponent is the frame time in whole milliseconds. With a viscosity of
            // 0.999, a 16 ms frame scales the velocity by about 0.984, and any frame shorter than
            // 1 ms gives an exponent of 0.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            (*particle).Direction.X *= viscosity;
            (*particle).Direction.Y *= viscosity;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The blend fraction grows with age. At an elapsed time of 1 s, a lifetime of 2 s and
            // a multiplier of 0.5, it is 0.25. The blend changes only RenderPosition, so the
            // physics in Position is not affected.
            float blendPos = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, description.BlendPosition, blendPos, out (*particle).RenderPosition);

            Vector2D pos;
            // The render position is mapped into the turbulence area, so only points whose
            // normalized coordinates lie in [0, 1) on both axes sample the map.
            pos.X = ((*particle).RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            pos.Y = ((*particle).RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (pos.X >= 0 &&
                pos.Y >= 0 &&
                pos.X < 1 &&
                pos.Y < 1)
            {
                // Turbulence fades in over TurbulenceFadeInTime and stays at full strength after
                // that time.
                float elapsed = (*particle).ElapsedTime / description.TurbulenceFadeInTime;
                if (elapsed > 1) elapsed = 1;
                byte* pimg = (byte*)description.TurbulenceMapImage;
                // The map is read as one byte per pixel, row-major with Width as the row stride.
                // The second sample uses the same lookup with the normalized coordinates swapped.
                float pixr = pimg[(int)(pos.X * description.TurbulenceMapImageSize.Width) + (int)(pos.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                float pixg = pimg[(int)(pos.Y * description.TurbulenceMapImageSize.Width) + (int)(pos.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // Bytes are mapped to about -1..1: 0 gives -1, 255 gives 1, and 128 gives about
                // 0.004.
                pixr *= (1f / 255);
                pixg *= (1f / 255);
                pos.X = pixr * 2 - 1;
                pos.Y = pixg * 2 - 1;
                // The offset is added to RenderPosition only, so it is rebuilt from Position on
                // every step and does not build up over time.
                Vector2D.Multiply(pos, description.TurbulenceAffectPosition * elapsed, out pos);
                Vector2D.Add((*particle).RenderPosition, pos, out (*particle).RenderPosition);
                // Size turbulence reuses the first sample, and the render size is clamped so it
                // never goes below 0.
                float sizeAffect = description.TurbulenceAffectSize * elapsed;
                pixr = pixr * 2 - 1;
                pixr *= sizeAffect;
                (*particle).RenderSizeX += pixr;
                if ((*particle).RenderSizeX < 0)
                    (*particle).RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Advances the particle to the next key frame.
        /// </summary>
        /// <param name="random">The random.</param>
        /// <param name="emitter">The emitter.</param>
        /// <param name="particle">The particle.</param>
        /// <returns>
        /// False, if you can not go further.
        /// </returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {            
            // At the last key frame there is no segment to enter; with Loopback the particle
            // restarts at key frame 0 with its elapsed time reset. A particle with no lifetime
            // ends even with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // Loopback also needs at least two key frames, because the code below reads the
                // frame after index 0.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0) return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }            

            // The flags of the key frame being left decide which channels change during the new
            // segment. Any channel whose flag is unset gets a rate of 0 and holds its value.
            ref KeyFrame2 keyFrame1 = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            ParticlesFlags flag = keyFrame1.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float delta, sign, v1, v2, v3, v4;
            
            ref KeyFrame2 keyFrame2 = ref emitter.KeyFrames[(*particle).KeyFrameIndex];

            // This is the reciprocal of the seconds remaining until the target key frame. With
            // LifeTime 2, a StartTimePercent of 0.75 and an elapsed time of 1, it is 1/0.5 = 2. A
            // color moving from 0.4 to 0.8 then gets a rate of 0.8 per second and arrives exactly
            // as the segment ends.
            delta = 1f / (keyFrame2.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            
            if ((flag & ParticlesFlags.ColorR) != 0)
            {
                // A fresh variance factor is drawn for each segment's target, so a particle can
                // reach a different value at each key frame.
                sign = 1f - random.NextFloat() * 2;
                v1 = keyFrame2.Color.R;
                (*particle).DeltaColorR = (v1 + keyFrame2.ColorVariance.R * sign - (*particle).ColorR) * delta;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            if ((flag & ParticlesFlags.ColorG) != 0)
            {
                sign = 1f - random.NextFloat() * 2;
                v2 = keyFrame2.Color.G;
                (*particle).DeltaColorG = (v2 + keyFrame2.ColorVariance.G * sign - (*particle).ColorG) * delta;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            if ((flag & ParticlesFlags.ColorB) != 0)
            {
                sign = 1f - random.NextFloat() * 2;
                v3 = keyFrame2.Color.B;
                (*particle).DeltaColorB = (v3 + keyFrame2.ColorVariance.B * sign - (*particle).ColorB) * delta;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            if ((flag & ParticlesFlags.ColorA) != 0)
            {
                sign = 1f - random.NextFloat() * 2;
                v4 = keyFrame2.Color.A;
                (*particle).DeltaColorA = (v4 + keyFrame2.ColorVariance.A * sign - (*particle).ColorA) * delta;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            if ((flag & ParticlesFlags.SizeX) != 0)
            {
                sign = 1f - random.NextFloat() * 2;
                (*particle).DeltaSizeX = (keyFrame2.Size.X + keyFrame2.SizeVariance.X * sign - (*particle).SizeX) * delta;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }
            
            // This draw happens whether or not the Frame flag is set. Without the flag, the frame
            // speed is drawn again from the emitter's base value and variance instead of being
            // aimed at the key frame.
            sign = 1f - random.NextFloat() * 2;
            if ((flag & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * sign - (*particle).Frame) * delta;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * sign;
            }
            // The particle is now inside a valid segment, and ProcessLifeTime will compare against
            // its new target key frame.
            return true;
        }
    }
}
