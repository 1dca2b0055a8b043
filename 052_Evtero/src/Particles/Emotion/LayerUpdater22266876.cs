/*
 * Each frame this advances the particles of one emitter layer, which are stored in a byte buffer
 * read as packed Particle5488712 records, and then spawns new particles. Update pins the buffer
 * and ages each live particle with ProcessLifeTime. It moves survivors with StepParticle and
 * passes expired ones to NextKeyFrame, which either opens their next keyframe segment or lets
 * Update remove them by copying the last particle into their slot. It then emits queued burst
 * particles and interval-timed particles for each emitter context. Each new particle is built by
 * InitParticle and given its first segment by NextKeyFrame. Per-second deltas make colour, size
 * and frame interpolate linearly, while forces drive the motion.
 */
using Evtero.Utils;
using System;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    #region NOSITE__CODEGEN__
    public class LayerUpdater22266876 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as an array of records of this size, indexed from 0 up to
        /// ParticlesCount.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a new particle from the emitter and keyframe 0. Each varied property is base +
        /// variance × scalar, with scalar = 1 − 2r; for example, Speed 100, SpeedVariance 20 and r
        /// 0.25 give scalar 0.5 and a speed of 110. LifeTime is left at 0 and the delta fields are
        /// not set, so each caller follows with NextKeyFrame, which gives the real lifetime and the
        /// per-second deltas.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle5488712* particle)
        {
            var description = layer.Emitter;
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;
            Vector2D rnd, mod;
            rnd.X = random.NextFloat();
            rnd.Y = random.NextFloat();
            // Function turns the two random numbers and PositionVariance into an offset, which is
            // then shifted by the emitter position measured from origin.
            description.Function(rnd, description.PositionVariance, out mod);
            mod.X += description.EmitterPosition.X - origin.X;
            mod.Y += description.EmitterPosition.Y - origin.Y;
            // Only the 2×2 linear part of the transform is applied, with no translation, so
            // Position stays measured from origin. StepParticle relies on this when it uses
            // Position as the radial direction.
            particle->Position.X = transform.A * mod.X + transform.B * mod.Y;
            particle->Position.Y = transform.C * mod.X + transform.D * mod.Y;
            float scalar = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The unit vector at the varied angle goes through the same 2×2
            // transform and is then scaled by the varied speed, so Direction holds a velocity per
            // second.
            CosSin(ToRadians(description.Angle + description.AngleVariance * scalar), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            float speed = description.Speed + description.SpeedVariance * scalar;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * scalar;
            // NextKeyFrame overwrites this zero with the lifetime of the first segment.
            particle->LifeTime = 0.0f;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame replaces FrameSpeed whenever it opens a segment, either with a computed
            // speed or with the unvaried emitter FrameSpeed, so this varied value lasts only when
            // no segment can open.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * scalar;
        }

        /// <summary>
        /// The loop index goes back one after each expiry because removal copies the last particle
        /// into the freed slot, so particle order is not kept.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds: 16 becomes 0.016 s, the unit used for lifetimes, the
            // emission interval and every per-second rate.
            float timeInSeconds = frameTime * 0.001f;
            // Pinning keeps the raw Particle5488712 pointers valid for the whole update, including
            // the emission loops that write at index ParticlesCount.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5488712*)data;
                var description = layer.Emitter;
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still alive steps by the full frame. An expired one either
                    // advances to the next keyframe, and is stepped on the revisit below, or is
                    // removed.
                    if (ProcessLifeTime(&particles[i], timeInSeconds))
                    {
                        StepParticle(description, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer, &particles[i]))
                        {
                            // Decrementing first makes ParticlesCount the index of the last live
                            // particle, which is copied over slot i. When i is itself the last
                            // slot it is copied onto itself, and the loop then ends.
                            layer.ParticlesCount -= 1;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Example: LifeTime 0.010 and a frame of 0.016 leave −0.006. The new
                            // keyframe gives 0.5, this makes it 0.516, and the revisit subtracts
                            // 0.016 to reach 0.5 before stepping the whole frame with the new
                            // deltas.
                            particles[i].LifeTime += timeInSeconds;
                        }
                        // Slot i is processed again, either the same particle with its new
                        // keyframe lifetime, given back the frame time so the revisit takes it
                        // once, or the one moved in from the end. A keyframe whose lifetime is
                        // negative can keep this loop on one slot.
                        i--;
                    }
                }
                var ctx = layer.EmitterContexts;
                // A negative ParticleLimit wraps to a large uint in this cast and is then clamped,
                // so limit is at most Capacity.
                uint limit = (uint)description.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Queued burst particles for this context are spawned at once, with no aging.
                    // Any count past the limit stays in EmitParticleCount for a later frame.
                    while (ctx[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ctx[i].Position, origin, transform, &particles[layer.ParticlesCount]);
                        NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount += 1;
                        ctx[i].EmitParticleCount -= 1;
                    }
                }
                // EmissionRate is used as the interval in seconds between emissions. Zero or a
                // negative value turns off timed emission.
                float emitInterval = description.EmissionRate;
                if (emitInterval > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var elapsedTime = ref ctx[i].ElapsedTime;
                        var totalElapsedTime = elapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (totalElapsedTime < 0) continue;
                        // Duration −1 means emitting without end. Otherwise a context stops once
                        // its elapsed time passes Duration.
                        if (description.Duration != -1.0f && totalElapsedTime > description.Duration)
                        {
                            continue;
                        }
                        // EmitCount carries unspent time from earlier frames. Example: interval
                        // 0.005, carried 0.002 and frame 0.016 give 0.018. Three particles come
                        // out with 0.013, 0.008 and 0.003 left, and 0.003 is stored.
                        var totalEmitTime = ctx[i].EmitCount + timeInSeconds;
                        while (totalEmitTime >= emitInterval && layer.ParticlesCount < limit)
                        {
                            totalEmitTime -= emitInterval;
                            InitParticle(random, layer, ctx[i].Position, origin, transform, &particles[layer.ParticlesCount]);
                            NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
                            // Each new particle is aged and moved by the time left after its
                            // emission point, which spreads particles across the frame. A particle
                            // whose first segment is shorter than that time is not counted, so the
                            // next emission overwrites its slot.
                            if (ProcessLifeTime(&particles[layer.ParticlesCount], totalEmitTime))
                            {
                                StepParticle(description, &particles[layer.ParticlesCount], totalEmitTime);
                                layer.ParticlesCount += 1;
                            }
                        }
                        if (totalEmitTime >= emitInterval)
                        {
                            // This is reached only when the limit stopped the loop. It cuts the
                            // backlog below one interval, so a limit that later frees up does not
                            // release the stored emissions at once: 0.018 % 0.005 leaves 0.003.
                            totalEmitTime %= emitInterval;
                        }
                        ctx[i].EmitCount = totalEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// Spends time from the current keyframe segment and reports whether any remains. Any
        /// overshoot stays as a negative LifeTime, and exactly zero still counts as alive.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0.0f;
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Accelerations change Direction first, and
        /// the updated velocity then moves Position. Colour, size and frame change linearly by
        /// their per-second deltas.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            Vector2D mod = Vector2D.Zero, location;
            // Radial acceleration acts along Position, away from origin when positive. Tangential
            // acceleration acts along the perpendicular (y, −x). A particle exactly at origin has
            // no direction to normalize, so both are skipped.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out var direction);
                Vector2D perp = new Vector2D(direction.Y, -direction.X);
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;
                perp.X *= particle->TangentialAccel;
                perp.Y *= particle->TangentialAccel;
                mod.X = direction.X + perp.X;
                mod.Y = direction.Y + perp.Y;
            }
            mod.X += description.Gravity.X;
            mod.Y += description.Gravity.Y;
            // Position is mapped into the unit square of TurbulenceArea. Outside [0, 1) on either
            // axis, no turbulence applies.
            location.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            location.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (location.X >= 0.0f && location.Y >= 0.0f &&
                location.X < 1.0f && location.Y < 1.0f)
            {
                byte* ptr = (byte*)description.TurbulenceMapImage;
                // This is a row-major lookup with one byte per pixel. For location (0.5, 0.25) on
                // a 128×64 map, column 64 and row 16 give an offset of 64 + 16 × 128 = 2112.
                ptr += (int)(location.X * description.TurbulenceMapImageSize.Width) + (int)(location.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
                // The byte picks a direction from 0 radians at 0 up to 2π at 255. The unit vector
                // at that angle, scaled by TurbulenceForce, is added to the acceleration.
                float v = *ptr / 255.0f * (float)Math.PI * 2.0f;
                CosSin(v, out location.X, out location.Y);
                Vector2D.Multiply(in location, description.TurbulenceForce, out location);
                Vector2D.Add(in mod, in location, out mod);
            }
            // The magnetic pull grows linearly with the distance to MagneticPoint and is scaled by
            // MagneticForce.
            float x = description.MagneticPoint.X - particle->Position.X;
            float y = description.MagneticPoint.Y - particle->Position.Y;
            if (x != 0.0f || y != 0.0f)
            {
                mod.X += x * description.MagneticForce;
                mod.Y += y * description.MagneticForce;
            }
            particle->Direction.X += mod.X * timeInSeconds;
            particle->Direction.Y += mod.Y * timeInSeconds;
            // Viscosity is raised to the number of whole milliseconds in the step, so 0.99 over a
            // 16 ms step multiplies the velocity by 0.99^16 ≈ 0.851. Steps under 1 ms truncate the
            // exponent to 0.
            float scalar = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            particle->Direction.X *= scalar;
            particle->Direction.Y *= scalar;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Opens the segment from the particle's keyframe k to k + 1. The lifetime comes from k.
        /// For each property flagged in k's UpdateFlags, a per-second delta is chosen so that the
        /// property reaches the varied value of k + 1 when the lifetime runs out. Returns false and
        /// leaves the particle unchanged when k is the last keyframe and either looping is off or
        /// only one keyframe exists.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle5488712* particle)
        {
            // With loopback the index returns to 0, so the next segment takes keyframe 0's
            // lifetime and flags and interpolates from the particle's current values toward
            // keyframe 1.
            if (particle->KeyFrameIndex >= (layer.Emitter.KeyFrames.Length - 1))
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
            ParticlesFlags flags;
            float scalar;
            fixed(KeyFrame* keyFrames = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = keyFrames->UpdateFlags;
                // LifeTimeVariance is multiplied by the raw random value rather than the symmetric
                // 1 − 2r scalar used elsewhere.
                particle->LifeTime = keyFrames->LifeTime + keyFrames->LifeTimeVariance * random.NextFloat();
            }
            scalar = 1.0f / particle->LifeTime;
            particle->KeyFrameIndex += 1;
            fixed(KeyFrame * nKeyFrames = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.R;
                    // Example: ColorA at 1.0, a target of 0.0 with zero variance and a lifetime of
                    // 2 s give a delta of −0.5 per second, which reaches 0.0 after 2 s of
                    // stepping.
                    particle->DeltaColorR = (value + nKeyFrames->ColorVariance.R * delta - particle->ColorR) * scalar;
                }
                else
                {
                    // An unflagged property keeps its value for the whole segment.
                    particle->DeltaColorR = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.G;
                    particle->DeltaColorG = (value + nKeyFrames->ColorVariance.G * delta - particle->ColorG) * scalar;
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.B;
                    particle->DeltaColorB = (value + nKeyFrames->ColorVariance.B * delta - particle->ColorB) * scalar;
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.A;
                    particle->DeltaColorA = (value + nKeyFrames->ColorVariance.A * delta - particle->ColorA) * scalar;
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }
                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    float delta = 1.0f - (float)random.NextDouble() * 2.0f;
                    particle->DeltaSizeX = (nKeyFrames->Size.X + nKeyFrames->SizeVariance.X * delta - particle->SizeX) * scalar;
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    // For frames, the speed itself is the per-second delta. Without the flag, the
                    // emitter's unvaried FrameSpeed is put back.
                    particle->FrameSpeed = (nKeyFrames->Frame + nKeyFrames->FrameVariance * delta - particle->Frame) * scalar;
                }
                else
                {
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }
            return true;
        }
    }
    #endregion
}
