/*
 * Advances one layer's particles in the same way as a plain layer update, and also mirrors every
 * particle into a second layer, BirthLayer, as an emitter. Each frame, live particles are aged,
 * stepped, advanced through keyframes or removed, and new ones are then spawned from pending
 * counts and from the continuous rate. A spawned particle passes through InitParticle and then
 * NextKeyFrame, and only then is its position handed to BirthLayer.AddEmitter. Removal calls
 * BirthLayer.RemoveEmitter with the same index. Each frame, the position of live particle i is
 * written into BirthLayer.EmitterContexts[i], so the two layers rely on matching index order.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updater whose particles double as emission points for BirthLayer, kept in step with this
    /// layer's particle indices.
    /// </summary>
    public class LayerUpdater33014781 : LayerUpdater
    {
        /// <summary>
        /// The stride of ParticlesData; Update reads the byte buffer as consecutive structs of this
        /// size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Writes a new particle into the given slot, using the emitter's random ranges and
        /// keyframe 0. The lifetime is left at 0 for NextKeyFrame to replace.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
            Layer layer, in Vector2D position, in Vector2D origin,
            in Matrix2D transform, Particle16236616* particle)
        {
            Emitter description = layer.Emitter;

            particle->KeyFrameIndex = 0;

            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;


            // One random point drives both the spawn offset and the color-mask lookup below.
            Vector2D pos;
            pos.X = random.NextFloat();
            pos.Y = random.NextFloat();

            Vector2D posOut;
            description.Function(pos,
                description.PositionVariance, out posOut);

            // Makes the offset relative to origin, so the linear transform rotates and scales it
            // about that point.
            posOut.X += description.EmitterPosition.X - origin.X;
            posOut.Y += description.EmitterPosition.Y - origin.Y;

            // Only the linear part of the matrix is applied. The result is an offset that is later
            // added to EmitPosition to form the emitter position passed to BirthLayer.
            particle->Position.X = transform.A * posOut.X + transform.B * posOut.Y;
            particle->Position.Y = transform.C * posOut.X + transform.D * posOut.Y;


            // factor = 1 - 2r spreads each variance evenly to both sides; for example, r = 0.75
            // gives -0.5.
            float factor = 1 - random.NextFloat() * 2;
            float angle = MathHelper.ToRadians(description.Angle +
                description.AngleVariance * factor);
            // The angle is given in degrees; CosSin turns its radian form into a unit vector,
            // which is then transformed like the position.
            MathHelper.CosSin(angle, out float x, out float y);

            // 角度偏移。
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;


            factor = 1 - random.NextFloat() * 2;
            // 速度偏移。
            float speed = (description.Speed + description.SpeedVariance * factor);
            // Because speed is multiplied in after the transform, a scaling matrix changes the
            // speed as well as the direction.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            factor = 1 - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel +
                description.RadialAccelVariance * factor;


            factor = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel +
                description.TangentialAccelVariance * factor;


            // 强制更新声明周期。
            particle->LifeTime = 0;

            // Truncating against Width - 1 keeps ix within the row. For Width 64 and pos.X 0.9, ix
            // is (int)56.7 = 56.
            int ix = (int)(pos.X * (description.ColorMaskImageSize.Width - 1));
            int iy = (int)(pos.Y * (description.ColorMaskImageSize.Height - 1));
            uint* imagePtr = (uint*)description.ColorMaskImage;
            // Pixels are 32-bit and stored row by row, so row iy starts iy * Width pixels in.
            imagePtr += ix + iy * description.ColorMaskImageSize.Width;
            ColorF mask = new ColorF(new Color(*imagePtr));

            factor = 1 - random.NextFloat() * 2;
            // The mask channel is kept so later keyframe targets get the same tint. The variance
            // term is added without the mask.
            particle->ColorMaskR = mask.R;
            particle->ColorR = description.KeyFrames[0].Color.R * mask.R +
                description.KeyFrames[0].ColorVariance.R * factor;
            factor = 1 - random.NextFloat() * 2;
            particle->ColorMaskG = mask.G;
            particle->ColorG = description.KeyFrames[0].Color.G * mask.G +
                description.KeyFrames[0].ColorVariance.G * factor;
            factor = 1 - random.NextFloat() * 2;
            particle->ColorMaskB = mask.B;
            particle->ColorB = description.KeyFrames[0].Color.B * mask.B +
                description.KeyFrames[0].ColorVariance.B * factor;
            factor = 1 - random.NextFloat() * 2;
            particle->ColorMaskA = mask.A;
            particle->ColorA = description.KeyFrames[0].Color.A * mask.A +
                description.KeyFrames[0].ColorVariance.A * factor;


            factor = 1 - random.NextFloat() * 2;
            // Size, rotation and frame each take keyframe 0's value plus a symmetric variance
            // drawn independently.
            particle->SizeX = description.KeyFrames[0].Size.X +
                description.KeyFrames[0].SizeVariance.X * factor;


            factor = 1 - random.NextFloat() * 2;
            particle->SizeY = description.KeyFrames[0].Size.Y +
                description.KeyFrames[0].SizeVariance.Y * factor;


            factor = 1 - random.NextFloat() * 2;
            particle->Rotate = description.KeyFrames[0].Rotate +
                description.KeyFrames[0].RotateVariance * factor;


            factor = 1 - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame +
                description.KeyFrames[0].FrameVariance * factor;


            factor = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = description.FrameSpeed +
                description.FrameSpeedVariance * factor;
        }

        /// <summary>
        /// After each step or spawn, the BirthLayer calls below keep the birth layer's emitter list
        /// in step with this layer's particles.
        /// </summary>
        public override unsafe void Update(Layer layer,
            XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            // A frameTime of 33 becomes a step of 0.033, which every lifetime and motion update
            // below uses.
            float timeInSeconds = frameTime * 0.001f;
            // The buffer is pinned so the raw particle pointer is valid for the whole update and
            // must not be used after it.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle16236616* particlePtr = (Particle16236616*)buffer;
                Layer birthLayer = layer.BirthLayer;
                Emitter description = layer.Emitter;

                // 粒子更新和回收。
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // 检测并处理生命周期。
                    if (ProcessLifeTime(particlePtr + i, timeInSeconds))
                    {
                        // 更新粒子。
                        StepParticle(description, particlePtr + i, timeInSeconds);
                    }
                    else
                    {
                        // 没有下一个关键帧时删除粒子。
                        if (!NextKeyFrame(random, layer, particlePtr + i))
                        {
                            // RemoveEmitter is called with index i before the swap, so the birth
                            // layer is told about the slot being vacated.
                            birthLayer.RemoveEmitter(i);
                            // 回收。
                            layer.ParticlesCount--;
                            // The last particle fills slot i and the count drops. Because it had
                            // not been aged yet this frame, the i-- repeat processes it now.
                            particlePtr[i] = particlePtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // The added time is taken off again on the repeat pass, so the new
                            // keyframe begins with its full lifetime.
                            particlePtr[i].LifeTime += timeInSeconds;
                        }

                        // 继续处理粒子。
                        i--;
                        // Also reached when a keyframe advanced. The particle is then re-run with
                        // its new lifetime, and this frame's time, given back above, is subtracted
                        // once. continue skips the emitter position update for this pass.
                        continue;
                    }

                    // Only particles that stepped this pass reach this line. It writes the offset
                    // plus the emit point as the birth-layer emitter with the same index, so index
                    // i must refer to the same particle in both layers.
                    birthLayer.EmitterContexts[i].Position = particlePtr[i].EmitPosition + particlePtr[i].Position;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Spawning stops at the lower of ParticleLimit and the buffer Capacity.
                uint particleLimitCount = (uint)description.ParticleLimit;
                if (particleLimitCount > layer.Capacity)
                {
                    particleLimitCount = layer.Capacity;
                }
                // 立即模式。
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Pending immediate counts are spawned until they reach zero or the ceiling;
                    // whatever is left waits for a later frame.
                    while (emitterContexts[i].EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimitCount)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position,
                            origin, transform, particlePtr + layer.ParticlesCount);
                        NextKeyFrame(random, layer, particlePtr + layer.ParticlesCount);
                        // AddEmitter runs after NextKeyFrame and before the count increases. The
                        // birth layer therefore receives the particle's final spawn position, in
                        // the same order as the particle is appended.
                        birthLayer.AddEmitter(particlePtr[layer.ParticlesCount].EmitPosition + particlePtr[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;

                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // Each spawn uses up EmissionRate seconds of accumulated time, so this value is
                // the interval between particles.
                float emissionRate = description.EmissionRate;
                // 持续模式。
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // The context's running time is increased in place; it decides both the
                        // skip below and the Duration cutoff.
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // -1 disables the cutoff; any other Duration ends continuous emission once
                        // the running time exceeds it.
                        if (description.Duration == -1 || elapsedTime <= description.Duration)
                        {
                            // The carried remainder is added to this frame's step, so a rate of
                            // 0.2 with a carry of 0.15 and a step of 0.05 spawns once and keeps 0.
                            float deltaTime = emitterContexts[i].EmitCount + timeInSeconds;

                            // Each spawn is stepped by the time still left after it, so particles
                            // spawned during one frame end up staggered along their paths.
                            while (deltaTime >= emissionRate && layer.ParticlesCount < particleLimitCount)
                            {
                                deltaTime -= emissionRate;
                                InitParticle(random, layer, emitterContexts[i].Position,
                                    origin, transform, particlePtr + layer.ParticlesCount);
                                NextKeyFrame(random, layer, particlePtr + layer.ParticlesCount);

                                // If the first keyframe's lifetime is already spent by the
                                // remaining time, the particle is neither registered with
                                // BirthLayer nor counted, and its slot is reused.
                                if (ProcessLifeTime(particlePtr + layer.ParticlesCount, deltaTime))
                                {
                                    // 以剩余时间更新一次粒子，可以均匀的分布粒子。
                                    StepParticle(description, particlePtr + layer.ParticlesCount, deltaTime);

                                    // Registered only for kept particles, after stepping, so the
                                    // birth layer gets the advanced position.
                                    birthLayer.AddEmitter(particlePtr[layer.ParticlesCount].EmitPosition + particlePtr[layer.ParticlesCount].Position);
                                    layer.ParticlesCount++;
                                }
                            }
                            // This is reached only when the ceiling stopped spawning. The modulo
                            // keeps less than one interval, turning 0.5 at rate 0.2 into about
                            // 0.1.
                            if (deltaTime >= emissionRate)
                            {
                                deltaTime %= emissionRate;
                            }
                            // 保存以便下次补偿。
                            emitterContexts[i].EmitCount = deltaTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the step and reports whether the particle is still within its current
        /// keyframe; a LifeTime of exactly 0 counts as live.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0;
        }

        /// <summary>
        /// Moves a particle by one step. It sums the forces into an acceleration, damps the
        /// velocity, and then advances position and the interpolated visual values.
        /// </summary>
        protected unsafe void StepParticle(Emitter description,
            Particle16236616* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;

            // Radial and tangential forces are measured from the emit point. A zero offset has no
            // direction, so those forces are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // The tangential direction is the normal rotated by a quarter turn, (y, -x).
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = normal.X + tangential.X;
                force.Y = normal.Y + tangential.Y;
            }

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            Vector2D turbulence;
            // The position is turned into fractions of TurbulenceArea; the map is sampled only
            // inside [0, 1) on both axes.
            turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
            {
                byte* ptr = (byte*)description.TurbulenceMapImage;
                // The fractions become pixel coordinates, indexed row by row with a stride of
                // TurbulenceMapImageSize.Width bytes.
                ptr += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) +
                    (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) *
                    description.TurbulenceMapImageSize.Width;

                // 简单的情况
                MathHelper.CosSin(*ptr / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
                // The sampled byte maps to an angle 0..2π, so byte 128 gives about 3.15 rad. The
                // resulting unit vector is multiplied by TurbulenceForce.
                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in force, in turbulence, out force);
            }

            // 磁强公式：http://baike.baidu.com/view/3297307.htm
            float dx = description.MagneticPoint.X - particle->Position.X;
            float dy = description.MagneticPoint.Y - particle->Position.Y;
            // The pull toward MagneticPoint grows with distance as offset times MagneticForce; it
            // is skipped when the offset is exactly zero.
            if (dx != 0 || dy != 0)
            {
                force.X += dx * description.MagneticForce;
                force.Y += dy * description.MagneticForce;
            }

            // The acceleration is applied to velocity first, and position then moves with the
            // updated velocity.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Viscosity is raised to the step's whole milliseconds. For Viscosity 0.98 and a step
            // of 0.02, the exponent is 20 and the factor is about 0.668.
            float viscocity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscocity;
            particle->Direction.Y *= viscocity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Each delta is a per-second rate from NextKeyFrame, so these values reach the next
            // keyframe's targets when the lifetime runs out.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame moves at FrameSpeed, which NextKeyFrame sets.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Sets up the blend from the current keyframe to the next. It reads the lifetime and flags
        /// from the current keyframe, derives per-second deltas toward the next one and advances
        /// the index. It returns false when the last keyframe is reached and looping does not
        /// apply.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            Layer layer, Particle16236616* particle)
        {
            // At the last keyframe there is no later keyframe to blend toward.
            if ((int)particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    // Looping changes only the index. The particle's current values carry over and
                    // blend toward keyframe 1 from wherever they are.
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }

            ParticlesFlags flags;
            fixed (KeyFrame* ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = ptr->UpdateFlags;
                // LifeTimeVariance is scaled by NextFloat alone, so it can only extend the base
                // lifetime.
                particle->LifeTime = ptr->LifeTime + ptr->LifeTimeVariance * random.NextFloat();
            }
            // Each gap is multiplied by this inverse to give a rate. For example, a SizeX gap of 4
            // over a lifetime of 0.5 gives 8 per second.
            float lifeInverse = 1 / particle->LifeTime;

            // After this increment, the index names the target keyframe, which the next call
            // treats as the current one.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float factor;
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    // The target is masked by the particle's stored mask channel, matching how
                    // InitParticle masked keyframe 0.
                    float nextR = ptr->Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (nextR + ptr->ColorVariance.R *
                        factor - particle->ColorR) * lifeInverse;
                }
                else
                {
                    // A cleared flag freezes the channel at its present value for this segment.
                    particle->DeltaColorR = 0;
                }

                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    float nextG = ptr->Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (nextG + ptr->ColorVariance.G *
                        factor - particle->ColorG) * lifeInverse;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }

                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    float nextB = ptr->Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = (nextB + ptr->ColorVariance.B *
                        factor - particle->ColorB) * lifeInverse;
                }
                else
                {
                    particle->DeltaColorB = 0;
                }

                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    float nextA = ptr->Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = (nextA + ptr->ColorVariance.A *
                        factor - particle->ColorA) * lifeInverse;
                }
                else
                {
                    particle->DeltaColorA = 0;
                }

                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    factor = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeX = (ptr->Size.X +
                        ptr->SizeVariance.X * factor - particle->SizeX)
                        * lifeInverse;
                }
                else
                {
                    particle->DeltaSizeX = 0;
                }

                if ((flags & ParticlesFlags.SizeY) != 0)
                {
                    factor = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeY = (ptr->Size.Y +
                        ptr->SizeVariance.Y * factor - particle->SizeY)
                        * lifeInverse;
                }
                else
                {
                    particle->DeltaSizeY = 0;
                }

                if ((flags & ParticlesFlags.Rotate) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    particle->DeltaRotate = (ptr->Rotate +
                        ptr->RotateVariance * factor - particle->Rotate)
                        * lifeInverse;
                }
                else
                {
                    particle->DeltaRotate = 0;
                }

                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    // The Frame flag makes FrameSpeed the rate that lands on the target keyframe's
                    // Frame exactly as the lifetime ends.
                    particle->FrameSpeed = (ptr->Frame +
                        ptr->FrameVariance * factor - particle->Frame)
                        * lifeInverse;
                }
                else
                {
                    // Otherwise, the emitter's base FrameSpeed applies, without variance.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }
            return true;
        }
    }
}
