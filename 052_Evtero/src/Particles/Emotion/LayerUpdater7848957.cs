/*
 * Simulates one particle layer per frame and also keeps an emitter in the layer's BirthLayer on
 * every live particle. Update first advances each particle with StepParticle and calls
 * NextKeyFrame when a segment's time runs out. A dead particle's slot is refilled by the last
 * particle after its BirthLayer emitter is removed, and each survivor's BirthLayer emitter is
 * moved to its world position. Update then spawns particles from per-context burst counts and from
 * accumulated EmissionRate time, capped by ParticleLimit and Capacity. InitParticle sets start
 * values from keyframe 0, NextKeyFrame sets per-second deltas toward the next keyframe, and
 * StepParticle applies motion and those deltas; Update treats particle i and BirthLayer emitter i
 * as a pair.
 */
namespace Evtero.Particles.Emotion
{
    // LayerUpdater, Hash: 7848957
    //
    // Radial/Tangential acceleration: yes
    // Particle emit position: yes
    // Magnetic point: yes
    // Viscosity: yes
    // Particle frame: yes
    // Chain emitter: yes
    // Died emitter: no
    public class LayerUpdater7848957 : LayerUpdater
    {
        /// <summary>
        /// Reports the byte size of one Particle7848008, the record layout Update reads out of the
        /// layer's ParticlesData bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle slot from the emitter description and keyframe 0, each randomized
        /// property being base plus variance times a random factor; Update calls NextKeyFrame right
        /// after, which, when it succeeds, overwrites the lifetime and FrameSpeed chosen here.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref Vector2D position,
            ref Vector2D origin, ref Matrix2D transform, Particle7848008* particle)
        {
            // The emitter's position is kept apart from Position, which stays a local offset; the
            // particle's world position is read as EmitPosition + Position.
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Emitter description = layer.Emitter;
            float randomValue;

            randomValue = random.NextFloat();
            // 2r − 1 spreads the variance both ways: with PositionVariance.X = 10 and r = 0.75, x
            // gets +5 on top of EmitterPosition.X − origin.X.
            float x = description.PositionVariance.X * (randomValue * 2.0f - 1.0f) + description.EmitterPosition.X - origin.X;
            randomValue = random.NextFloat();
            float y = description.PositionVariance.Y * (randomValue * 2.0f - 1.0f) + description.EmitterPosition.Y - origin.Y;
            // Only the 2×2 part of transform (A, B, C, D) is applied, so the offset is rotated and
            // scaled but not translated; with the identity matrix Position is just (x, y).
            particle->Position.X = transform.A * x + transform.B * y;
            particle->Position.Y = transform.C * x + transform.D * y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees; with Angle 90 and no variance CosSin gives about (0, 1), and
            // the same transform then turns the launch direction with the layer.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(description.Angle + description.AngleVariance * randomValue), out float dirX, out float dirY);
            
            particle->Direction.X = transform.A * dirX + transform.B * dirY;
            particle->Direction.Y = transform.C * dirX + transform.D * dirY;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Direction is a unit vector until it is scaled by speed into a velocity: speed 50
            // applied to (0, 1) gives (0, 50) units per second.
            float speed = description.Speed + description.SpeedVariance * randomValue;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * randomValue;

            // Lifetime variance uses the raw random value, not 2r − 1, so it only lengthens:
            // LifeTime 1, variance 0.5 and r = 0.4 give 1.2 s.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Start colour, size, rotation and frame come from keyframe 0; NextKeyFrame then aims
            // these values at keyframe 1.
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
            // frameTime arrives in milliseconds: a 16 ms frame gives 0.016 s, the unit all
            // lifetimes, rates and velocities use here.
            float timeInSeconds = frameTime * 0.001f;

            // Pinning ParticlesData lets the byte array be walked as Particle7848008 records
            // through a pointer for the whole update.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)ptr;
                Layer birthLayer = layer.BirthLayer;

                Emitter description = layer.Emitter;
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                uint particlesCount;
                float emissionRate;

                int i;

                for (i = 0; i < layer.ParticlesCount; i++)
                {
                    // NextKeyFrame runs only when StepParticle reports the segment's time used up;
                    // it starts the next segment, and the particle dies only when no segment is
                    // left. The time past zero is not carried into the new segment.
                    if (!StepParticle(description, particles + i, timeInSeconds) && !NextKeyFrame(random, layer, particles + i))
                    {
                        // particle died
                        birthLayer.RemoveEmitter(i);

                        // The last particle is moved into slot i so the live block stays packed;
                        // order is not preserved, and the position update below relies on
                        // BirthLayer's emitters matching this order after the removal.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                        // Stepping i back makes the moved-in particle get stepped in this same
                        // pass instead of being skipped.
                        i--;
                    }
                    else
                    {
                        // Keeps the paired BirthLayer emitter at this particle's current world
                        // position, so it follows the particle as it moves.
                        birthLayer.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
                    }
                }

                // The spawn cap is the smaller of ParticleLimit and the layer's Capacity.
                particlesCount = (uint)description.ParticleLimit;

                if (particlesCount > layer.Capacity)
                {
                    particlesCount = layer.Capacity;
                }

                for (i = 0; i < layer.EmittersCount; i++)
                {
                    // Burst requests in EmitParticleCount are drained one particle at a time; if
                    // the cap is hit, the rest stays in the context for a later frame. Burst
                    // particles are not stepped this frame.
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particlesCount)
                    {
                        InitParticle(random, layer, ref emitterContexts[i].Position, ref origin, ref transform,
                            particles + layer.ParticlesCount);
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);
                        // Each new particle gets its BirthLayer emitter at the moment it is
                        // counted, which keeps the two index-aligned.
                        birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);

                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // EmissionRate is used as the interval in seconds between timed spawns, not a
                // count per second; zero or less turns timed emission off.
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

