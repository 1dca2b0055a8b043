/*
 * Simulates a particle layer whose particles also carry a rotation: each frame moves and ages
 * them, walks them through the emitter's keyframes, retires them and spawns replacements. Update
 * pins ParticlesData and calls StepParticle to integrate motion and apply linear deltas.
 * NextKeyFrame then computes new deltas whenever a segment expires, and InitParticle builds new
 * records from keyframe 0. Every spawn calls InitParticle and then NextKeyFrame, since
 * InitParticle does not set DeltaColor, DeltaSize or DeltaRotate.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater16252926 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one record; Update treats ParticlesData as consecutive records of this
        /// struct.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle16236616); } }

        /// <summary>
        /// Writes keyframe 0 starting values into the given slot. Symmetric rolls use base plus
        /// variance times (1 - 2r), so r = 0 gives +variance and r = 0.5 gives none.
        /// </summary>
        protected void InitParticle(
            XorshiftRandom random, Layer layer,
            ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            Particle16236616* particle)
        {
            particle->KeyFrameIndex = 0;
            // The emit point is held apart from Position, so Position stays an offset from it for
            // the radial forces and the death emitter position.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            var description = layer.Emitter;

            // These two rolls place the particle in the variance box and also choose its color
            // mask pixel, tying color to spawn spot.
            var baseX = random.NextFloat();
            float x = description.PositionVariance.X * (baseX * 2 - 1) + description.EmitterPosition.X - origin.X;
            float x2 = random.NextFloat();
            float y = description.PositionVariance.Y * (x2 * 2 - 1) + description.EmitterPosition.Y - origin.Y;
            // The matrix rotates or scales the offset without translating it: x' = A x + B y, y' =
            // C x + D y, so the identity matrix keeps (3, 1) as (3, 1).
            particle->Position.X = transform.A * x + transform.B * y;
            particle->Position.Y = transform.C * x + transform.D * y;
            
            // ANGLE
            float sin, cos;
            float randomVariance = 1 - random.NextFloat() * 2;
            // The degree angle's unit vector is turned by the same matrix as the position, then
            // multiplied by the rolled speed to form the velocity.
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

            // This roll only adds variance, base plus variance times r. NextKeyFrame replaces it
            // at once with a fresh roll from keyframe 0.
            particle->LifeTime = description.KeyFrames[0].LifeTime + description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            // With a 32 by 16 mask, baseX = 1 gives colorX 31 and x2 = 0.5 gives colorY (int)7.5 =
            // 7. The pointer then moves 31 + 7 * 32 = 255 values into the row-major mask.
            var colorX = (int)(baseX * (layer.ColorMaskWidth - 1));
            var colorY = (int)(x2 * (layer.ColorMaskHeight - 1));
            var cm = (uint*)layer.ColorMask;
            cm += (colorX + colorY * layer.ColorMaskWidth);
            var maskColor = new ColorF(new Color(*cm));

            randomVariance = 1 - random.NextFloat() * 2;
            // The mask channel is stored because NextKeyFrame multiplies every later keyframe
            // color by it.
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
            // Rotate starts from keyframe 0 plus a symmetric roll and changes later only through
            // DeltaRotate.
            particle->Rotate = description.KeyFrames[0].Rotate
                                + description.KeyFrames[0].RotateVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame
                                + description.KeyFrames[0].FrameVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            // This rolled FrameSpeed lasts only until NextKeyFrame sets a target speed or resets
            // it to the emitter's base.
            particle->FrameSpeed = description.FrameSpeed
                                + description.FrameSpeedVariance * randomVariance;
        }

        /// <summary>
        /// Three passes run over the pinned buffer: update or remove existing particles, spawn
        /// pending bursts, then spawn on the emission interval. The live set is always the first
        /// ParticlesCount records.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform,
            float frameTime)
        {
            // Turns frameTime into seconds by multiplying by 0.001, so 33 becomes 0.033.
            var delta = frameTime * 0.001f;

            fixed (byte* p = layer.ParticlesData)
            {
                var particles = (Particle16236616*)p;
                var deathLayer = layer.DeathLayer;
                var description = layer.Emitter;

                // Removal happens only when the segment has expired and no further keyframe
                // segment can start.
                for (int i = 0; i < layer.ParticlesCount; i++)
                    if (!StepParticle(description, particles + i, delta) && !NextKeyFrame(random, layer, particles + i))
                    {
                        // The death emitter is placed at emit point plus offset, where the
                        // particle ended.
                        deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                        // The last live record fills the gap and i is decremented, so that record
                        // is updated in this pass too. The array order is not preserved.
                        layer.ParticlesCount--;
                        particles[i--] = particles[layer.ParticlesCount];
                    }

                var contexts = layer.EmitterContexts;
                var emitLimit = (uint)description.ParticleLimit;
                // Spawning stops at the smaller of ParticleLimit and Capacity, which keeps writes
                // inside the buffer's Capacity records.
                if (emitLimit > layer.Capacity) emitLimit = layer.Capacity;

                // Bursts drain EmitParticleCount per context. Any count left when the cap is hit
                // waits for a later frame, and these particles get no step this frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                    while (contexts[i].EmitParticleCount > 0 && layer.ParticlesCount < emitLimit)
                    {
                        InitParticle(random, layer, ref contexts[i].Position, ref origin, ref transform, particles + layer.ParticlesCount);
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);
                        contexts[i].EmitParticleCount--;
                        layer.ParticlesCount++;
                    }
                
                var emitRate = description.EmissionRate;
                
                // EmitCount accumulates seconds, and a particle is spawned each time it covers one
                // EmissionRate interval; a rate of 0.05 gives 20 particles a second.
                if (emitRate > 0) for (int i = 0; i < layer.EmittersCount; i++)
                {
                    var elapsedTime = contexts[i].ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0) continue;

                    // With Duration -1 the context keeps emitting; otherwise emission ends once
                    // ElapsedTime exceeds Duration.
                    if (description.Duration == -1f || elapsedTime <= description.Duration)
                    {
                        var emitCount = contexts[i].EmitCount + delta;

                        // With rate 0.02, carry 0.015 and delta 0.033, emitCount is 0.048. Two
                        // particles are spawned and stepped by 0.028 and 0.008, and 0.008 carries
                        // to the next frame.
                        while (emitCount >= emitRate && layer.ParticlesCount < emitLimit)
                        {
                            emitCount -= emitRate;
                            InitParticle(random, layer, ref contexts[i].Position, ref origin, ref transform, particles + layer.ParticlesCount);
                            NextKeyFrame(random, layer, particles + layer.ParticlesCount);
                            // The leftover time ages each new particle by how long ago in the
                            // frame it would have been born. A particle whose lifetime is shorter
                            // is left uncounted, so its slot is overwritten.
                            if (StepParticle(description, particles + layer.ParticlesCount, emitCount)) layer.ParticlesCount++;
                        }

                        // When the cap ended the loop early, only the remainder under one interval
                        // is kept: 0.07 at rate 0.02 becomes 0.01.
                        if (emitCount >= emitRate) emitCount %= emitRate;
                        contexts[i].EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Gives false, leaving the particle untouched, once LifeTime falls below zero. Otherwise
        /// it updates velocity from the summed acceleration first, then position from that new
        /// velocity.
        /// </summary>
        protected bool StepParticle(
            Emitter description, 
            Particle16236616* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (particle->LifeTime < 0) return false;
            
            Vector2D accel = Vector2D.Zero;
            
            // The emit-relative offset gives the radial direction and its perpendicular (y, -x)
            // the tangential one. At a zero offset neither exists, so both terms are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalize; Vector2D.Normalize(in particle->Position, out normalize);
                Vector2D tangential = new Vector2D(normalize.Y, - normalize.X);
                normalize.X *= particle->RadialAccel;
                normalize.Y *= particle->RadialAccel;
                
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                
                accel = new Vector2D(normalize.X + tangential.X, normalize.Y + tangential.Y);
            }
            
            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // This pull toward MagneticPoint acts like a spring, proportional to the offset
            // between the point and the emit-relative position.
            var xDistance = description.MagneticPoint.X - particle->Position.X;
            var yDistance = description.MagneticPoint.Y - particle->Position.Y;
            if (xDistance != 0 || yDistance != 0)
            {
                accel.X += xDistance * description.MagneticForce;
                accel.Y += yDistance * description.MagneticForce;
            }

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // Viscosity is raised to the step length in whole milliseconds, so a 33.9 ms step
            // damps 33 times and a step under 1 ms not at all.
            var powerViscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= powerViscosity;
            particle->Direction.Y *= powerViscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Crossing an edge mirrors the position back inside, so RightEdge 100 and x = 104 give
            // 96. The velocity is scaled by that edge's bounce factor, and only the crossing
            // component flips sign.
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

            // BottomEdge is the upper limit on Y and TopEdge the lower one.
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
            
            // Color, size, rotation and frame move linearly by per-second deltas, arriving at the
            // next keyframe's targets as the segment's LifeTime ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            
            return true;
        }

        /// <summary>
        /// Begins a new segment. Its length and UpdateFlags come from the particle's current
        /// keyframe and its targets from the following keyframe. A false result means the particle
        /// is on its last keyframe and cannot loop, so Update removes it.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle16236616* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                // Looping sets the index to 0, so the next segment heads for keyframe 1 from the
                // particle's present values.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) particle->KeyFrameIndex = 0;
                else return false;
            }

            ParticlesFlags update;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                update = keyFrame->UpdateFlags;
                particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
            }

            // Each delta is (target - current) / LifeTime; Rotate going from 0 to 90 over 2 s
            // gives 45 per second.
            float invLifeTime = 1f / particle->LifeTime;

            particle->KeyFrameIndex++;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float randomVariance;

                // A cleared flag gives a zero delta, so that value stays fixed for the segment.
                if ((update & ParticlesFlags.ColorR) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    // Target colors are scaled by the mask channel saved at spawn, the same tint
                    // InitParticle applied.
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

                // Rotation steers toward the next keyframe's Rotate plus a symmetric roll, using
                // the same per-second scheme as color and size.
                if ((update & ParticlesFlags.Rotate) != 0)
                {
                    randomVariance = 1 - random.NextFloat() * 2;
                    particle->DeltaRotate = (keyFrame->Rotate + keyFrame->RotateVariance * randomVariance - particle->Rotate) * invLifeTime;
                }
                else particle->DeltaRotate = 0f;

                // With the Frame flag, FrameSpeed is set to reach the target frame at segment end.
                // Without it, FrameSpeed returns to the emitter's base FrameSpeed, dropping the
                // rolled variance.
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
