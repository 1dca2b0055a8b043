/*
 * Advances one particle layer per frame over a raw buffer of Particle7585864 records. Update first
 * ages every live particle: it steps the particle through the forces, moves it to its next
 * keyframe segment, or removes it when no segment is left. It then emits queued bursts and
 * time-rate particles from each emitter context, up to the particle limit. InitParticle seeds a
 * record from the Emitter description with randomized variances. NextKeyFrame must follow it so
 * that LifeTime and the per-second deltas are set. StepParticle integrates force, damping,
 * position, color, size and frame.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater24364028 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle7585864 record; Update reads ParticlesData as a packed array of
        /// this struct through pointer casts, so the two must agree.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle7585864); }
        }

        /// <summary>
        /// Sets every field StepParticle reads except LifeTime and the deltas, which NextKeyFrame
        /// fills; the order of random draws fixes which value each property gets, so reordering
        /// changes the results for a given seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle7585864* particle)
        {
            Emitter description = layer.Emitter;

            // Index 0 marks the start of segment 0 to 1, which NextKeyFrame opens by reading
            // KeyFrames[0] and moving to KeyFrames[1].
            particle->KeyFrameIndex = 0;

            // The emitter context position is kept apart from Position, which holds only the
            // transformed offset from it.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            {
                Vector2D position2;

                // Two draws give a point in the unit square; Function turns it and
                // PositionVariance into an offset from the emitter.
                position2.X = random.NextFloat();
                position2.Y = random.NextFloat();

                description.Function(in position2, in description.PositionVariance, out var pos);

                // Shifting by EmitterPosition minus origin puts the offset in origin-relative
                // space, e.g. EmitterPosition (10, 0) and origin (4, 0) add (6, 0).
                pos.X += description.EmitterPosition.X - origin.X;
                pos.Y += description.EmitterPosition.Y - origin.Y;

                // Only the 2x2 part A, B, C, D is applied, so the transform rotates, scales or
                // skews the offset but never translates it.
                particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
                particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            }

            {
                // Maps draw r to 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives -0.5, spreading
                // each variance on both sides of its base; every property takes a fresh draw.
                float variance = 1.0f - (random.NextFloat() * 2.0f);

                // Angle is in degrees; the heading passes through the same linear transform as the
                // position, so a rotated or mirrored layer launches particles to match.
                MathHelper.CosSin(
                    MathHelper.ToRadians(description.Angle + description.AngleVariance * variance),
                    out var cos, out var sin);

                particle->Direction.X = transform.A * cos + transform.B * sin;
                particle->Direction.Y = transform.C * cos + transform.D * sin;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Speed scales the transformed heading into the velocity, e.g. Speed 100,
                // SpeedVariance 20 and variance 0.5 give 110.
                float speed = description.Speed + description.SpeedVariance * variance;

                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;
            }

            {
                float variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Radial and tangential accelerations are fixed for the particle's life and feed
                // the gravity-mode force in StepParticle.
                particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * variance;

                // LifeTime stays 0 if NextKeyFrame finds no segment, so the next aging pass with
                // positive time drives it negative and removes the particle.
                particle->LifeTime = 0.0f;
            }

            {
                float variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Starting color, size and frame come from keyframe 0 plus variance, so KeyFrames
                // needs at least one entry.
                particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Kept only when NextKeyFrame finds no further segment; otherwise NextKeyFrame
                // overwrites FrameSpeed.
                particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * variance;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds. Aging runs before emission, so particles emitted by rate,
        /// which are already stepped by their age within the frame, are not stepped a second time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Converts milliseconds to seconds: 16 ms becomes 0.016.
            float time = frameTime * 0.001f;

            // ParticlesData stays pinned for the whole update because every pass reads and writes
            // it through raw pointers.
            fixed (void* particles = layer.ParticlesData)
            {
                Particle7585864* particlesPtr = (Particle7585864*)particles;

                // Particle life and step update.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime takes the frame time off the segment's remaining time; while
                    // that stays at or above zero the particle is stepped by the full frame.
                    if (ProcessLifeTime(particlesPtr + i, time))
                    {
                        StepParticle(layer.Emitter, particlesPtr + i, time);
                    }
                    else if (NextKeyFrame(random, layer, particlesPtr + i) == false)
                    {
                        // Swap-remove: the last live record overwrites slot i and i is decremented
                        // so the moved record is still aged this frame; particle order is not
                        // kept.
                        layer.ParticlesCount--;
                        particlesPtr[i] = particlesPtr[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // After a keyframe advance the same slot is revisited. This frame's time
                        // is given back first, so the new LifeTime absorbs it once and the
                        // particle is stepped once. A negative segment lifetime would make this
                        // repeat until keyframes run out or, with Loopback, without end.
                        particlesPtr[i].LifeTime += time;
                        i--;
                    }
                }

                // Emitter Context.
                var context = layer.EmitterContexts;
                var limit = layer.Emitter.ParticleLimit;
                // The unsigned compare also catches a negative ParticleLimit: -1 becomes
                // 4294967295, exceeds Capacity, and the limit falls back to Capacity, keeping
                // every write inside the buffer's capacity.
                if ((uint)limit > layer.Capacity)
                {
                    limit = (int)layer.Capacity;
                }

                // (Position Only) Emit particle.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Queued bursts drain from EmitParticleCount; if the limit stops the loop, the
                    // rest of the count waits for later frames. These particles are not stepped
                    // this frame.
                    for (; context[i].EmitParticleCount > 0 && layer.ParticlesCount < limit; context[i].EmitParticleCount--)
                    {
                        InitParticle(random, layer, in context[i].Position, in origin, in transform, particlesPtr + layer.ParticlesCount);
                        // Opens segment 0 to 1; a false result is ignored and leaves LifeTime 0,
                        // so the particle is removed on its next aging pass.
                        NextKeyFrame(random, layer, particlesPtr + layer.ParticlesCount);
                        layer.ParticlesCount++;
                    }
                }

                // Emit particle.
                var emissionRate = layer.Emitter.EmissionRate;
                // EmissionRate is seconds per particle, compared with accumulated time; zero or
                // below turns timed emission off.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // ElapsedTime keeps growing after Duration has passed, so a finished
                        // context stays finished.
                        float elapsedTime = (context[i].ElapsedTime += time);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 means no end; otherwise timed emission stops once
                        // ElapsedTime exceeds Duration seconds.
                        if (layer.Emitter.Duration == -1 || elapsedTime <= layer.Emitter.Duration)
                        {
                            // EmitCount carries leftover time between frames: leftover 0.004 plus
                            // 0.016 gives 0.020, which at a rate of 0.01 emits two particles.
                            float emit_timestep = context[i].EmitCount + time;

                            while (emit_timestep >= emissionRate && layer.ParticlesCount < limit)
                            {
                                // What remains after subtracting is the particle's age within this
                                // frame: in the example the first is stepped 0.010 s and the
                                // second 0 s.
                                emit_timestep -= emissionRate;

                                InitParticle(random, layer, in context[i].Position, in origin, in transform, particlesPtr + layer.ParticlesCount);
                                NextKeyFrame(random, layer, particlesPtr + layer.ParticlesCount);

                                // A particle whose first segment is shorter than its in-frame age
                                // is not counted, and the next InitParticle overwrites its slot.
                                if (ProcessLifeTime(particlesPtr + layer.ParticlesCount, emit_timestep))
                                {
                                    StepParticle(layer.Emitter, particlesPtr + layer.ParticlesCount, emit_timestep);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops emission, whole periods of backlog are dropped
                            // so they do not burst out later: 0.035 at a rate of 0.01 keeps 0.005.
                            if (emit_timestep >= emissionRate)
                                emit_timestep %= emissionRate;

                            context[i].EmitCount = emit_timestep;
                        }
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle7585864* particle, float timeInSeconds)
        {
            // Exactly zero still counts as alive.
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0.0f;
        }

        /// <summary>
        /// Sums gravity-mode, gravity, turbulence and magnetic forces into an acceleration, adds it
        /// to Direction as velocity, damps it, then advances position and the keyframe-driven
        /// values by explicit steps of timeInSeconds.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;

            // Gravity mode.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Position is relative to the emit point, so radial force acts along the line from
                // it and tangential force at right angles; a zero position has no direction and
                // gets neither.
                Vector2D.Normalize(in particle->Position, out var frequency);
                // (y, -x) is perpendicular to the radial unit vector.
                Vector2D tangential = new Vector2D(frequency.Y, -frequency.X);

                frequency.X *= particle->RadialAccel;
                frequency.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                force.X = frequency.X + tangential.X;
                force.Y = frequency.Y + tangential.Y;
            }

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            // Turbulence
            Vector2D sample;

            // Normalizes the position inside TurbulenceArea; the map is read only when both
            // coordinates fall in [0, 1).
            sample.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            sample.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (sample.X >= 0.0f && sample.Y >= 0.0f && sample.X < 1.0f && sample.Y < 1.0f)
            {
                unsafe
                {
                    // With a 128 by 64 map and sample (0.5, 0.25), the byte read is at 64 + 16 *
                    // 128 = 2112.
                    var image = (byte*)description.TurbulenceMapImage;

                    // Indexes one byte per pixel in row-major order: x times width plus y times
                    // height times width, each truncated to a whole column and row.
                    image += (int)(sample.X * description.TurbulenceMapImageSize.Width) + (int)(sample.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                    // Byte values 0 to 255 map to angles 0 to 2π, e.g. 64 gives about 1.58 rad;
                    // the resulting unit vector is scaled by TurbulenceForce.
                    MathHelper.CosSin((float)(image[0]) / 255.0f * 6.2831855f, out sample.X, out sample.Y);

                    Vector2D.Multiply(in sample, description.TurbulenceForce, out sample);

                    Vector2D.Add(in force, in sample, out force);
                }
            }

            // Magnetic force.
            float magneticX, magneticY;

            // The pull grows linearly with distance to MagneticPoint, like a spring; a negative
            // MagneticForce pushes away.
            magneticX = description.MagneticPoint.X - particle->Position.X;
            magneticY = description.MagneticPoint.Y - particle->Position.Y;
            if (magneticX != 0.0f || magneticY != 0.0f)
            {
                force.X += magneticX * description.MagneticForce;
                force.Y += magneticY * description.MagneticForce;
            }

            // Apply force.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // Viscosity. (trying to avoid direction's explode)
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));

            // The exponent is the step in whole milliseconds, so a 0.016 s step uses Viscosity to
            // the 16th, and a step under 1 ms uses exponent 0.
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Position moves by the updated, damped velocity, not the velocity from before the
            // step.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // NextKeyFrame set these deltas so the values reach the next keyframe's targets when
            // the segment's LifeTime runs out.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            // FrameSpeed is either the rate toward the target frame or the emitter's FrameSpeed,
            // as NextKeyFrame chose.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Opens the segment from KeyFrames[KeyFrameIndex] to the next entry and returns true; it
        /// returns false and changes nothing when the particle is at the last keyframe and cannot
        /// loop. Flags and lifetime come from the segment's start, targets from its end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping restarts at segment 0 to 1 from the particle's current values, not its
                // starting ones; a single keyframe never forms a segment.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            ParticlesFlags flags;
            float timeInSeconds, variance;
            fixed (KeyFrame* desc1Ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = desc1Ptr->UpdateFlags;

                // The variance is scaled by the raw draw, so it can only lengthen the segment:
                // LifeTime 2, LifeTimeVariance 1 and draw 0.5 give 2.5 s.
                particle->LifeTime = desc1Ptr->LifeTime + desc1Ptr->LifeTimeVariance * random.NextFloat();
            }

            // The reciprocal of the segment length turns a total change into a per-second rate.
            timeInSeconds = 1.0f / particle->LifeTime;

            particle->KeyFrameIndex += 1;
            fixed (KeyFrame* desc2Ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                {
                    if ((flags & ParticlesFlags.ColorR) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);

                        float color1R = desc2Ptr->Color.R;
                        // Delta is (target - current) / LifeTime, e.g. ColorR 1.0 toward 0.2 over
                        // 2 s gives -0.4 per second.
                        particle->DeltaColorR = ((color1R + desc2Ptr->ColorVariance.R * variance) - particle->ColorR) * timeInSeconds;
                    }
                    else
                    {
                        // With the flag clear, the channel holds its value through the segment.
                        particle->DeltaColorR = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.ColorG) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);

                        float color1G = desc2Ptr->Color.G;
                        particle->DeltaColorG = ((color1G + desc2Ptr->ColorVariance.G * variance) - particle->ColorG) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaColorG = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.ColorB) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);

                        float color1B = desc2Ptr->Color.B;
                        particle->DeltaColorB = ((color1B + desc2Ptr->ColorVariance.B * variance) - particle->ColorB) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaColorB = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.ColorA) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);

                        float color1A = desc2Ptr->Color.A;
                        particle->DeltaColorA = ((color1A + desc2Ptr->ColorVariance.A * variance) - particle->ColorA) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaColorA = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.SizeX) != 0)
                    {
                        // Size channels draw with NextDouble cast to float, but use the same 1 -
                        // 2r mapping.
                        variance = 1.0f - ((float)random.NextDouble() * 2.0f);
                        particle->DeltaSizeX = ((desc2Ptr->Size.X + desc2Ptr->SizeVariance.X * variance) - particle->SizeX) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaSizeX = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.SizeY) != 0)
                    {
                        variance = 1.0f - ((float)random.NextDouble() * 2.0f);
                        particle->DeltaSizeY = ((desc2Ptr->Size.Y + desc2Ptr->SizeVariance.Y * variance) - particle->SizeY) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaSizeY = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.Frame) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);
                        // The rate that reaches the target frame at the segment's end, replacing
                        // the emitter rate.
                        particle->FrameSpeed = (desc2Ptr->Frame + desc2Ptr->FrameVariance * variance - particle->Frame) * timeInSeconds;
                    }
                    else
                    {
                        // Without the Frame flag the emitter's base FrameSpeed applies, and the
                        // variance drawn in InitParticle is dropped.
                        particle->FrameSpeed = layer.Emitter.FrameSpeed;
                    }
                }
            }

            return true;
        }
    }
}
