/*
 * Advances one layer's particles each frame and spawns new ones, keeping a companion birth layer
 * that holds one emitter per live particle and moves it with that particle. Update pins the
 * layer's raw particle buffer and ages every particle. It steps the live ones, moves expired ones
 * into their next keyframe span or removes them, and then appends particles from pending bursts
 * and from timed emission. A new particle is set up in two calls: InitParticle sets its start
 * values, and NextKeyFrame sets the lifetime of its first span and the per-second rates toward
 * keyframe 1. StepParticle then integrates forces and applies those rates.
 */
using Evtero.Utils;
using System;
using System.Runtime;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater24364029 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            // Reports the byte size of one Particle7585864, the element type that Update reads
            // ParticlesData as.
            get { return sizeof(Particle7585864); }
        }

        /// <summary>
        /// Sets every start value from the emitter and keyframe 0, each with its own random draw,
        /// but leaves LifeTime at 0 and sets no Delta fields, so NextKeyFrame must run before the
        /// particle is stepped.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
                                                  Layer layer,
                                          in Vector2D position,
                                          in Vector2D origin,
                                          in Matrix2D transform,
                                                 Particle7585864* particle)
        {
            var description = layer.Emitter;

            particle->KeyFrameIndex = 0;

            // The spawn point is kept as is; Position below is only an offset from it, and world
            // position is their sum.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            // Two draws give a sample point that description.Function turns, using
            // PositionVariance, into an offset.
            Vector2D position2;
            position2.X = random.NextFloat();
            position2.Y = random.NextFloat();

            Vector2D position3;
            description.Function(position2, description.PositionVariance, out position3);
            // The offset is shifted by the emitter's position relative to origin and then passed
            // through only the 2x2 part of transform (row A B, row C D); translation comes from
            // EmitPosition instead.
            position3.X += description.EmitterPosition.X - origin.X;
            position3.Y += description.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * position3.X + transform.B * position3.Y;
            particle->Position.Y = transform.C * position3.X + transform.D * position3.Y;

            // mod = 1 - 2r maps r = 0 to 1, r = 0.5 to 0 and r = 1 to -1, so each Variance spreads
            // a value around its base: Angle 90, AngleVariance 10 and r = 0.25 give mod 0.5 and 95
            // degrees.
            var mod = 1f - random.NextFloat() * 2;

            #region Init Direction

            float cos, sin;
            // The unit vector of the angle goes through the same matrix as the position, so the
            // launch direction turns with the transform before speed scales it into a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * mod), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Each property takes a fresh draw, so the spreads are independent; reordering these
            // draws changes which values a given random state produces.
            mod = 1f - random.NextFloat() * 2;
            float speed = description.Speed + description.SpeedVariance * mod;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            #endregion

            mod = 1f - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * mod;

            // NextKeyFrame replaces this with the length of the first span.
            particle->LifeTime = 0f;

            // These start values are what NextKeyFrame interpolates from toward keyframe 1.
            mod = 1f - random.NextFloat() * 2;
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * mod;

            mod = 1f - random.NextFloat() * 2;
            // When NextKeyFrame succeeds it always overwrites FrameSpeed, so this varied value
            // survives only for a particle whose NextKeyFrame call returns false.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * mod;
        }

        /// <summary>
        /// Runs in a fixed order: age and step existing particles, drain bursts, then do timed
        /// emission, with new particles always written at slot ParticlesCount.
        /// </summary>
        public override unsafe void Update(Layer layer,
                                          XorshiftRandom random,
                                          in Vector2D origin,
                                          in Matrix2D transform,
                                                 float frameTime)
        {
            // Scales frameTime by 0.001 into the seconds that the other methods take, so 16
            // becomes 0.016.
            var delta = frameTime * 0.001f;

            // Pinning keeps the cast pointer valid, so all particle access stays inside this
            // block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle7585864*)particlesData;
                // Index i in the birth layer's emitter contexts addresses particle i; each removal
                // and each add below keeps the two lists in step.
                var birth = layer.BirthLayer;
                var description = layer.Emitter;

                #region Update

                // ParticlesCount is read again on every pass because removals shrink it.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], delta))
                    {
                        StepParticle(description, &particles[i], delta);
                    }
                    else
                    {
                        // False means the last keyframe was reached without Loopback, so the
                        // particle ends.
                        if (NextKeyFrame(random, layer, &particles[i]) == false)
                        {
                            birth.RemoveEmitter(i);

                            layer.ParticlesCount--;

                            // The last particle fills the hole, so order is not kept; the i--
                            // below processes the moved particle this frame, and when i was the
                            // last slot it copies onto itself and the loop ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The overshoot of the expired span is dropped: a remaining 0.005 with
                            // delta 0.016 goes to -0.011, and a new span of 0.5 is charged the
                            // full 0.016 on the revisit.
                            particles[i].LifeTime += delta;
                        }
                        // The slot is revisited next, so a particle entering a new keyframe span,
                        // given back the frame time above, is charged and stepped once and has its
                        // emitter moved this frame.
                        i--;
                        continue;
                    }

                    // Makes the birth emitter follow the particle's world position; the continue
                    // above skips this for slots that are revisited.
                    birth.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
                }

                #endregion

                #region Emition

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit wraps: -1 becomes 4294967295 and is then clamped to
                // Capacity.
                uint limit = unchecked((uint)description.ParticleLimit);

                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                #region Burst

                // Each context's pending EmitParticleCount is drained until the limit is hit;
                // whatever is left carries over to the next Update.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position, origin, transform, particles + layer.ParticlesCount);

                        // The return value is ignored; a single keyframe, with or without Loopback,
                        // leaves LifeTime at 0.
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);


                        // Added before the count grows, so the new emitter gets the same index as
                        // the particle.
                        birth.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                #endregion

                // count gains delta seconds and each particle costs emissionRate of it, so
                // emissionRate is the time between particles; zero or less turns timed emission
                // off.
                var emissionRate = description.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        float elapsedTime;
                        // ElapsedTime advances before the checks, so it keeps counting after
                        // Duration has passed.
                        elapsedTime = emitterContexts[i].ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // -1 means no end; otherwise a context stops timed emission once it is
                        // older than Duration.
                        if (description.Duration != -1f && elapsedTime > description.Duration)
                        {
                            continue;
                        }

                        float count = emitterContexts[i].EmitCount + delta;

                        // EmitCount 0.004, delta 0.016 and rate 0.01 give count 0.02: the first
                        // particle is aged 0.01, the second 0, and 0 is stored.
                        while (count >= emissionRate && layer.ParticlesCount < limit)
                        {
                            count -= emissionRate;
                            InitParticle(random, layer, emitterContexts[i].Position, origin, transform, particles + layer.ParticlesCount);

                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                            // The leftover count is how long ago this particle's spawn moment was;
                            // a particle whose first span is shorter is not kept, gets no birth
                            // emitter, and its slot is reused by the next spawn.
                            if (ProcessLifeTime(particles + layer.ParticlesCount, count))
                            {
                                StepParticle(description, particles + layer.ParticlesCount, count);

                                birth.AddEmitter(particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position);

                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stops the loop, whole intervals are dropped and the
                        // fraction is kept, so 0.035 at rate 0.01 becomes 0.005 and no backlog
                        // bursts out later.
                        if (count >= emissionRate)
                        {
                            count %= emissionRate;
                        }
                        emitterContexts[i].EmitCount = count;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// LifeTime is the time left in the current span; landing exactly on 0 still counts as
        /// alive.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;

            return particle->LifeTime >= 0;
        }

        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            Vector2D dir = Vector2D.Zero;
            // Radial and tangential acceleration need the offset's direction, and a zero offset
            // has none, so a particle at its spawn point gets only the other forces.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out var radialDirection);
                // The tangent is the radial direction turned -90 degrees: (1, 0) becomes (0, -1).
                Vector2D tangentialDirection = new Vector2D(radialDirection.Y, -radialDirection.X);

                radialDirection.X *= particle->RadialAccel;
                radialDirection.Y *= particle->RadialAccel;

                tangentialDirection.X *= particle->TangentialAccel;
                tangentialDirection.Y *= particle->TangentialAccel;

                dir.X = radialDirection.X + tangentialDirection.X;
                dir.Y = radialDirection.Y + tangentialDirection.Y;
            }

            dir.X += description.Gravity.X;
            dir.Y += description.Gravity.Y;

            Vector2D turbVect;
            // Maps Position into the area's unit square; a zero Width or Height gives NaN or
            // infinity, which fails the range test, so turbulence is skipped.
            turbVect.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbVect.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbVect.X >= 0 && turbVect.Y >= 0 && turbVect.X < 1 && turbVect.Y < 1)
            {
                var ptr = (byte*)(IntPtr)description.TurbulenceMapImage;

                // One byte per pixel, row-major with Width as stride: (0.5, 0.25) in a 64x64 map
                // reads byte 32 + 16 * 64 = 1056.
                ptr += (int)(turbVect.X * description.TurbulenceMapImageSize.Width) + (int)(turbVect.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte sets an angle over one full turn: 0 gives 0 radians, and 255 gives 2π,
                // the same direction; the unit vector is then scaled by TurbulenceForce.
                MathHelper.CosSin((*ptr / 255f) * 6.2831855f, out turbVect.X, out turbVect.Y);

                Vector2D.Multiply(in turbVect, description.TurbulenceForce, out turbVect);


                Vector2D.Add(in dir, in turbVect, out dir);
            }


            // The pull grows with the distance to MagneticPoint, measured in the same
            // spawn-relative frame as Position.
            float magneticFactorX = description.MagneticPoint.X - particle->Position.X;
            float magneticFactorY = description.MagneticPoint.Y - particle->Position.Y;

            if (magneticFactorX != 0f || magneticFactorY != 0)
            {
                dir.X += magneticFactorX * description.MagneticForce;
                dir.Y += magneticFactorY * description.MagneticForce;
            }

            // Velocity is updated before position, so the position move below already uses this
            // step's acceleration.
            particle->Direction.X += dir.X * timeInSeconds;
            particle->Direction.Y += dir.Y * timeInSeconds;

            // The exponent is the step in whole milliseconds: Viscosity 0.99 over 0.0165 s uses
            // exponent 16, about 0.851.
            float viscosityFactor = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosityFactor;
            particle->Direction.Y *= viscosityFactor;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Color, size and frame move linearly at the rates NextKeyFrame set for the current
            // span.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Starts the span from the current keyframe to the next one. It sets LifeTime to the
        /// span's length and sets each rate so the value reaches the target keyframe when the span
        /// ends. It returns false only when no next keyframe exists.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7585864* particle)
        {
            // With one keyframe this is always true, and Loopback needs at least two keyframes;
            // looping restarts at span 0 to 1, interpolating from the particle's current values.
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            float frameT;
            ParticlesFlags flags;
            fixed (KeyFrame* frame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = frame->UpdateFlags;
                // Variance is scaled by r rather than mod, so the spread is one-sided instead of
                // centred on LifeTime.
                particle->LifeTime = frame->LifeTime + frame->LifeTimeVariance * random.NextFloat();
            }
            // Multiplying by the reciprocal gives per-second rates: ColorA going from 1 to 0 over
            // 0.5 s gives -2 per second.
            frameT = 1f / particle->LifeTime;

            // The start keyframe's flags were read above; the incremented index now selects the
            // target keyframe.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* frame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float mod;

                // Only channels flagged on the start keyframe interpolate; the others get a rate
                // of 0 and hold their value.
                if (((int)flags & (int)ParticlesFlags.ColorR) != 0)
                {
                    mod = 1f - random.NextFloat() * 2f;
                    float v = frame->Color.R;
                    particle->DeltaColorR = (v + frame->ColorVariance.R * mod - particle->ColorR) * frameT;
                }
                else
                {
                    particle->DeltaColorR = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.ColorG) != 0)
                {
                    mod = 1f - random.NextFloat() * 2f;
                    float v = frame->Color.G;
                    particle->DeltaColorG = (v + frame->ColorVariance.G * mod - particle->ColorG) * frameT;
                }
                else
                {
                    particle->DeltaColorG = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.ColorB) != 0)
                {
                    mod = 1f - random.NextFloat() * 2f;
                    float v = frame->Color.B;
                    particle->DeltaColorB = (v + frame->ColorVariance.B * mod - particle->ColorB) * frameT;
                }
                else
                {
                    particle->DeltaColorB = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.ColorA) != 0)
                {
                    mod = 1f - random.NextFloat() * 2f;
                    float v = frame->Color.A;
                    particle->DeltaColorA = (v + frame->ColorVariance.A * mod - particle->ColorA) * frameT;
                }
                else
                {
                    particle->DeltaColorA = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.SizeX) != 0)
                {
                    mod = 1f - (float)random.NextDouble() * 2f;
                    particle->DeltaSizeX = (frame->Size.X + frame->SizeVariance.X * mod - particle->SizeX) * frameT;
                }
                else
                {
                    particle->DeltaSizeX = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.SizeY) != 0)
                {
                    mod = 1f - (float)random.NextDouble() * 2f;
                    particle->DeltaSizeY = (frame->Size.Y + frame->SizeVariance.Y * mod - particle->SizeY) * frameT;
                }
                else
                {
                    particle->DeltaSizeY = 0f;
                }

                if (((int)flags & (int)ParticlesFlags.Frame) != 0)
                {
                    mod = 1f - random.NextFloat() * 2f;
                    particle->FrameSpeed = (frame->Frame + frame->FrameVariance * mod - particle->Frame) * frameT;
                }
                else
                {
                    // An unflagged Frame reverts to the emitter's base FrameSpeed, without the
                    // variance InitParticle applied.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
