/*
 * Advances one layer of particles per frame. The particles are Particle5750856 structs stored in
 * the layer's byte buffer, and ParticlesCount marks how many leading slots are live. Update first
 * ages and moves each live particle, then either starts its next key-frame segment or removes it
 * by copying the last live particle into its slot. After that it spawns pending burst counts and
 * then time-based emissions for each emitter context. InitParticle sets starting values from key
 * frame 0 plus variance, NextKeyFrame draws a segment time and per-second deltas from those
 * values, and StepParticle applies them, so InitParticle has to run before NextKeyFrame.
 */
namespace Evtero.Particles.Emotion
{
    using Evtero.Utils;

    public class LayerUpdater22529020 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData through
        /// a Particle5750856 pointer.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle5750856); } }

        /// <summary>
        /// Fills a new slot with starting values but leaves LifeTime at 0 and sets no deltas, so
        /// NextKeyFrame must follow to give the particle its first segment.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle5750856* particle)
        {
            Emitter core = layer.Emitter;
            (*particle).KeyFrameIndex = 0;

            // Position.
            (*particle).EmitPosition.X = position.X;
            (*particle).EmitPosition.Y = position.Y;
            {
                // Two random values pass through the emitter's Function with PositionVariance to
                // give an offset. The offset is shifted by EmitterPosition - origin and turned by
                // the 2x2 transform, so Position stays relative to EmitPosition.
                Vector2D v1;
                v1.X = random.NextFloat();
                v1.Y = random.NextFloat();

                Vector2D v2;
                core.Function.Invoke(in v1, in core.PositionVariance, out v2);

                v2.X += core.EmitterPosition.X - origin.X;
                v2.Y += core.EmitterPosition.Y - origin.Y;

                (*particle).Position.X = transform.A * v2.X + transform.B * v2.Y;
                (*particle).Position.Y = transform.C * v2.X + transform.D * v2.Y;
            }

            // Direction.
            {
                // 1 - 2r spreads a variance evenly on both sides of the base value; for r in [0,
                // 1) it lies in (-1, 1], so r = 0.25 gives 0.5 and r = 0.75 gives -0.5.
                float t = 1 - random.NextFloat() * 2;
                float cos, sin;

                // Angle is in degrees, so Angle 90 with AngleVariance 10 and t = 0.5 heads at 95
                // degrees; the unit vector is turned by the transform and then scaled by speed
                // into a velocity.
                MathHelper.CosSin(MathHelper.ToRadians(core.Angle + core.AngleVariance * t), out cos, out sin);

                (*particle).Direction.X = transform.A * cos + transform.B * sin;
                (*particle).Direction.Y = transform.C * cos + transform.D * sin;

                t = 1 - random.NextFloat() * 2;
                float speed = core.Speed + core.SpeedVariance * t;

                (*particle).Direction.X *= speed;
                (*particle).Direction.Y *= speed;
            }

            // Each attribute below draws its own percent, so their variances are independent;
            // colour, size, rotation and frame all start from key frame 0, which therefore has to
            // exist.
            float percent;

            percent = 1 - random.NextFloat() * 2;
            (*particle).RadialAccel = core.RadialAccel + core.RadialAccelVariance * percent;

            percent = 1 - random.NextFloat() * 2;
            (*particle).TangentialAccel = core.TangentialAccel + core.TangentialAccelVariance * percent;

            (*particle).LifeTime = 0;

            // Assign color.
            percent = 1 - random.NextFloat() * 2;
            (*particle).ColorR = core.KeyFrames[0].Color.R + core.KeyFrames[0].ColorVariance.R * percent;

            percent = 1 - random.NextFloat() * 2;
            (*particle).ColorG = core.KeyFrames[0].Color.G + core.KeyFrames[0].ColorVariance.G * percent;

            percent = 1 - random.NextFloat() * 2;
            (*particle).ColorB = core.KeyFrames[0].Color.B + core.KeyFrames[0].ColorVariance.B * percent;

            percent = 1 - random.NextFloat() * 2;
            (*particle).ColorA = core.KeyFrames[0].Color.A + core.KeyFrames[0].ColorVariance.A * percent;

            // Size (scale).
            percent = 1 - random.NextFloat() * 2;
            (*particle).SizeX = core.KeyFrames[0].Size.X + core.KeyFrames[0].SizeVariance.X * percent;

            // Rotate.
            percent = 1 - random.NextFloat() * 2;
            (*particle).Rotate = core.KeyFrames[0].Rotate + core.KeyFrames[0].RotateVariance * percent;

            // Frange
            percent = 1 - random.NextFloat() * 2;
            (*particle).Frame = core.KeyFrames[0].Frame + core.KeyFrames[0].FrameVariance * percent;

            // FrameSpeed
            percent = 1 - random.NextFloat() * 2;
            (*particle).FrameSpeed = core.FrameSpeed + core.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// Runs the three phases in order over the pinned buffer: step live particles, spawn owed
        /// burst particles, then emit by elapsed time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds; 16 ms becomes 0.016 s, the unit used for lifetimes,
            // rates and velocities below.
            float timeInSeconds = frameTime * 0.001f;

            // Pinning keeps the buffer from moving while raw pointers into it are in use.
            fixed (byte* pointer = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)pointer;
                Emitter emiiter = layer.Emitter;
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)emiiter.ParticleLimit;

