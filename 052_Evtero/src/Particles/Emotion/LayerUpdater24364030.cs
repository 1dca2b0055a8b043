/*
 * Advances one layer's particles each frame and spawns new ones, adding an emitter to a companion
 * death layer at the world position of each particle as it ends. Update pins the raw particle
 * buffer and ages every particle. It steps the live ones, and moves expired ones into their next
 * keyframe span or removes them. It then appends particles from pending bursts and from timed
 * emission. Each new particle needs InitParticle for its start values followed by NextKeyFrame for
 * its first span's lifetime and rates, and StepParticle integrates forces and applies those rates.
 */
using Evtero.Utils;
using System;
using System.Runtime;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater24364030 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            // Reports the byte size of one Particle7585864, the element type that Update reads
            // ParticlesData as.
            get { return sizeof(Particle7585864); }
        }

        /// <summary>
        /// Fills all start values from the emitter and keyframe 0, each with its own draw, leaving
        /// LifeTime 0 and the Delta fields unset, so NextKeyFrame must follow before stepping.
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

            // Position below is an offset from this spawn point, and world position is
            // EmitPosition + Position.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Vector2D position2;
            position2.X  = random.NextFloat();
            position2.Y = random.NextFloat();

            Vector2D position3;
            // description.Function shapes the two draws with PositionVariance into an offset,
            // which is then shifted by the emitter's position relative to origin.
            description.Function(position2, description.PositionVariance, out position3);
            position3.X += description.EmitterPosition.X - origin.X;
            position3.Y += description.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied (row A B, row C D); translation comes from
            // EmitPosition.
            particle->Position.X = transform.A * position3.X + transform.B * position3.Y;
            particle->Position.Y = transform.C * position3.X + transform.D * position3.Y;

            // mod = 1 - 2r runs from 1 at r = 0 to -1 at r = 1, centring each spread on its base:
            // Speed 100, SpeedVariance 20 and r = 0.75 give 90.
            var mod = 1f - random.NextFloat() * 2;

            #region Init Direction

            float cos, sin;
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * mod), out cos, out sin);
            // The launch direction goes through the same matrix as the offset, so it rotates with
            // the transform before speed makes it a velocity.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            mod = 1f - random.NextFloat() * 2;
            float speed = description.Speed + description.SpeedVariance * mod;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            #endregion

            mod = 1f - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * mod;

            mod = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * mod;

            // NextKeyFrame overwrites this with the first span's length.
            particle->LifeTime = 0f;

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
            // Kept only if NextKeyFrame returns false; otherwise that call replaces FrameSpeed.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * mod;
        }

        public override unsafe void Update(Layer layer,
                                          XorshiftRandom random,
                                          in Vector2D origin,
                                          in Matrix2D transform,
                                                 float frameTime)
        {
            // frameTime * 0.001 gives seconds, so 16 becomes 0.016.
            var delta = frameTime * 0.001f;

            // The pointer cast from the pinned array is valid only inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle7585864*)particlesData;
                var death = layer.DeathLayer;
                var description = layer.Emitter;

                #region Update
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Particles whose keyframe span has run out are not stepped here. The same
                    // slot is revisited after i-- either with its next keyframe, given back the
                    // frame time so it is charged and stepped once, or with the swapped-in last
                    // particle.
                    if (ProcessLifeTime(&particles[i], delta))
                    {
                        StepParticle(description, &particles[i], delta);
                    }
                    else
                    {
                        if (NextKeyFrame(random, layer, &particles[i]) == false)
                        {
                            // The death emitter is placed at the particle's world position before
                            // its slot is overwritten.
                            death.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                            layer.ParticlesCount--;

                            // The last particle fills the hole, so order is not kept; when i is
                            // the last slot it copies onto itself and the loop ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Adding delta back cancels the next subtraction, so any overshoot
                            // past the old span's end is dropped, not carried into the new span.
                            particles[i].LifeTime += delta;
                        }
                        i--;
                    }
                }
                #endregion

                #region Emition

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit wraps to a huge value, for example -1 to 4294967295,
                // and is then clamped to Capacity.
                uint limit = unchecked((uint)description.ParticleLimit);

                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                #region Burst

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Bursts stop at the limit, and the unspent EmitParticleCount waits for a
                    // later Update.
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position, origin, transform, particles + layer.ParticlesCount);

                        // With one keyframe this returns false and LifeTime stays 0, so the next
                        // Update's ProcessLifeTime drops it below 0 and the particle is removed,
                        // adding a death emitter.
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                #endregion

                // count gains delta seconds and each particle costs emissionRate, so the rate is
                // the time between particles; zero or less disables timed emission.
                var emissionRate = description.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        float elapsedTime;
                        // ElapsedTime keeps advancing even for contexts skipped below.
                        elapsedTime = emitterContexts[i].ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // -1 means no end; otherwise a context older than Duration stops timed
                        // emission.
                        if (description.Duration != -1f && elapsedTime > description.Duration)
                        {
                            continue;
                        }

                        float count = emitterContexts[i].EmitCount + delta;

                        // EmitCount 0.004, delta 0.016 and rate 0.01 give count 0.02: two
                        // particles, aged 0.01 and 0, with 0 stored.
                        while (count >= emissionRate && layer.ParticlesCount < limit)
                        {
                            count -= emissionRate;
                            InitParticle(random, layer, emitterContexts[i].Position, origin, transform, particles + layer.ParticlesCount);

                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                            // A particle is aged by the time since its spawn moment in this frame;
                            // if its first span is shorter, it is not counted and the next spawn
                            // reuses the slot, without a death emitter.
                            if (ProcessLifeTime(particles + layer.ParticlesCount, count))
                            {
                                StepParticle(description, particles + layer.ParticlesCount, count);

                                layer.ParticlesCount++;
                            }
                        }

                        // If the limit stopped emission, whole intervals are discarded: 0.035 at
                        // rate 0.01 keeps 0.005.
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

        protected unsafe bool ProcessLifeTime(Particle7585864* particle, float timeInSeconds)
        {
            // LifeTime counts down the current span; exactly 0 still counts as alive.
            particle->LifeTime -= timeInSeconds;

            return particle->LifeTime >= 0;
        }

        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            Vector2D dir = Vector2D.Zero;
            // A zero offset has no direction to normalise, so radial and tangential acceleration
            // are skipped for it.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out var radialDirection);
                // The tangent is the radial direction turned -90 degrees, so (0, 1) becomes (1,
                // 0).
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
            // Position becomes unit-square coordinates inside TurbulenceArea; a zero Width or
            // Height yields NaN or infinity, and the test below then skips turbulence.
            turbVect.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbVect.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbVect.X >= 0 && turbVect.Y >= 0 && turbVect.X < 1 && turbVect.Y < 1)
            {
                var ptr = (byte*)(IntPtr)description.TurbulenceMapImage;

                // One byte per pixel, row-major: (0.25, 0.5) in a 32x32 map reads byte 8 + 16 * 32
                // = 520.
                ptr += (int)(turbVect.X * description.TurbulenceMapImageSize.Width) + (int)(turbVect.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte value sweeps one full turn, 0 and 255 both pointing the same way,
                // before TurbulenceForce scales the vector.
                MathHelper.CosSin((*ptr / 255f) * 6.2831855f, out turbVect.X, out turbVect.Y);

                Vector2D.Multiply(in turbVect, description.TurbulenceForce, out turbVect);


                Vector2D.Add(in dir, in turbVect, out dir);
            }


            // The pull is proportional to the offset from MagneticPoint, in the same
            // spawn-relative frame as Position.
            float magneticFactorX = description.MagneticPoint.X - particle->Position.X;
            float magneticFactorY = description.MagneticPoint.Y - particle->Position.Y;

            if (magneticFactorX != 0f || magneticFactorY != 0)
            {
                dir.X += magneticFactorX * description.MagneticForce;
                dir.Y += magneticFactorY * description.MagneticForce;
            }

            // Velocity changes first, so the position update uses the new velocity.
            particle->Direction.X += dir.X * timeInSeconds;
            particle->Direction.Y += dir.Y * timeInSeconds;

            // The exponent is the step truncated to whole milliseconds: 0.99 over 0.0105 s uses
            // exponent 10, about 0.904.
            float viscosityFactor = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosityFactor;
            particle->Direction.Y *= viscosityFactor;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // These rates come from NextKeyFrame and stay constant for the whole span.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Moves a particle into the span from its current keyframe to the next one. It sets
        /// LifeTime from the start keyframe and sets rates that bring each flagged channel to the
        /// target keyframe by the span's end. It returns false when no next keyframe exists.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping needs at least two keyframes and restarts at span 0 to 1, interpolating
                // from wherever the particle's values ended.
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
                // Variance is scaled by r rather than mod, so it spreads LifeTime one way only.
                particle->LifeTime = frame->LifeTime + frame->LifeTimeVariance * random.NextFloat();
            }
            // The reciprocal turns differences into per-second rates: size going from 10 to 30
            // over 2 s gives 10 per second.
            frameT = 1f / particle->LifeTime;

            particle->KeyFrameIndex++;
            fixed (KeyFrame* frame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float mod;

                // Flags of the start keyframe choose the channels; unflagged ones get a rate of 0
                // and keep their value.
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
                    // Without the Frame flag the emitter's base FrameSpeed applies, with no
                    // variance.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