                        // EmitCount carries unspent time from earlier frames: with rate 0.01,
                        // EmitCount 0.004 and a 0.016 s frame, the buffer is 0.02 and two
                        // particles are spawned.
                        float timeBuffer = emitterContexts[j].EmitCount + timeInSeconds;

                        while (timeBuffer >= emissionRate && layer.ParticlesCount < particlesCount)
                        {
                            timeBuffer -= emissionRate;
                            InitParticle(random, layer, ref emitterContexts[j].Position, ref origin,
                                ref transform, particles + layer.ParticlesCount);
                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                            // Each timed particle is stepped by the time left after its spawn,
                            // spreading births across the frame: in the example above the first is
                            // advanced 0.01 s and the second 0 s. If that step ends its first
                            // segment, the slot is not counted and the next spawn reuses it.
                            if (StepParticle(description, particles + layer.ParticlesCount, timeBuffer))
                            {
                                birthLayer.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the cap stops spawning, the buffer can still hold several
                        // intervals; the remainder drops it below one so no backlog bursts out
                        // later: 0.035 with rate 0.01 becomes 0.005.
                        if (timeBuffer >= emissionRate)
                            timeBuffer %= emissionRate;

                        emitterContexts[j].EmitCount = timeBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Advances one particle by timeInSeconds, or returns false without moving it once its
        /// segment lifetime drops below zero, leaving the caller to start the next keyframe
        /// segment.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;

            if (particle->LifeTime < 0.0f)
            {
                return false;
            }

            Vector2D accel = Vector2D.Zero;

            // Radial and tangential terms need a direction from the local origin, so a particle
            // sitting exactly at (0, 0) gets neither rather than normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normal, tangential;

                Vector2D.Normalize(in particle->Position, out normal);
                // (normal.Y, −normal.X) is the normal turned by a right angle: normal (1, 0) gives
                // tangential (0, −1), the way a positive TangentialAccel pushes around the origin.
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

            // The magnetic pull grows linearly with the offset to MagneticPoint, measured in the
            // same local space as Position, like a spring toward that point.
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

            // Viscosity is raised to the whole number of milliseconds in the step, so damping
            // scales with frame length: 0.99 over 16 ms gives about 0.851; fractions are
            // truncated, so a step under 1 ms uses exponent 0.
            float viscosity = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Velocity is updated before position, so this step's acceleration already moves the
            // particle this step.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Colour, size and rotation move linearly by the per-second deltas NextKeyFrame set
            // for the current segment.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // FrameSpeed is either the rate that reaches the next keyframe's frame or the
            // emitter's base FrameSpeed, as chosen in NextKeyFrame.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            return true;
        }

        /// <summary>
        /// Starts the next keyframe segment: the current keyframe's flags and lifetime define it
        /// and the following keyframe is its target. Returns false, leaving the particle unchanged,
        /// at the last keyframe without Loopback or when there is only one keyframe.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Layer layer, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Loopback restarts at segment 0→1, but values continue from where the particle
                // is, so it blends from the last keyframe's values toward keyframe 1.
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
                // Only the raw random value is used, so a segment lifetime never falls below the
                // keyframe's base LifeTime when its variance is positive.
                lifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
                particle->LifeTime = lifeTime;
            }

            // Each delta below is (target − current) / lifetime: ColorA 1 aiming at 0 over 2 s
            // gives DeltaColorA −0.5 per second, landing on the target as the segment ends.
            float oneDivLifeTime = 1.0f / lifeTime;
            particle->KeyFrameIndex += 1;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                // Flags from the departing keyframe choose which properties move; an unset flag
                // zeroes the delta so that property holds its value for the segment.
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
                // With Frame flagged, FrameSpeed becomes the rate that lands on the target frame;
                // otherwise it falls back to the emitter's base FrameSpeed without variance.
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
