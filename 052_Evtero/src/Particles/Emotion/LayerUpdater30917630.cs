/*
 * Advances one particle layer per frame over a raw buffer of Particle14139464 records. Update ages
 * and steps or re-keys live particles, then runs burst emission and timed emission up to the
 * particle limit. Each starting color is tinted by a ColorMaskImage pixel picked from the same
 * random sample that places the particle. The tint is stored in the particle, so every later
 * keyframe color target is tinted the same way. Each particle that runs out of keyframes during
 * aging adds an emitter to DeathLayer at its final position. A rotation channel stands where a
 * second size axis would be.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater30917630 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle14139464 record; Update treats ParticlesData as a packed array
        /// of this struct, so the two must match.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle14139464); }
        }

        /// <summary>
        /// Fills every field StepParticle reads except LifeTime and the deltas, which NextKeyFrame
        /// sets; the order of random draws decides which value each property gets for a given seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle14139464* particle)
        {
            Emitter description = layer.Emitter;

            // Index 0 marks the start of segment 0 to 1, which NextKeyFrame opens.
            particle->KeyFrameIndex = 0;

            // The emitter context position is kept apart from Position, which holds only the
            // transformed offset and is added back when a death emitter is placed.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            // The unit-square sample sits outside the position block because the color mask reuses
            // it, tying the tint to where in the emission shape the particle starts.
            Vector2D position2;

            position2.X = random.NextFloat();
            position2.Y = random.NextFloat();

            {
                // Function turns the sample and PositionVariance into an offset from the emitter.
                description.Function(in position2, in description.PositionVariance, out var pos);

                // Moves the offset into origin-relative space, e.g. EmitterPosition (10, 0) and
                // origin (4, 0) add (6, 0).
                pos.X += description.EmitterPosition.X - origin.X;
                pos.Y += description.EmitterPosition.Y - origin.Y;

                // Only the linear part A, B, C, D is applied; the transform never translates the
                // offset.
                particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
                particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            }

            {
                // Maps draw r to 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives -0.5; each
                // property takes a fresh draw.
                float variance = 1.0f - (random.NextFloat() * 2.0f);

                // Angle is in degrees, and the heading is transformed like the position.
                MathHelper.CosSin(
                    MathHelper.ToRadians(description.Angle + description.AngleVariance * variance),
                    out var cos, out var sin);

                particle->Direction.X = transform.A * cos + transform.B * sin;
                particle->Direction.Y = transform.C * cos + transform.D * sin;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Speed 100, SpeedVariance 20 and variance 0.5 give a velocity of length 110.
                float speed = description.Speed + description.SpeedVariance * variance;

                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;
            }

            {
                float variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Radial and tangential accelerations are fixed for the particle's life and feed
                // the gravity-mode force.
                particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * variance;

                // Stays 0 if NextKeyFrame finds no segment, so the next aging pass with positive
                // time removes the particle.
                particle->LifeTime = 0.0f;
            }

            // Image color mask.
            {
                // Scaling by size minus one keeps indices inside the image: a 100 by 50 mask with
                // sample (0.5, 0.5) gives cx 49, cy 24 and pixel 49 + 24 * 100 = 2449.
                int cx = (int)(position2.X * (description.ColorMaskImageSize.Width - 1));
                int cy = (int)(position2.Y * (description.ColorMaskImageSize.Height - 1));
                // Each pixel is read as one 32-bit value and converted through Color into float
                // channels.
                uint* source = (uint*)description.ColorMaskImage;
                source += cx + cy * description.ColorMaskImageSize.Width;
                var mask = new ColorF(new Color(*source));

                float variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Variance is added after tinting and is not scaled by the mask: Color.R 1.0, mask
                // 0.5, ColorVariance.R 0.2 and variance 0.5 give 0.6.
                particle->ColorMaskR = mask.R;
                particle->ColorR = description.KeyFrames[0].Color.R * mask.R + description.KeyFrames[0].ColorVariance.R * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorMaskG = mask.G;
                particle->ColorG = description.KeyFrames[0].Color.G * mask.G + description.KeyFrames[0].ColorVariance.G * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorMaskB = mask.B;
                particle->ColorB = description.KeyFrames[0].Color.B * mask.B + description.KeyFrames[0].ColorVariance.B * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->ColorMaskA = mask.A;
                particle->ColorA = description.KeyFrames[0].Color.A * mask.A + description.KeyFrames[0].ColorVariance.A * variance;
            }

            {
                float variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Rotate starts from keyframe 0 plus variance; NextKeyFrame gives it a rate only
                // when the start keyframe has the Rotate flag.
                particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * variance;

                variance = 1.0f - (random.NextFloat() * 2.0f);
                // Kept only if NextKeyFrame finds no segment; otherwise NextKeyFrame replaces it.
                particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * variance;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds. Aging runs before emission, so particles emitted by rate
        /// are stepped only by their age within the frame and not a second time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // 16 ms becomes 0.016 s.
            float time = frameTime * 0.001f;

            // ParticlesData stays pinned for the whole update because every pass accesses it
            // through raw pointers.
            fixed (void* particles = layer.ParticlesData)
            {
                Particle14139464* particlesPtr = (Particle14139464*)particles;

                // DeathLayer receives one emitter for each particle that runs out of keyframes in
                // the aging pass below.
                var deathLayer = layer.DeathLayer;

                // Particle life and step update.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the segment's remaining time stays at or above zero, the particle is
                    // stepped by the full frame.
                    if (ProcessLifeTime(particlesPtr + i, time))
                    {
                        StepParticle(layer.Emitter, particlesPtr + i, time);
                    }
                    else if (NextKeyFrame(random, layer, particlesPtr + i) == false)
                    {
                        // The emitter is placed at the emit position plus the particle's
                        // transformed offset. Particles dropped during emission never reach this
                        // line.
                        deathLayer.AddEmitter(particlesPtr[i].EmitPosition + particlesPtr[i].Position);
                        layer.ParticlesCount--;
                        // Swap-remove: the last record fills slot i, and i is decremented so the
                        // moved record is still aged this frame.
                        particlesPtr[i] = particlesPtr[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // The slot is revisited so the new segment's LifeTime absorbs this frame's
                        // time, given back here, once; a negative segment lifetime would repeat
                        // this without end under Loopback.
                        particlesPtr[i].LifeTime += time;
                        i--;
                    }
                }

                // Emitter Context.
                var context = layer.EmitterContexts;
                var limit = layer.Emitter.ParticleLimit;
                // The unsigned compare maps a negative ParticleLimit such as -1 to 4294967295, so
                // it too falls back to Capacity and writes stay inside the buffer.
                if ((uint)limit > layer.Capacity)
                {
                    limit = (int)layer.Capacity;
                }

                // (Position Only) Emit particle.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Queued bursts drain from EmitParticleCount; anything the limit blocks waits
                    // for later frames, and these particles are not stepped now.
                    for (; context[i].EmitParticleCount > 0 && layer.ParticlesCount < limit; context[i].EmitParticleCount--)
                    {
                        InitParticle(random, layer, in context[i].Position, in origin, in transform, particlesPtr + layer.ParticlesCount);
                        // A false result is ignored and leaves LifeTime 0, so the next aging pass
                        // removes the particle and adds a death emitter for it.
                        NextKeyFrame(random, layer, particlesPtr + layer.ParticlesCount);
                        layer.ParticlesCount++;
                    }
                }

                // Emit particle.
                var emissionRate = layer.Emitter.EmissionRate;
                // EmissionRate is seconds per particle; zero or below disables timed emission.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // ElapsedTime keeps growing past Duration, so a context that has finished
                        // stays finished.
                        float elapsedTime = (context[i].ElapsedTime += time);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 means emit without end.
                        if (layer.Emitter.Duration == -1 || elapsedTime <= layer.Emitter.Duration)
                        {
                            // Leftover 0.004 plus 0.016 gives 0.020, which at a rate of 0.01 emits
                            // two particles.
                            float emit_timestep = context[i].EmitCount + time;

                            while (emit_timestep >= emissionRate && layer.ParticlesCount < limit)
                            {
                                // The time left after subtracting is this particle's age within
                                // the frame: 0.010 s for the first in the example, 0 s for the
                                // second.
                                emit_timestep -= emissionRate;

                                InitParticle(random, layer, in context[i].Position, in origin, in transform, particlesPtr + layer.ParticlesCount);
                                NextKeyFrame(random, layer, particlesPtr + layer.ParticlesCount);

                                // A particle that outlives its first segment within the frame is
                                // not counted; its slot is overwritten, and no death emitter is
                                // added.
                                if (ProcessLifeTime(particlesPtr + layer.ParticlesCount, emit_timestep))
                                {
                                    StepParticle(layer.Emitter, particlesPtr + layer.ParticlesCount, emit_timestep);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Backlog stopped by the limit is cut to under one period, e.g. 0.035
                            // at a rate of 0.01 keeps 0.005.
                            if (emit_timestep >= emissionRate)
                                emit_timestep %= emissionRate;

                            context[i].EmitCount = emit_timestep;
                        }
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle14139464* particle, float timeInSeconds)
        {
            // Exactly zero still counts as alive.
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0.0f;
        }

        /// <summary>
        /// Sums the forces into an acceleration, applies it to Direction as velocity, damps it,
        /// then advances position, color, size, rotation and frame over timeInSeconds.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;

            // Gravity mode.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Position is relative to the emit point; a zero offset has no direction and gets
                // no radial or tangential push.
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

            // The map is read only when both normalized coordinates fall in [0, 1).
            sample.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            sample.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (sample.X >= 0.0f && sample.Y >= 0.0f && sample.X < 1.0f && sample.Y < 1.0f)
            {
                unsafe
                {
                    // A 128 by 64 map with sample (0.5, 0.25) reads byte 64 + 16 * 128 = 2112.
                    var image = (byte*)description.TurbulenceMapImage;

                    // Row-major, one byte per pixel, with column and row each truncated to a whole index.
                    image += (int)(sample.X * description.TurbulenceMapImageSize.Width) + (int)(sample.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                    // Bytes 0 to 255 become angles 0 to 2π, e.g. 64 gives about 1.58 rad; the unit
                    // vector is scaled by TurbulenceForce.
                    MathHelper.CosSin((float)(image[0]) / 255.0f * 6.2831855f, out sample.X, out sample.Y);

                    Vector2D.Multiply(in sample, description.TurbulenceForce, out sample);

                    Vector2D.Add(in force, in sample, out force);
                }
            }

            // Magnetic force.
            float magneticX, magneticY;

            // A pull proportional to distance from MagneticPoint; a negative MagneticForce repels.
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

            // The exponent is the step in whole milliseconds, 16 for 0.016 s and 0 for steps under
            // 1 ms.
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Position moves by the velocity already updated and damped in this step.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // The deltas come from NextKeyFrame and bring each value to its segment target when
            // LifeTime runs out.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Rotate changes only when the segment's start keyframe had the Rotate flag; otherwise
            // DeltaRotate is 0.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // FrameSpeed is either the rate toward the target frame or the emitter's FrameSpeed,
            // as NextKeyFrame set.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Opens the segment from KeyFrames[KeyFrameIndex] to the next entry and returns true, or
        /// returns false untouched at the last keyframe when looping is off or impossible. Flags
        /// and lifetime come from the start keyframe, targets from the end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle14139464* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping restarts at segment 0 to 1 from the current values; one keyframe never
                // forms a segment.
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

                // The variance only lengthens the segment: LifeTime 2, LifeTimeVariance 1 and draw
                // 0.5 give 2.5 s.
                particle->LifeTime = desc1Ptr->LifeTime + desc1Ptr->LifeTimeVariance * random.NextFloat();
            }

            // The reciprocal turns a total change into a per-second rate.
            timeInSeconds = 1.0f / particle->LifeTime;

            particle->KeyFrameIndex += 1;
            fixed (KeyFrame* desc2Ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                {
                    if ((flags & ParticlesFlags.ColorR) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);

                        // Targets are tinted by the mask stored at emission, so a masked particle
                        // stays tinted through every keyframe: Color.R 0.8 with mask 0.5 targets
                        // 0.4 before variance.
                        float color1R = desc2Ptr->Color.R * particle->ColorMaskR;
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

                        float color1G = desc2Ptr->Color.G * particle->ColorMaskG;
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

                        float color1B = desc2Ptr->Color.B * particle->ColorMaskB;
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

                        float color1A = desc2Ptr->Color.A * particle->ColorMaskA;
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
                        // The size draw uses NextDouble cast to float, with the same 1 - 2r
                        // mapping.
                        variance = 1.0f - ((float)random.NextDouble() * 2.0f);
                        particle->DeltaSizeX = ((desc2Ptr->Size.X + desc2Ptr->SizeVariance.X * variance) - particle->SizeX) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaSizeX = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.Rotate) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);
                        // Rotate 0 toward 90 over 2 s gives 45 per second.
                        particle->DeltaRotate = ((desc2Ptr->Rotate + desc2Ptr->RotateVariance * variance) - particle->Rotate) * timeInSeconds;
                    }
                    else
                    {
                        particle->DeltaRotate = 0.0f;
                    }
                }

                {
                    if ((flags & ParticlesFlags.Frame) != 0)
                    {
                        variance = 1.0f - (random.NextFloat() * 2.0f);
                        // The rate that reaches the target frame at the segment's end.
                        particle->FrameSpeed = (desc2Ptr->Frame + desc2Ptr->FrameVariance * variance - particle->Frame) * timeInSeconds;
                    }
                    else
                    {
                        // Without the Frame flag the emitter's base FrameSpeed applies, dropping
                        // the variance drawn at emission.
                        particle->FrameSpeed = layer.Emitter.FrameSpeed;
                    }
                }
            }

            return true;
        }
    }
}
