/*
 * Advances one particle layer per frame. It moves and ages live particles, chains each one through
 * the emitter's keyframes, retires the dead ones and spawns new ones from burst counts and a timed
 * emission interval. Update drives every pass over the pinned ParticlesData buffer. StepParticle
 * integrates forces, edge bounces and linear deltas, and NextKeyFrame sets those deltas so each
 * value lands on the next keyframe's target when the segment's LifeTime runs out. InitParticle
 * leaves the deltas unset, so NextKeyFrame must follow it.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater15990782 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record; Update casts ParticlesData to an array of this
        /// struct, so both must agree.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle15974472); } }

        /// <summary>
        /// Fills a fresh record from keyframe 0. Most per-particle values are rolled as base plus
        /// variance times (1 - 2r), so r = 0.25 gives +0.5 of the variance and r = 0.75 gives -0.5.
        /// </summary>
        protected void InitParticle(
            XorshiftRandom random, Layer layer,
            ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            Particle15974472* particle)
        {
            particle->KeyFrameIndex = 0;
            // Kept apart from Position so Position stays relative to the emit point; the radial
            // and tangential forces and the death emitter position rely on that split.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            var description = layer.Emitter;

            // baseX and x2 are reused below to pick the color mask pixel, so where a particle
            // spawns inside the variance box decides its mask color.
            var baseX = random.NextFloat();
            float x = description.PositionVariance.X * (baseX * 2 - 1) + description.EmitterPosition.X - origin.X;
            float x2 = random.NextFloat();
            float y = description.PositionVariance.Y * (x2 * 2 - 1) + description.EmitterPosition.Y - origin.Y;
            // Only the linear part of transform is applied: x' = A x + B y, y' = C x + D y. With A
            // = D = 0, B = -1 and C = 1, the offset (2, 0) becomes (0, 2).
            particle->Position.X = transform.A * x + transform.B * y;
            particle->Position.Y = transform.C * x + transform.D * y;
            
            // ANGLE
            float sin, cos;
            float randomVariance = 1 - random.NextFloat() * 2;
            // Angle is in degrees. Its unit vector goes through the same matrix as the position,
            // and the rolled speed then scales it into a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * randomVariance), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            
            randomVariance = 1 - random.NextFloat() * 2;
            var speed = description.Speed + description.SpeedVariance * randomVariance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * randomVariance;

            // The lifetime roll is one-sided, base plus variance times r. NextKeyFrame rolls it
            // again from keyframe 0 right after.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            // Maps the position rolls onto mask pixels: with a 64-wide mask and baseX = 0.5,
            // colorX = (int)(0.5 * 63) = 31. The offset colorX + colorY * width reads the mask row
            // by row as 32-bit values.
            var colorX = (int)(baseX * (layer.ColorMaskWidth - 1));
            var colorY = (int)(x2 * (layer.ColorMaskHeight - 1));
            var cm = (uint*)layer.ColorMask;
            cm += (colorX + colorY * layer.ColorMaskWidth);
            var maskColor = new ColorF(new Color(*cm));

            randomVariance = 1 - random.NextFloat() * 2;
            // Each mask channel is stored so NextKeyFrame can tint every later keyframe target by
            // the same pixel.
            particle->ColorMaskR = maskColor.R;
            particle->ColorR = description.KeyFrames[0].Color.R * maskColor.R +
                                description.KeyFrames[0].ColorVariance.R * randomVariance;
            
            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorMaskG = maskColor.G;
            particle->ColorG = description.KeyFrames[0].Color.G * maskColor.G +
                                description.KeyFrames[0].ColorVariance.G * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorMaskB = maskColor.B;
            particle->ColorB = description.KeyFrames[0].Color.B * maskColor.B +
                               description.KeyFrames[0].ColorVariance.B * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorMaskA = maskColor.A;
            particle->ColorA = description.KeyFrames[0].Color.A * maskColor.A +
                               description.KeyFrames[0].ColorVariance.A * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->SizeX = description.KeyFrames[0].Size.X
                                + description.KeyFrames[0].SizeVariance.X * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->SizeY = description.KeyFrames[0].Size.Y
                                + description.KeyFrames[0].SizeVariance.Y * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame
                                + description.KeyFrames[0].FrameVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = description.FrameSpeed
                                + description.FrameSpeedVariance * randomVariance;
        }

        /// <summary>
        /// Runs three passes over the pinned buffer: step or retire live particles, drain burst
        /// counts, then emit on the timed interval. Live particles fill slots 0 to ParticlesCount -
        /// 1 with no gaps.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform,
            float frameTime)
        {
            // Scales frameTime by 1/1000 into the seconds StepParticle takes, so 16 becomes 0.016.
            var delta = frameTime * 0.001f;

            fixed (byte* p = layer.ParticlesData)
            {
                var particles = (Particle15974472*)p;
                var deathLayer = layer.DeathLayer;
                var description = layer.Emitter;

                // A particle survives if its segment still has life or NextKeyFrame starts another
                // segment. Only when both fail is it removed.
                for (int i = 0; i < layer.ParticlesCount; i++)
                    if (!StepParticle(description, particles + i, delta) && !NextKeyFrame(random, layer, particles + i))
                    {
                        // The death layer gets an emitter at the particle's final spot, the emit
                        // point plus its relative offset.
                        deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                        // Swap-remove: the last live particle moves into this slot, and i steps
                        // back so the moved particle is still processed in this pass. Particle
                        // order is not kept.
                        layer.ParticlesCount--;
                        particles[i--] = particles[layer.ParticlesCount];
                    }

                var contexts = layer.EmitterContexts;
                var emitLimit = (uint)description.ParticleLimit;
                // The cap is the lower of ParticleLimit and Capacity, so no record is written past
                // Capacity slots.
                if (emitLimit > layer.Capacity) emitLimit = layer.Capacity;

                // Burst emission spends each context's pending count one particle at a time.
                // Whatever the cap blocks stays pending, and burst particles are not stepped in
                // the frame they appear.
                for (int i = 0; i < layer.EmittersCount; i++)
                    while (contexts[i].EmitParticleCount > 0 && layer.ParticlesCount < emitLimit)
                    {
                        InitParticle(random, layer, ref contexts[i].Position, ref origin, ref transform, particles + layer.ParticlesCount);
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);
                        contexts[i].EmitParticleCount--;
                        layer.ParticlesCount++;
                    }
                
                var emitRate = description.EmissionRate;
                
                // EmissionRate acts as the interval in seconds between particles. EmitCount
                // gathers elapsed time, and one particle is made per full interval.
                if (emitRate > 0) for (int i = 0; i < layer.EmittersCount; i++)
                {
                    var elapsedTime = contexts[i].ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0) continue;

                    // A Duration of -1 emits without end; otherwise timed emission stops once
                    // ElapsedTime passes Duration.
                    if (description.Duration == -1f || elapsedTime <= description.Duration)
                    {
                        var emitCount = contexts[i].EmitCount + delta;

                        // Trace with rate 0.01, 0.005 carried over and delta 0.016: emitCount is
                        // 0.021. The first particle is stepped by the 0.011 left and the second by
                        // 0.001, leaving 0.001.
                        while (emitCount >= emitRate && layer.ParticlesCount < emitLimit)
                        {
                            emitCount -= emitRate;
                            InitParticle(random, layer, ref contexts[i].Position, ref origin, ref transform, particles + layer.ParticlesCount);
                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);
                            // Stepping by the leftover time places each particle as if born at its
                            // own moment in the frame. A particle that does not outlive that time
                            // is not counted, and the next one reuses its slot.
                            if (StepParticle(description, particles + layer.ParticlesCount, emitCount)) layer.ParticlesCount++;
                        }

                        // If the cap stopped the loop, the backlog is cut to under one interval,
                        // so 0.035 at rate 0.01 becomes 0.005 instead of bursting later.
                        if (emitCount >= emitRate) emitCount %= emitRate;
                        contexts[i].EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without moving the particle once its segment LifeTime drops below zero.
        /// Velocity is updated before position, so the new velocity moves the particle in this same
        /// step.
        /// </summary>
        protected bool StepParticle(
            Emitter description, 
            Particle15974472* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (particle->LifeTime < 0) return false;
            
            Vector2D accel = Vector2D.Zero;
            
            // Radial and tangential forces follow the offset from the emit point. A zero offset
            // has no direction to normalize, so both are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalize; Vector2D.Normalize(in particle->Position, out normalize);
                // (y, -x) is the offset turned a quarter turn, which gives the tangential
                // direction.
                Vector2D tangential = new Vector2D(normalize.Y, - normalize.X);
                normalize.X *= particle->RadialAccel;
                normalize.Y *= particle->RadialAccel;
                
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                
                accel = new Vector2D(normalize.X + tangential.X, normalize.Y + tangential.Y);
            }
            
            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // The magnetic pull grows linearly with the distance between MagneticPoint and the
            // emit-relative position.
            var xDistance = description.MagneticPoint.X - particle->Position.X;
            var yDistance = description.MagneticPoint.Y - particle->Position.Y;
            if (xDistance != 0 || yDistance != 0)
            {
                accel.X += xDistance * description.MagneticForce;
                accel.Y += yDistance * description.MagneticForce;
            }

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // The exponent is the step in whole milliseconds, so a 16.7 ms step uses 16 and a step
            // under 1 ms applies no damping.
            var powerViscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= powerViscosity;
            particle->Direction.Y *= powerViscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Reflects the position across the edge, new = 2 * edge - position, so LeftEdge 0 and
            // x = -3 give 3. The whole velocity is scaled by the bounce factor, and only the
            // crossing component is reversed.
            if (particle->Position.X < description.LeftEdge)
            {
                particle->Position.X = description.LeftEdge * 2 - particle->Position.X;
                Vector2D.Multiply(in particle->Direction, description.LeftEdgeBounce, out particle->Direction);
                particle->Direction.X = -particle->Direction.X;
            }

            if (particle->Position.X > description.RightEdge)
            {
                particle->Position.X = description.RightEdge * 2 - particle->Position.X;
                Vector2D.Multiply(in particle->Direction, description.RightEdgeBounce, out particle->Direction);
                particle->Direction.X = -particle->Direction.X;
            }

            // Bottom bounds the larger Y and top the smaller, so Y grows toward the bottom edge.
            if (particle->Position.Y > description.BottomEdge)
            {
                particle->Position.Y = description.BottomEdge * 2 - particle->Position.Y;
                Vector2D.Multiply(in particle->Direction, description.BottomEdgeBounce, out particle->Direction);
                particle->Direction.Y = -particle->Direction.Y;
            }

            if (particle->Position.Y < description.TopEdge)
            {
                particle->Position.Y = description.TopEdge * 2 - particle->Position.Y;
                Vector2D.Multiply(in particle->Direction, description.TopEdgeBounce, out particle->Direction);
                particle->Direction.Y = -particle->Direction.Y;
            }
            
            // The deltas from NextKeyFrame are per second, so these values reach the next
            // keyframe's targets as LifeTime reaches zero.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            
            return true;
        }

        /// <summary>
        /// Opens the segment from the current keyframe to the next. LifeTime and UpdateFlags come
        /// from the current keyframe and the targets from the next. It returns false when there is
        /// no next keyframe and looping is off or only one keyframe exists.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // After looping, the segment aims at keyframe 1 from whatever values the particle
                // holds, with no jump back to keyframe 0's values.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) particle->KeyFrameIndex = 0;
                else return false;
            }

            ParticlesFlags update;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                update = keyFrame->UpdateFlags;
                particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
            }

            // Each delta is (target - current) / LifeTime, so ColorR moving from 0.2 to 0.8 over
            // 0.5 s gives 1.2 per second.
            float invLifeTime = 1f / particle->LifeTime;

            particle->KeyFrameIndex++;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float randomVariance;

                // A channel whose flag is clear gets a zero delta and holds its value through the
                // segment.
                if ((update & ParticlesFlags.ColorR) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    var value = keyFrame->Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (value + keyFrame->ColorVariance.R * randomVariance - particle->ColorR) * invLifeTime;
                }
                else particle->DeltaColorR = 0f;

                if ((update & ParticlesFlags.ColorG) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    var value = keyFrame->Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (value + keyFrame->ColorVariance.G * randomVariance - particle->ColorG) * invLifeTime;
                }
                else particle->DeltaColorG = 0f;

                if ((update & ParticlesFlags.ColorB) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    var value = keyFrame->Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = (value + keyFrame->ColorVariance.B * randomVariance - particle->ColorB) * invLifeTime;
                }
                else particle->DeltaColorB = 0f;

                if ((update & ParticlesFlags.ColorA) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    var value = keyFrame->Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = (value + keyFrame->ColorVariance.A * randomVariance - particle->ColorA) * invLifeTime;
                }
                else particle->DeltaColorA = 0f;

                if ((update & ParticlesFlags.SizeX) != 0)
                {
                    randomVariance = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeX = (keyFrame->Size.X + keyFrame->SizeVariance.X * randomVariance - particle->SizeX) * invLifeTime;
                }
                else particle->DeltaSizeX = 0f;

                if ((update & ParticlesFlags.SizeY) != 0)
                {
                    randomVariance = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeY = (keyFrame->Size.Y + keyFrame->SizeVariance.Y * randomVariance - particle->SizeY) * invLifeTime;
                }
                else particle->DeltaSizeY = 0f;

                // A flagged frame sets FrameSpeed to reach the target frame at segment end.
                // Otherwise FrameSpeed returns to the emitter's base rate, without the variance
                // rolled in InitParticle.
                if ((update & ParticlesFlags.Frame) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    particle->FrameSpeed = (keyFrame->Frame + keyFrame->FrameVariance * randomVariance - particle->Frame) * invLifeTime;
                }
                else particle->FrameSpeed = layer.Emitter.FrameSpeed;
            }

            return true;
        }
    }
}
