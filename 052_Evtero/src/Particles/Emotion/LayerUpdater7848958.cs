/*
 * Simulates one particle layer per frame and hands each dying particle's final world position to
 * the layer's DeathLayer as a new emitter. Update advances each live particle with StepParticle,
 * calls NextKeyFrame when a segment's time runs out, and when neither can continue adds the death
 * emitter and refills the slot with the last particle. It then spawns particles, up to the smaller
 * of ParticleLimit and Capacity, first from per-context burst counts and then from accumulated
 * EmissionRate time. InitParticle sets start values from keyframe 0, NextKeyFrame sets per-second
 * deltas toward the next keyframe, and StepParticle applies motion and those deltas. Births create
 * no emitter, so DeathLayer receives emitters only from deaths.
 */
namespace Evtero.Particles.Emotion
{
    // LayerUpdater, Hash: 7848958
    //
    // Radial/Tangential acceleration: yes
    // Particle emit position: yes
    // Magnetic point: yes
    // Viscosity: yes
    // Particle frame: yes
    // Chain emitter: no
    // Died emitter: yes
    public class LayerUpdater7848958 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle7848008, the record layout Update reads from ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Sets up a new particle in place from the emitter settings and keyframe 0 plus random
        /// variance; NextKeyFrame follows at once and, if it succeeds, replaces the lifetime and
        /// FrameSpeed set here.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref Vector2D position,
            ref Vector2D origin, ref Matrix2D transform, Particle7848008* particle)
        {
            // EmitPosition holds where the spawning context was; Position is a local offset from
            // it, and their sum is the point handed to DeathLayer.
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Emitter description = layer.Emitter;
            float randomValue;

            randomValue = random.NextFloat();
            // 2r − 1 makes the offset symmetric: PositionVariance.Y = 4 with r = 0.25 gives −2
            // around EmitterPosition − origin.
            float x = description.PositionVariance.X * (randomValue * 2.0f - 1.0f) + description.EmitterPosition.X - origin.X;
            randomValue = random.NextFloat();
            float y = description.PositionVariance.Y * (randomValue * 2.0f - 1.0f) + description.EmitterPosition.Y - origin.Y;
            // Rotates and scales the offset by transform's A, B, C and D without any translation.
            particle->Position.X = transform.A * x + transform.B * y;
            particle->Position.Y = transform.C * x + transform.D * y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // The degree angle is jittered, converted to radians and turned into a unit vector,
            // then passed through the same transform as the position.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(description.Angle + description.AngleVariance * randomValue), out float dirX, out float dirY);
            
            particle->Direction.X = transform.A * dirX + transform.B * dirY;
            particle->Direction.Y = transform.C * dirX + transform.D * dirY;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            float speed = description.Speed + description.SpeedVariance * randomValue;

            // Scaling the unit direction by speed gives a velocity in units per second; a negative
            // speed launches backwards.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * randomValue;

            // Lifetime variance only adds, since the random value is not centred: base 2 s,
            // variance 1 s and r = 0.5 give 2.5 s.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Keyframe 0 gives the starting colour, size, rotation and frame, which NextKeyFrame
            // then interpolates toward keyframe 1.
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * randomValue;
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * randomValue;
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * randomValue;
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * randomValue;
            
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * randomValue;
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * randomValue;
        }

        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime)
        {
            // Converts milliseconds to seconds: 33 ms becomes 0.033 s.
            float timeInSeconds = frameTime * 0.001f;

            // The byte buffer is pinned so particles can be read and written in place through a
            // typed pointer.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)ptr;
                Layer deathLayer = layer.DeathLayer;

                Emitter description = layer.Emitter;
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                uint particlesCount;
                float emissionRate;

                int i;

                for (i = 0; i < layer.ParticlesCount; i++)
                {
                    // StepParticle fails once the segment lifetime runs out; NextKeyFrame then
                    // tries to open the next segment, and only when it also fails is the particle
                    // treated as dead.
                    if (!StepParticle(description, particles + i, timeInSeconds) && !NextKeyFrame(random, layer, particles + i))
                    {
                        // particle died
                        deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                        // Before the count drops, the dead particle's world position has gone to
                        // DeathLayer; the last live particle is then copied over it so the live
                        // block stays packed.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                        // Repeats index i so the particle just moved in is stepped in this pass.
                        i--;
                    }
                }

                // The number of live particles may not exceed ParticleLimit, nor the layer's
                // Capacity.
                particlesCount = (uint)description.ParticleLimit;

                if (particlesCount > layer.Capacity)
                {
                    particlesCount = layer.Capacity;
                }

                for (i = 0; i < layer.EmittersCount; i++)
                {
                    // Burst counts are consumed one particle per pass; whatever the cap blocks
                    // stays in EmitParticleCount for a later frame. Burst particles are not
                    // stepped this frame.
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particlesCount)
                    {
                        InitParticle(random, layer, ref emitterContexts[i].Position,
                            ref origin, ref transform, particles + layer.ParticlesCount);
                        // Opens the first segment, setting lifetime and deltas toward keyframe 1.
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // EmissionRate is the spawn interval in seconds; a value of zero or below skips
                // timed emission entirely.
                emissionRate = description.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        float elapsedTime = emitterContexts[j].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // If the duration time is specified and end time then we stop update counters
                        if (description.Duration != -1.0f && elapsedTime > description.Duration)
                            continue;

                        // Leftover time from earlier frames is added to this frame's time: rate
                        // 0.05, EmitCount 0.03 and a 0.033 s frame give 0.063, enough for one
                        // particle with 0.013 left over.
                        float timeBuffer = emitterContexts[j].EmitCount + timeInSeconds;

                        while (timeBuffer >= emissionRate && layer.ParticlesCount < particlesCount)
                        {
                            timeBuffer -= emissionRate;
                            InitParticle(random, layer, ref emitterContexts[j].Position, ref origin,
                                ref transform, particles + layer.ParticlesCount);
                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                            // The new particle is aged by the time left in the buffer, as if born
                            // earlier in the frame; if that uses up its first segment it is not
                            // counted and the slot is overwritten by the next spawn.
                            if (StepParticle(description, particles + layer.ParticlesCount, timeBuffer))
                            {
                                layer.ParticlesCount++;
                            }
                        }

                        // If the cap halted spawning with several intervals still banked, only the
                        // remainder under one interval is kept, so backed-up time never releases a
                        // burst later.
                        if (timeBuffer >= emissionRate)
                            timeBuffer %= emissionRate;

                        // Stores the leftover for the next frame; 0.013 in the example above.
                        emitterContexts[j].EmitCount = timeBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle by timeInSeconds, returning false with no other change once the
        /// segment lifetime goes negative; otherwise integrates forces and applies the per-second
        /// deltas.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;

            if (particle->LifeTime < 0.0f)
            {
                return false;
            }

            Vector2D accel = Vector2D.Zero;

            // At exactly (0, 0) there is no outward direction, so radial and tangential
            // acceleration are skipped rather than normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normal, tangential;

                Vector2D.Normalize(in particle->Position, out normal);
                // Turning the unit normal by a right angle gives the tangent; (0, 1) becomes (1,
                // 0).
                tangential = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = normal.X + tangential.X;
                accel.Y = normal.Y + tangential.Y;
            }

            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // Attraction is proportional to the offset from MagneticPoint in local space, so it
            // strengthens with distance; a negative MagneticForce pushes away.
            float deltaX = description.MagneticPoint.X - particle->Position.X;
            float deltaY = description.MagneticPoint.Y - particle->Position.Y;

            if ((deltaX != 0.0f) || (deltaY != 0.0f))
            {
                accel.X += deltaX * description.MagneticForce;
                accel.Y += deltaY * description.MagneticForce;
            }

            // Update direction from accel
            particle->Direction.X += (accel.X * timeInSeconds);
            particle->Direction.Y += (accel.Y * timeInSeconds);

            // Damping is Viscosity raised to the step's whole milliseconds: 0.98 over 10 ms gives
            // about 0.817; steps under 1 ms get exponent 0.
            float viscosity = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Position moves by the already-accelerated and damped velocity.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Linear change at the rates NextKeyFrame chose, so values reach their targets when
            // the segment lifetime reaches zero.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // FrameSpeed may be the interpolation rate toward the target frame or the emitter's
            // base rate.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            return true;
        }

        /// <summary>
        /// Moves the particle into its next keyframe segment; returns false with nothing changed at
        /// the last keyframe unless Loopback is on with at least two keyframes, so a
        /// single-keyframe emitter always yields false.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Layer layer, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping sends the index back to 0, and the particle then heads toward keyframe 1
                // from its current values.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            ParticlesFlags updateFlags;
            float lifeTime;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags = keyFrame->UpdateFlags;
                // Segment lifetime comes from the departing keyframe; its variance only lengthens
                // the segment.
                lifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
                particle->LifeTime = lifeTime;
            }

            // Each delta is (target − current) × 1/lifetime: SizeX 10 heading to 30 over 0.5 s
            // gives DeltaSizeX 40 per second.
            float oneDivLifeTime = 1.0f / lifeTime;
            // After this increment keyFrame below points at the target of the segment just opened.
            particle->KeyFrameIndex += 1;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                // Properties whose flag is clear on the departing keyframe get a zero delta and
                // keep their value for the whole segment.
                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaColorR = ((keyFrame->Color.R + keyFrame->ColorVariance.R * randomValue - particle->ColorR) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaColorR = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaColorG = ((keyFrame->Color.G + keyFrame->ColorVariance.G * randomValue - particle->ColorG) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaColorB = ((keyFrame->Color.B + keyFrame->ColorVariance.B * randomValue - particle->ColorB) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaColorA = ((keyFrame->Color.A + keyFrame->ColorVariance.A * randomValue - particle->ColorA) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    float randomValue = 1.0f - (float)random.NextDouble() * 2.0f;
                    particle->DeltaSizeX = ((keyFrame->Size.X + keyFrame->SizeVariance.X * randomValue - particle->SizeX) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.SizeY) != 0)
                {
                    float randomValue = 1.0f - (float)random.NextDouble() * 2.0f;
                    particle->DeltaSizeY = ((keyFrame->Size.Y + keyFrame->SizeVariance.Y * randomValue - particle->SizeY) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaSizeY = 0.0f;
                }
                if ((updateFlags & ParticlesFlags.Rotate) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaRotate = ((keyFrame->Rotate + keyFrame->RotateVariance * randomValue - particle->Rotate) * oneDivLifeTime);
                }
                else
                {
                    particle->DeltaRotate = 0.0f;
                }
                // An unflagged frame resets FrameSpeed to the emitter's base value, discarding the
                // variance InitParticle applied.
                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    float randomValue = 1.0f - random.NextFloat() * 2.0f;
                    particle->FrameSpeed = ((keyFrame->Frame + keyFrame->FrameVariance * randomValue - particle->Frame) * oneDivLifeTime);
                }
                else
                {
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
