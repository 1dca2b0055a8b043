/*
 * Advances one layer's particles each frame and spawns new ones. The particles are stored as
 * packed structs in the layer's byte buffer. Update first ages every live particle. It then either
 * steps it or moves it to its next keyframe, and removes it when no keyframe is left. New
 * particles are then spawned in two ways: immediately from each emitter context's pending count,
 * and continuously at a fixed interval. Every new particle goes through InitParticle and then
 * NextKeyFrame. NextKeyFrame has to run second because it turns the freshly set starting values
 * into per-second deltas toward the next keyframe. After that, StepParticle applies those deltas
 * and the forces, and ProcessLifeTime counts the lifetime down.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updates a layer whose particles are stored as an array of Particle16236616 structs in the
    /// layer's raw byte buffer.
    /// </summary>
    public class LayerUpdater33014780 : LayerUpdater
    {
        /// <summary>
        /// The layer's buffer is read as an array of this struct, so this size sets the stride
        /// between particles in ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Builds a new particle in place from the emitter's settings and keyframe 0. It sets
        /// position, velocity, accelerations, color mask and starting visual values, and sets
        /// LifeTime to 0. NextKeyFrame is expected to run right after and assign the real lifetime
        /// and deltas.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
            Layer layer, in Vector2D position, in Vector2D origin,
            in Matrix2D transform, Particle16236616* particle)
        {
            Emitter description = layer.Emitter;

            particle->KeyFrameIndex = 0;

            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;


            // This random point is used twice: Function shapes it into an emission offset, and it
            // also picks the color-mask pixel. The spawn shape and the mask color are therefore
            // tied to the same sample.
            Vector2D pos;
            pos.X = random.NextFloat();
            pos.Y = random.NextFloat();

            Vector2D posOut;
            // Function receives the random point and PositionVariance and writes the offset in
            // posOut; its shape comes from the emitter.
            description.Function(pos,
                description.PositionVariance, out posOut);

            // Shifts the offset by the emitter's position relative to origin before transforming,
            // so the transform acts about origin.
            posOut.X += description.EmitterPosition.X - origin.X;
            posOut.Y += description.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part (A, B, C, D) of the transform is applied, with no translation. The
            // result is stored relative to EmitPosition, not as an absolute position.
            particle->Position.X = transform.A * posOut.X + transform.B * posOut.Y;
            particle->Position.Y = transform.C * posOut.X + transform.D * posOut.Y;


            // If NextFloat returns values in [0, 1), factor lies in (-1, 1], making every variance
            // below symmetric; for example, r = 0.25 gives factor 0.5.
            float factor = 1 - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees and are converted to radians before CosSin
            // yields the unit direction (x, y).
            float angle = MathHelper.ToRadians(description.Angle +
                description.AngleVariance * factor);
            MathHelper.CosSin(angle, out float x, out float y);

            // 角度偏移。
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;


            factor = 1 - random.NextFloat() * 2;
            // 速度偏移。
            float speed = (description.Speed + description.SpeedVariance * factor);
            // Speed is applied after the transform, so a transform that scales also scales the
            // launch speed.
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

            // Maps the sample to a pixel by truncation, using Width - 1 so that a value just under
            // 1 stays in the row. For Width 100 and pos.X 0.5, ix = (int)49.5 = 49.
            int ix = (int)(pos.X * (description.ColorMaskImageSize.Width - 1));
            int iy = (int)(pos.Y * (description.ColorMaskImageSize.Height - 1));
            uint* imagePtr = (uint*)description.ColorMaskImage;
            // Row-major addressing with a stride of Width 32-bit pixels; ix + iy * Width is the
            // pixel's index.
            imagePtr += ix + iy * description.ColorMaskImageSize.Width;
            ColorF mask = new ColorF(new Color(*imagePtr));

            factor = 1 - random.NextFloat() * 2;
            // Each mask channel is kept on the particle so that NextKeyFrame multiplies later
            // keyframe colors by the same mask. Only the base color is masked, while the variance
            // is added unmasked.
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
            // Size, rotation and frame start from keyframe 0, each with its own symmetric variance
            // drawn from a fresh factor.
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
        /// The pass runs in three steps: it ages and updates existing particles, then spawns the
        /// pending immediate counts, then spawns at the continuous rate. The new particles are
        /// appended at index ParticlesCount.
        /// </summary>
        public override unsafe void Update(Layer layer,
            XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            // Scales frameTime by 0.001, so a frameTime of 16 gives a step of 0.016 for every
            // lifetime and motion calculation below.
            float timeInSeconds = frameTime * 0.001f;
            // Pins the buffer so particlePtr stays valid during the whole pass; the pointer must
            // not be kept after this block.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle16236616* particlePtr = (Particle16236616*)buffer;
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
                            // 回收。
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle is copied over slot i and the count
                            // shrinks. The i-- below then reprocesses slot i, because the moved
                            // particle has not been aged yet this frame. If i was the last slot,
                            // the loop simply ends.
                            particlePtr[i] = particlePtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // NextKeyFrame has just set a fresh lifetime. Adding the frame time
                            // back cancels the subtraction on the repeat pass that i-- triggers.
                            // The new keyframe therefore starts with its full lifetime, and the
                            // particle is still stepped this frame.
                            particlePtr[i].LifeTime += timeInSeconds;
                        }

                        // 继续处理粒子。
                        i--;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The spawn ceiling is the smaller of the emitter's ParticleLimit and the buffer
                // Capacity, so appending never passes the buffer's end.
                uint particleLimitCount = (uint)description.ParticleLimit;
                if (particleLimitCount > layer.Capacity)
                {
                    particleLimitCount = layer.Capacity;
                }
                // 立即模式。
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Drains each context's pending count. If the ceiling is reached first, the
                    // remaining count stays in EmitParticleCount for a later frame.
                    while (emitterContexts[i].EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimitCount)
                    {
                        InitParticle(random, layer, emitterContexts[i].Position,
                            origin, transform, particlePtr + layer.ParticlesCount);
                        // Must follow InitParticle, because it reads the starting values
                        // InitParticle just wrote to compute the deltas toward keyframe 1.
                        NextKeyFrame(random, layer, particlePtr + layer.ParticlesCount);
                        layer.ParticlesCount++;

                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the time interval between spawns: each spawn consumes one
                // EmissionRate of accumulated time.
                float emissionRate = description.EmissionRate;
                // 持续模式。
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // Accumulates each context's running time in place; it is the value
                        // compared against Duration.
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means emit without end. Otherwise, emission stops once
                        // the running time passes Duration.
                        if (description.Duration == -1 || elapsedTime <= description.Duration)
                        {
                            // Adds the time left over from the previous frame. For example, with a
                            // rate of 0.1, a carry of 0.05 and a step of 0.016, the total is
                            // 0.066: no spawn, and 0.066 is saved.
                            float deltaTime = emitterContexts[i].EmitCount + timeInSeconds;

                            // With rate 0.1 and 0.25 available, two particles spawn, and the loop
                            // leaves 0.15 and then 0.05. Each new particle is stepped by the time
                            // still remaining, so the one spawned first is advanced further along
                            // its path.
                            while (deltaTime >= emissionRate && layer.ParticlesCount < particleLimitCount)
                            {
                                deltaTime -= emissionRate;
                                InitParticle(random, layer, emitterContexts[i].Position,
                                    origin, transform, particlePtr + layer.ParticlesCount);
                                NextKeyFrame(random, layer, particlePtr + layer.ParticlesCount);

                                // A particle whose first lifetime is shorter than the remaining
                                // time is not counted. Its slot at ParticlesCount is simply
                                // overwritten by the next spawn.
                                if (ProcessLifeTime(particlePtr + layer.ParticlesCount, deltaTime))
                                {
                                    // 以剩余时间更新一次粒子，可以均匀的分布粒子。
                                    StepParticle(description, particlePtr + layer.ParticlesCount, deltaTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the ceiling stopped the loop. The modulo caps the
                            // backlog below one interval, so 0.35 at rate 0.1 is kept as 0.05.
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
        /// Counts the lifetime down by the step. The particle stays live while LifeTime is at least
        /// 0, so landing exactly on 0 still counts as live.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0;
        }

        /// <summary>
        /// Integrates one step. Forces change Direction (the velocity), Direction changes Position,
        /// and the per-second deltas from NextKeyFrame move color, size, rotation and frame
        /// linearly.
        /// </summary>
        protected unsafe void StepParticle(Emitter description,
            Particle16236616* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;

            // Position is relative to the emit point, so radial and tangential forces point away
            // from or around it. The guard keeps Normalize from receiving a zero vector.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // (y, -x) is the unit normal rotated a quarter turn, giving the tangential
                // direction around the emit point.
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
            // Maps the position into TurbulenceArea as fractions of its width and height. Only
            // positions inside [0, 1) on both axes sample the map.
            turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (turbulence.X >= 0 && turbulence.Y >= 0 && turbulence.X < 1 && turbulence.Y < 1)
            {
                byte* ptr = (byte*)description.TurbulenceMapImage;
                // Picks one byte from a row-major map with a stride of
                // TurbulenceMapImageSize.Width, using the fractional coordinates scaled to pixels.
                ptr += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) +
                    (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) *
                    description.TurbulenceMapImageSize.Width;

                // 简单的情况
                MathHelper.CosSin(*ptr / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
                // The byte 0..255 is mapped to an angle 0..2π, so byte 64 gives about 1.58 rad.
                // The unit vector from CosSin is then scaled by TurbulenceForce.
                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in force, in turbulence, out force);
            }

            // 磁强公式：http://baike.baidu.com/view/3297307.htm
            float dx = description.MagneticPoint.X - particle->Position.X;
            float dy = description.MagneticPoint.Y - particle->Position.Y;
            // Adds a pull proportional to the offset toward MagneticPoint, so the force grows
            // linearly with distance; the check skips a particle sitting exactly on the point.
            if (dx != 0 || dy != 0)
            {
                force.X += dx * description.MagneticForce;
                force.Y += dy * description.MagneticForce;
            }

            // Velocity is updated before position. Position below therefore moves with the new
            // velocity, not the old one.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Damping uses Viscosity raised to the whole number of milliseconds in the step. For
            // Viscosity 0.99 and a step of 0.016, the exponent is 16 and the factor is about
            // 0.851.
            float viscocity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscocity;
            particle->Direction.Y *= viscocity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Linear blend toward the next keyframe: over one full lifetime, each delta times
            // LifeTime covers the gap NextKeyFrame measured.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame advances at FrameSpeed, which NextKeyFrame sets either to a rate reaching the
            // next keyframe's Frame or to the emitter's FrameSpeed.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Starts the segment from the particle's current keyframe to the next one. It reads the
        /// lifetime and update flags from the current keyframe and computes per-second deltas
        /// toward the following one. It returns false when there is no next keyframe and looping
        /// does not apply.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            Layer layer, Particle16236616* particle)
        {
            // The index is at the last keyframe, so there is no target to blend toward.
            if ((int)particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    // Looping resets only the index. The current values stay as they are and then
                    // blend from the last keyframe's state toward keyframe 1, with no jump back to
                    // keyframe 0.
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
                // The lifetime variance is added as NextFloat times LifeTimeVariance, so it only
                // lengthens the lifetime, unlike the symmetric variances elsewhere.
                particle->LifeTime = ptr->LifeTime + ptr->LifeTimeVariance * random.NextFloat();
            }
            // Dividing the gap by the lifetime gives a per-second rate. For example, ColorR going
            // from 0.2 to 0.8 over 2 seconds gives a DeltaColorR of 0.3.
            float lifeInverse = 1 / particle->LifeTime;

            // The index now points at the target keyframe and stays there until this segment's
            // lifetime runs out.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* ptr = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float factor;
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    factor = 1 - random.NextFloat() * 2;
                    // The target color is multiplied by the particle's stored mask, so masking
                    // stays the same across keyframes.
                    float nextR = ptr->Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (nextR + ptr->ColorVariance.R *
                        factor - particle->ColorR) * lifeInverse;
                }
                else
                {
                    // When the flag is clear, the channel holds its current value for the whole
                    // segment.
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
                    // With the Frame flag, FrameSpeed becomes whatever rate reaches the target
                    // keyframe's Frame by the end of this lifetime.
                    particle->FrameSpeed = (ptr->Frame +
                        ptr->FrameVariance * factor - particle->Frame)
                        * lifeInverse;
                }
                else
                {
                    // Without the flag, the emitter's base FrameSpeed is used, with no variance.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }
            return true;
        }
    }
}