                // Whatever ParticleLimit the emitter asks for, both spawn loops stop at Capacity
                // slots.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Update.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], timeInSeconds))
                    {
                        StepParticle(emiiter, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Removal copies the last live particle over slot i and shrinks the count,
                        // so particle order is not kept.
                        if (!NextKeyFrame(random, layer, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The new segment gets this frame's time back because the repeat of
                            // slot i subtracts it again, so the frame is charged once; if the new
                            // segment is shorter than the frame, the repeat moves on another key
                            // frame.
                            particles[i].LifeTime += timeInSeconds;
                        }

                        // Re-runs slot i, which now holds either the moved last particle or the
                        // same particle in its new segment; when i was the last slot, the loop
                        // ends.
                        i--;
                    }
                }

                // Init new particles.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // EmitParticleCount holds particles a context still owes. Any left when the
                    // limit is hit stay owed for the next frame, and burst particles are not moved
                    // in the frame they appear.
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
                        // With a single key frame this returns false and LifeTime stays 0, so the
                        // particle is removed in the next update with a positive frame time.
                        NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // Emit count particles.
                float rate = emiiter.EmissionRate;

                // If EmissionRate is 0, do not run the loop to avoid deadlock.
                if (rate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // Taken by ref so the added time is stored back into the context.
                        ref float elapsedTime = ref emitterContexts[i].ElapsedTime;
                        elapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 emits without end; otherwise emission stops once the
                        // context's elapsed time passes Duration.
                        if (emiiter.Duration == -1 || elapsedTime <= emiiter.Duration)
                        {
                            // EmitCount carries unused seconds between frames, and rate is seconds
                            // per particle. With rate 0.01 and 0.035 s available, three particles
                            // come out aged 0.025, 0.015 and 0.005 s, and 0.005 is kept.
                            float emitCount = emitterContexts[i].EmitCount + timeInSeconds;

                            while (emitCount >= rate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= rate;
                                // The leftover emitCount after the subtraction is how long ago
                                // this particle would have been released, so earlier releases
                                // within the frame are aged and moved farther.
                                InitParticle(random, layer, emitterContexts[i].Position, origin, transform, &particles[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);

                                // Ready to run.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], emitCount))
                                {
                                    // A particle whose first segment is shorter than its leftover
                                    // time is not counted, and the next spawn reuses its slot.
                                    StepParticle(emiiter, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the limit stopped the loop with time still owed.
                            // Whole multiples of rate are dropped so the backlog does not burst
                            // out later: 0.12 with rate 0.05 becomes 0.02.
                            if (emitCount >= rate)
                            {
                                emitCount %= rate;
                            }

                            emitterContexts[i].EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the step from the segment time left; a particle at exactly 0 is still alive.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, float timeInSeconds)
        {
            // Processing of particle life by time.
            (*particle).LifeTime -= timeInSeconds;

            if ((*particle).LifeTime >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums radial, tangential, gravity, turbulence and magnetic forces, adds them to the
        /// velocity and damps it, then moves the position and advances the key-frame attributes by
        /// their per-second deltas. Damping raises Viscosity to the whole milliseconds of the step,
        /// so 0.99 over 16 ms scales velocity by about 0.85.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            // Physics.

            // Gravity.
            Vector2D force = Vector2D.Zero;

            // Radial.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                // Skipped at the zero position, which has no direction to normalize; the radial
                // axis points away from the emit point because Position is relative to it.
                Vector2D radial;
                Vector2D.Normalize(in (*particle).Position, out radial);

                // The radial axis turned a quarter turn: radial (1, 0) gives tangential (0, -1).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            // Turbulence.
            Vector2D turbulence;

            // Maps the position into unit coordinates of TurbulenceArea, so X 0 and Width 200 with
            // a position of 50 gives 0.25. A zero width or height yields infinity or NaN, which
            // fails the range check and leaves turbulence out.
            turbulence.X = ((*particle).Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = ((*particle).Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
            {
                // The map is read as one byte per pixel in rows of TurbulenceMapImageSize.Width,
                // so u 0.25 and v 0.5 on a 64 by 32 map give offset 16 + 16 * 64 = 1040.
                byte* map = (byte*)(System.IntPtr)description.TurbulenceMapImage;
                map += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
                // The byte picks a direction, with 0 to 255 mapped onto 0 to 2π radians, and
                // TurbulenceForce sets its strength.
                MathHelper.CosSin(*map / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in force, in turbulence, out force);
            }

            // Magnetic.
            float x = description.MagneticPoint.X - (*particle).Position.X;
            float y = description.MagneticPoint.Y - (*particle).Position.Y;

            // Pulls like a spring: MagneticForce times the offset to MagneticPoint, which is zero
            // at the point itself.
            if (x != 0 || y != 0)
            {
                force.X += x * description.MagneticForce;
                force.Y += y * description.MagneticForce;
            }

            // Stepping direction with force.
            (*particle).Direction.X += force.X * timeInSeconds;
            (*particle).Direction.Y += force.Y * timeInSeconds;

            // Viscous.
            float viscous = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000)); // Calculate in ms.
            (*particle).Direction.X *= viscous;
            (*particle).Direction.Y *= viscous;

            // Direction.
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            // Stepping particle by key frames.
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
        }

        /// <summary>
        /// Starts the segment from the current key frame to the next one. It returns false at the
        /// last key frame unless Loopback is on and there are at least two frames; in that case it
        /// restarts at frame 0 but keeps the particle's current values. The segment time is
        /// LifeTime plus a one-sided share of LifeTimeVariance.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle5750856* particle)
        {
            // End of particle life, if the loop, then the first time.
            if ((*particle).KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    (*particle).KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            float lifeTime;
            ParticlesFlags updateFlags;
            // fixed gives a pointer to the key frame inside the managed array; the start frame's
            // UpdateFlags choose which attributes change during the segment.
            fixed (KeyFrame* frameStart = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex])
            {
                updateFlags = frameStart->UpdateFlags;
                (*particle).LifeTime = frameStart->LifeTime + frameStart->LifeTimeVariance * random.NextFloat();
            }

            // Calculate update time.
            // Time of one second is divided by the particle life time.
            lifeTime = 1 / (*particle).LifeTime;

            (*particle).KeyFrameIndex++;

            // Updated last time for particle.
            fixed (KeyFrame* frameEnd = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex])
            {
                // Init update particle.
                float percent;

                // Color.
                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    // The delta is (target with variance - current value) divided by the segment
                    // time. ColorA going from 1 to 0 over 2 s gives -0.5 per second, so it reaches
                    // the target as the segment time runs out.
                    percent = 1 - random.NextFloat() * 2;
                    float endValue = frameEnd->Color.R;
                    (*particle).DeltaColorR = (endValue + frameEnd->ColorVariance.R * percent - (*particle).ColorR) * lifeTime;
                }
                else
                {
                    (*particle).DeltaColorR = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    percent = 1 - random.NextFloat() * 2;
                    float endValue = frameEnd->Color.G;
                    (*particle).DeltaColorG = (endValue + frameEnd->ColorVariance.G * percent - (*particle).ColorG) * lifeTime;
                }
                else
                {
                    (*particle).DeltaColorG = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    percent = 1 - random.NextFloat() * 2;
                    float endValue = frameEnd->Color.B;
                    (*particle).DeltaColorB = (endValue + frameEnd->ColorVariance.B * percent - (*particle).ColorB) * lifeTime;
                }
                else
                {
                    (*particle).DeltaColorB = 0;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    percent = 1 - random.NextFloat() * 2;
                    float endValue = frameEnd->Color.A;
                    (*particle).DeltaColorA = (endValue + frameEnd->ColorVariance.A * percent - (*particle).ColorA) * lifeTime;
                }
                else
                {
                    (*particle).DeltaColorA = 0;
                }

                // Size.
                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    percent = 1 - ((float)random.NextDouble() * 2);
                    (*particle).DeltaSizeX = (frameEnd->Size.X + frameEnd->SizeVariance.X * percent - (*particle).SizeX) * lifeTime;
                }
                else
                {
                    (*particle).DeltaSizeX = 0;
                }

                // Rotate.
                if ((updateFlags & ParticlesFlags.Rotate) != 0)
                {
                    percent = 1 - random.NextFloat() * 2;
                    (*particle).DeltaRotate = (frameEnd->Rotate + frameEnd->RotateVariance * percent - (*particle).Rotate) * lifeTime;
                }
                else
                {
                    (*particle).DeltaRotate = 0;
                }

                // Frame.
                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    // With the Frame flag, FrameSpeed becomes the rate that reaches the target
                    // frame at the end of the segment; without it, the emitter's FrameSpeed is
                    // used.
                    percent = 1 - random.NextFloat() * 2;
                    (*particle).FrameSpeed = (frameEnd->Frame + frameEnd->FrameVariance * percent - (*particle).Frame) * lifeTime;
                }
                else
                {
                    (*particle).FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
