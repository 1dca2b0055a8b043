/*
 * Advances one layer of particles by one frame and emits new ones. Particles are packed as raw
 * Particle7585864 records in layer.ParticlesData, with the live ones first. Update ages each live
 * particle with ProcessLifeTime and moves it with StepParticle. When a particle reaches its target
 * keyframe, Update calls NextKeyFrame to aim it at the following one. If there is no following
 * keyframe, the particle is removed and a death emitter is added to DeathLayer. New particles then
 * come from each emitter context, first as pending bursts and then at a timed rate. InitParticle
 * seeds a particle, and NextKeyFrame must run next to set its deltas before it is stepped.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    //§<summary>
    //§Provides methods for updating particles of a specific layer.
    //§</summary>
    public class LayerUpdater1047775230
        : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets ParticlesData as an array of this struct, so the stride of that
        /// buffer must match this byte size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle7585864); }
        }

        /// <summary>
        /// Seeds a particle from the emitter's settings and its first keyframe, blended with the
        /// emitter context's state. delta moves the spawn point from Position back toward
        /// PrevPosition. With Position (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition is
        /// (7.5,0).
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Emitter emitter,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle7585864* particle,
            float delta)
        {
            Vector2D positionVariance;
            Vector2D originPosition;
            float variance;

            // Maps the random sample r to 1 - 2r, so a sample in 0..1 gives a factor in -1..1. For
            // example, r = 0.25 gives 0.5, and LifeTime becomes the base plus half the variance.
            variance = (1f - random.NextFloat() * 2f);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D temp;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The shape function gives an offset, which is jittered by up to ±PositionVariance per
            // axis and shifted by the emitter's position relative to origin.
            emitter.Function.Function(random, emitter, out originPosition);
            positionVariance.X = random.NextFloat();
            originPosition.X += (positionVariance.X * 2.0f - 1f) * emitter.PositionVariance.X;
            originPosition.X += emitter.EmitterPosition.X - origin.X;
            positionVariance.Y = random.NextFloat();
            originPosition.Y += (positionVariance.Y * 2.0f - 1f) * emitter.PositionVariance.Y;
            originPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so Position stays an offset from
            // EmitPosition. RenderPosition is the absolute sum of the two.
            particle->Position.X = transform.A * originPosition.X + transform.B * originPosition.Y;
            particle->Position.Y = transform.C * originPosition.X + transform.D * originPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = (1f - random.NextFloat() * 2f);
            float cos, sin;
            // The angle is in degrees. The unit direction goes through the same matrix as the
            // position and is then scaled by the randomized speed, so Direction holds a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = (1f - random.NextFloat() * 2f);
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = (1f - random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = (1f - random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // The inherited velocity is added after the speed scaling, so it is not multiplied by
            // the particle's speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            variance = (1f - random.NextFloat() * 2f);
            // Blends the first keyframe color with the context color by ColorInheritance, then
            // adds variance. With keyframe R 1, context R 0 and inheritance 0.25, R starts at 0.75
            // plus variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * variance;

            variance = (1f - random.NextFloat() * 2f);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * variance;

            variance = (1f - random.NextFloat() * 2f);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * variance;

            variance = (1f - random.NextFloat() * 2f);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * variance;

            variance = (1f - random.NextFloat() * 2f);
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
            // The render size mirrors the logical size, and StepParticle keeps the two in step.
            particle->RenderSizeX = particle->SizeX;

            variance = (1f - random.NextFloat() * 2f);
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            variance = (1f - random.NextFloat() * 2f);
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;
            variance = (1f - random.NextFloat() * 2f);
            // This value survives when the emitter has a single keyframe, because NextKeyFrame
            // then returns before reassigning FrameSpeed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        //§<summary>
        //§Updates particles of the specified layer.
        //§</summary>
        //§<param name="layer">Layer of particles to update.</param>
        //§<param name="random">Pseudorandom number generator.</param>
        //§<param name="origin">Origin of the particle system.</param>
        //§<param name="transform">Transformation to apply to the particles positions.</param>
        //§<param name="frameTime">Time elapsed since the last call to the method, in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds: 16 ms gives 0.016 s and tcoef 62.5. tcoef turns
            // leftover seconds into a fraction of the frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float tcoef = 1f / timeInSeconds;

            // Pins the byte buffer so the particle pointers stay valid for the whole update.
            fixed (byte* pParticles = layer.ParticlesData)
            {
                Particle7585864* pi = (Particle7585864*)pParticles;
                Layer deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;
                EmitterContext[] emitterContexts;
                uint maxParticles;
                float emissionRate;

                // Each pass either steps the particle and moves on, or handles a keyframe change
                // and repeats the same index through the i-- at the bottom.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's age is still below the start time of its target
                    // keyframe. Otherwise it has arrived and needs a new target.
                    if (ProcessLifeTime(&pi[i], description.KeyFrames, timeInSeconds))
                    {
                        StepParticle(description, &pi[i], timeInSeconds);
                        continue;
                    }

                    if (NextKeyFrame(random, description, &pi[i]) == false)
                    {
                        // The particle has run out of keyframes. Its final render position,
                        // velocity, color, size and lifetime seed an emitter context in the death
                        // layer.
                        ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                        deathEmitterContext.Position = pi[i].RenderPosition;
                        // With PrevPosition equal to Position, the death emitter's first emissions
                        // are not spread along a path.
                        deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                        deathEmitterContext.Direction = pi[i].Direction;
                        deathEmitterContext.Color.R = pi[i].ColorR;
                        deathEmitterContext.Color.G = pi[i].ColorG;
                        deathEmitterContext.Color.B = pi[i].ColorB;
                        deathEmitterContext.Color.A = pi[i].ColorA;
                        deathEmitterContext.Size.X = pi[i].SizeX;
                        deathEmitterContext.Size.Y = pi[i].SizeY;
                        deathEmitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                        deathEmitterContext.EmitCount = 0f;
                        deathEmitterContext.LifeTime = pi[i].LifeTime;
                        // With EmitProbability chance the context starts at age 0. Otherwise it
                        // starts at float.MinValue, and adding frame times leaves it at that huge
                        // negative value. That keeps it below the emission window, so rate-based
                        // emission never happens. The InitialParticleCount burst is not gated by
                        // this.
                        deathEmitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.Emitter.EmitProbability) ? 0f : float.MinValue;

                        // Swap-remove: the last live particle fills the hole, so particle order is
                        // not preserved.
                        layer.ParticlesCount--;
                        pi[i] = pi[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes the time ProcessLifeTime just added, because the repeat pass adds
                        // it again. After a loopback reset, the age becomes -t here and returns to
                        // 0 on the repeat.
                        pi[i].ElapsedTime -= timeInSeconds;
                    }
                    // Repeats this index, either for the particle swapped in or for the same
                    // particle heading to its new keyframe. A long frame can cross several
                    // keyframes this way.
                    i--;
                }

                emitterContexts = layer.EmitterContexts;
                // Clamps the limit to layer.Capacity, since new particles are written at
                // pi[layer.ParticlesCount].
                maxParticles = (uint)description.ParticleLimit;
                if (maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Bursts are placed at the context's current position and are not stepped this
                    // frame. Any count left when the limit is hit carries over to later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, description, ref emitterContext, origin, transform, &pi[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, description, &pi[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds per particle, and EmitCount banks time toward the
                // next emission.
                emissionRate = description.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // The context's age advances every frame, even when it is skipped below. A
                        // Duration of -1 means no limit.
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        if (description.Duration != -1f && elapsedTime > description.Duration)
                        {
                            continue;
                        }

                        // Emission only happens between the start and end percentages of the
                        // context's own lifetime. Time outside that window is not banked into
                        // EmitCount.
                        float minTime = description.StartEmitTimePercent * emitterContext.LifeTime;
                        float maxTime = description.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime < minTime || emitterContext.ElapsedTime >= maxTime)
                        {
                            continue;
                        }

                        float emitCount = emitterContext.EmitCount + timeInSeconds;

                        // With rate 0.005, a 0.016 s frame and empty EmitCount, three particles
                        // come out with leftovers 0.011, 0.006 and 0.001. They are placed at
                        // fractions 0.6875, 0.375 and 0.0625 back along the path and pre-stepped
                        // by those leftovers.
                        while (emitCount >= emissionRate && layer.ParticlesCount < maxParticles)
                        {
                            emitCount -= emissionRate;

                            InitParticle(random, description, ref emitterContext, origin, transform, &pi[layer.ParticlesCount], emitCount * tcoef);

                            NextKeyFrame(random, description, &pi[layer.ParticlesCount]);
                            // A particle already past its first target keyframe after the pre-step
                            // is not counted. Its slot is reused by the next iteration.
                            if (ProcessLifeTime(&pi[layer.ParticlesCount], description.KeyFrames, emitCount))
                            {
                                StepParticle(description, &pi[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // Set when the limit stopped emission early. The modulo drops the backlog
                        // so it does not burst out once room frees up: 0.016 % 0.005 leaves 0.001.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached. With LifeTime 2 and StartTimePercent
        /// 0.5, this returns true until the age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Advances color, size and frame linearly by the per-second rates NextKeyFrame set, then
        /// integrates motion with the frame time.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D direction;
            Vector2D temp;

            // Radial acceleration points along the offset from EmitPosition. Tangential
            // acceleration is perpendicular to it as (y, -x). Both are skipped at the origin,
            // where the offset has no direction to normalize.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalized;
                Vector2D.Normalize(in particle->Position, out normalized);
                Vector2D tangential = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = normalized.X + tangential.X;
                acceleration.Y = normalized.Y + tangential.Y;
            }

            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // The magnetic pull grows with the distance from the particle's absolute position to
            // MagneticPoint.
            direction.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            direction.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in acceleration, in direction, out acceleration);

            // Air resistance is a drag proportional to the current velocity.
            temp.X = -particle->Direction.X * description.AirResistance;
            temp.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in acceleration, in temp, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity is raised to the whole number of milliseconds. For example, 0.999 over
            // 16.6 ms becomes 0.999^16 ≈ 0.984.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in the velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // Rebuilt from EmitPosition and Position each step, so the blend below does not
            // compound across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age. At age 1 of a lifetime of 2 with multiplier 1, the
            // weight is 0.5.
            float blendAlphaPercent = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendAlphaPercent, out particle->RenderPosition);
        }

        /// <summary>
        /// Sets per-second rates so that linear stepping reaches the next keyframe's values, plus
        /// variance, at its start time. With start 0.5, LifeTime 2 and age 0.2, invAge is 1.25.
        /// ColorR going from 0.2 to 1.0 then gets a rate of 1.0 per second. Returns false when
        /// there is no next keyframe: no loopback, fewer than two keyframes, or no lifetime.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                // On loopback only the index and age reset. The current values are kept and
                // animate toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 keyFrame0 = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels animate. A channel whose
            // flag is off gets a zero rate and holds its value.
            ParticlesFlags flags = keyFrame0.UpdateFlags;

            particle->KeyFrameIndex++;

            float invAge, variance, r, g, b, a;
            ref KeyFrame2 keyFrame1 = ref emitter.KeyFrames[particle->KeyFrameIndex];

            invAge = 1f / (keyFrame1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                r = keyFrame1.Color.R;
                particle->DeltaColorR = (r + keyFrame1.ColorVariance.R * variance - particle->ColorR) * invAge;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                g = keyFrame1.Color.G;
                particle->DeltaColorG = (g + keyFrame1.ColorVariance.G * variance - particle->ColorG) * invAge;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                b = keyFrame1.Color.B;
                particle->DeltaColorB = (b + keyFrame1.ColorVariance.B * variance - particle->ColorB) * invAge;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                a = keyFrame1.Color.A;
                particle->DeltaColorA = (a + keyFrame1.ColorVariance.A * variance - particle->ColorA) * invAge;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                particle->DeltaSizeX = (keyFrame1.Size.X + keyFrame1.SizeVariance.X * variance - particle->SizeX) * invAge;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = (1f - random.NextFloat() * 2f);

                particle->DeltaSizeY = (keyFrame1.Size.Y + keyFrame1.SizeVariance.Y * variance - particle->SizeY) * invAge;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            // Drawn before the test because both branches use it. Without the Frame flag,
            // FrameSpeed is re-randomized from the emitter's base values.
            variance = (1f - random.NextFloat() * 2f);

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame1.Frame + keyFrame1.FrameVariance * variance - particle->Frame) * invAge;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
