/*
 * Advances one particle layer by one frame and then emits new particles into it. Particles are
 * Particle15974472 records packed in the layer's byte buffer, and the first ParticlesCount records
 * are the live ones. Update first ages each live particle with ProcessLifeTime. A particle still
 * inside its keyframe segment is moved by StepParticle; otherwise NextKeyFrame either aims it at
 * its next keyframe or reports it dead, and a dead particle is removed by swapping in the last
 * record. Update then emits each context's pending burst and the particles that the emission rate
 * calls for. Each new record is filled by InitParticle and given its per-second deltas by
 * NextKeyFrame, so those two calls come before any StepParticle on that particle.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Declares no fields, so all state a frame reads or changes is held by the Layer, its emitter
    /// contexts and the random generator passed in.
    /// </summary>
    public class LayerUpdater1072940524 : LayerUpdater
    {
        // Public 属性
        public unsafe override int ParticleSize => sizeof(Particle15974472);

        // 初始化新粒子
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D randomPosition;
            Vector2D position;

            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat's result r to 1 - 2r, so an r in [0, 1) gives a factor in (-1, 1].
            // Each variance is therefore applied as plus or minus its full amount.
            float randomFactor = (1 - random.NextFloat() * 2);

            // 生命周期
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;

            // 设置关键帧索引和经过时间
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // 计算相对发射开始位置的本地坐标
            Vector2D relativePosition;
            // Moves the emit point back from Position toward PrevPosition by delta. For example,
            // delta 0.25 puts it a quarter of the way back, so a particle born earlier in the
            // frame starts nearer where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativePosition);
            Vector2D.Multiply(in relativePosition, delta, out relativePosition);
            Vector2D.Add(in emitterContext.Position, in relativePosition, out particle->EmitPosition);

            // 根据发射器函数计算出坐标
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // The same random values are used again below to choose the color mask pixel, so
            // position jitter and mask color are linked.
            randomPosition.X = random.NextFloat();
            position.X += (randomPosition.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomPosition.Y = random.NextFloat();
            position.Y += (randomPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // 变换本地坐标系到全局坐标系
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 计算角度
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left unnormalized, which gives the particle no direction and so no
            // speed from Speed.
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }

            // 变换本地坐标系到全局坐标系
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            // 计算速度
            randomFactor = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * randomFactor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            // 计算径向加速度
            randomFactor = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;

            // 计算切向加速度
            randomFactor = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;

            // 继承当前速度
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // 颜色蒙板
            int x = (int)(randomPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(randomPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
            // Reads the mask as 32-bit ARGB pixels in rows of Width pixels, so ColorMaskImage must
            // point at Width * Height such values.
            uint* pixels = (uint*)(IntPtr)emitter.ColorMaskImage;
            pixels += x + y * emitter.ColorMaskImageSize.Width;

            // 获取颜色蒙板值
            Color maskColor = default;
            maskColor.Argb = *pixels;
            ColorF colorMask = default;
            // Scales each 0..255 channel to the range 0..1.
            colorMask.R = maskColor.R * (1.0f / 255.0f);
            colorMask.G = maskColor.G * (1.0f / 255.0f);
            colorMask.B = maskColor.B * (1.0f / 255.0f);
            colorMask.A = maskColor.A * (1.0f / 255.0f);
            

            // 计算关键帧初始尺寸、颜色
            ref KeyFrame2 beginKeyFrame = ref layer.KeyFrames[0];

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorR = beginKeyFrame.Color.R;
            // The mask value is stored so that NextKeyFrame can tint the targets of later
            // keyframes the same way.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            // Blends the masked color with the context color. For keyframe R 1, mask 0.5,
            // inheritance 0.2 and context R 0, the result is 0.5 * 0.8 + 0 * 0.2 = 0.4, before
            // variance is added.
            particle->ColorR =  particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += beginKeyFrame.ColorVariance.R * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorG = beginKeyFrame.Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += beginKeyFrame.ColorVariance.G * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorB = beginKeyFrame.Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += beginKeyFrame.ColorVariance.B * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorA = beginKeyFrame.Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += beginKeyFrame.ColorVariance.A * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->SizeX = beginKeyFrame.Size.X;
            // Size follows the same inheritance blend as color, but no mask is applied.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += beginKeyFrame.SizeVariance.X * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->SizeY = beginKeyFrame.Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += beginKeyFrame.SizeVariance.Y * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->Frame = beginKeyFrame.Frame + beginKeyFrame.FrameVariance * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            // If the next keyframe has the Frame flag, NextKeyFrame replaces this speed with one
            // that reaches that keyframe's frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }

        //更新层
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsInvert = 1.0f / timeInSeconds;

            // The layer clock drives turbulence evolution in StepParticle through the physics
            // context.
            layer.ElapsedTime += timeInSeconds;

            // 更新粒子
            fixed (byte* layerParticles = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)layerParticles;

                // 转换物理参数
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // 更新粒子生命初始状态
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // the particle is dead, and it need replace by a new particle
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time because the rerun of this index adds it
                            // again. The particle is then tested against its new keyframe without
                            // being aged twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Reruns the same index, for either the moved-in record or the particle
                        // that changed keyframe.
                        --i;
                    }
                }

                // 准备发射器
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // 立即发射
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Caps emission at the layer's capacity so that new records are only written to
                // slots below layer.Capacity.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst emission: pending particles are emitted at the current emitter
                    // position and are not aged this frame. Particles that do not fit stay pending
                    // for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);

                        // The result is not checked, so a burst particle is counted even when it
                        // has no next keyframe.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                // 计算发射新的粒子
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the number of seconds between particles, since the accumulated
                // time is reduced by it once per particle.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context clock advances even on frames that the checks below skip.
                        float emitterElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                            continue;

                        // 是否超出时间限制
                        if (emitterEnvironment.Duration != -1 && emitterElapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The emission window is skipped when its percents are left at 0 and 1.
                        // Otherwise emission happens only between those fractions of the context's
                        // LifeTime.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float beginEmitElapsedTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < beginEmitElapsedTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                // Skipping here also skips storing EmitCount, so time outside the
                                // window does not pile up into a later burst.
                                continue;
                            }
                        }

                        // Adds this frame's time to the context's carried-over time.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        // With rate 0.01, carry 0.003 and frame 0.02, emitCount is 0.023. Two
                        // particles are emitted, with 0.013 and then 0.003 left over, and each is
                        // aged by its leftover.
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // With the numbers above, the first particle gets delta 0.013 / 0.02 =
                            // 0.65 and the second 0.15.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * timeInSecondsInvert);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            // Passing 0 re-tests the new keyframe segment without aging the
                            // particle again. A record that is not kept is left outside the live
                            // count and is overwritten by the next emission.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                ++layer.ParticlesCount;
                            }
                        }

                        // Drops whole intervals held back by the particle limit so that they do
                        // not burst out later. For example, 0.035 with rate 0.01 becomes 0.005.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitterContext.EmitCount = emitCount;
                    }
            }
        }

        // 处理生命周期
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            // The segment ends at StartTimePercent times LifeTime. For LifeTime 2 and percent 0.5,
            // that is 1.0 second.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        // 转换物理参数
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are combined with the layer scale into the per-frame context, and
            // the environment itself is left unchanged.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        // 粒子走一步
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            // 更新颜色和尺寸
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Render size starts from the base size each step, and only turbulence then changes
            // it.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // 计算径向和切向加速度
            Vector2D addition;
            // Radial and tangential acceleration need a direction away from the emit point, so a
            // particle exactly at the emit point gets neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out addition);

                // (y, -x) is perpendicular to the radial unit vector, so tangential acceleration
                // turns the particle around its emit point.
                Vector2D tangential = new Vector2D(addition.Y, -addition.X);

                // set the radial accleration
                addition.X *= particle->RadialAccel;
                addition.Y *= particle->RadialAccel;

                // set the tangential acceleration
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = addition.X + tangential.X;
                acceleration.Y = addition.Y + tangential.Y;
            }

            // 重力作用
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // 磁力作用
            Vector2D magneticForce;
            // Pulls toward MagneticPoint with a strength proportional to the distance from the
            // particle's world position, which is EmitPosition plus Position.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            // 空气阻尼
            Vector2D airResistance;
            // Drag proportional to the velocity and opposite to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // 计算粒子本地坐标
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // 应用风力影响
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // 计算渲染位置
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 应用消去因子 
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // 计算湍流图坐标
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Negative coordinates are mirrored to positive ones.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // 反射坐标
            int xSignCount = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int ySignCount = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            int nx = x - xSignCount * physicsEnvironment.TurbulenceMapImageSize.Width;
            int ny = y - ySignCount * physicsEnvironment.TurbulenceMapImageSize.Height;
            nx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (nx << 1)) * (xSignCount & 1);
            ny += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ny << 1)) * (ySignCount & 1);

            // 计算湍流渐入时间
            float turbulenceFade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFade > 1)
                turbulenceFade = 1;

            // 应用湍流影响
            Vector2D turbulence;
            Vector2D turbulenceOffset;
            byte* pixels = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            // Reads one byte per pixel. The Y component is taken from the vertically mirrored row,
            // so the two components differ at the same point.
            turbulence.X = pixels[nx + ny * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = pixels[nx + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ny) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps a byte to the range -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulence, 2.0f / 255.0f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFade, out turbulenceOffset);
            Vector2D.Add(in particle->RenderPosition, in turbulenceOffset, out particle->RenderPosition);

            // 应用湍流影响
            float sizeTurbulenceFactor = physicsEnvironment.TurbulenceAffectSize * turbulenceFade;
            particle->RenderSizeX += turbulence.X * sizeTurbulenceFactor;
            // Render size is not allowed to go below zero.
            particle->RenderSizeX = particle->RenderSizeX < 0 ? 0 : particle->RenderSizeX;
            particle->RenderSizeY += turbulence.Y * sizeTurbulenceFactor;
            particle->RenderSizeY = particle->RenderSizeY < 0 ? 0 : particle->RenderSizeY;
        }

        // 准备下一个关键帧
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // Restarting the clock at 0 lets a looping particle go through its keyframe times
                // again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 begin = ref keyframes[particle->KeyFrameIndex];


            // The flags of the keyframe being left decide which values change over the coming
            // segment.
            ParticlesFlags updateFlags = begin.UpdateFlags;
            ++particle->KeyFrameIndex;
            float interval, randomFactor, color, alpha;
            ref KeyFrame2 end = ref keyframes[particle->KeyFrameIndex];
            // The inverse of the seconds left until the target keyframe. For LifeTime 2, target
            // percent 0.5 and 0.5 s elapsed, interval is 1 / 0.5 = 2.
            interval = 1.0f / (end.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                color = end.Color.R * particle->ColorMaskR;
                // For ColorR 0.2, masked target 0.8 and interval 2, DeltaColorR is 1.2 per second,
                // which reaches 0.8 at the segment's end.
                particle->DeltaColorR = (color + end.ColorVariance.R * randomFactor - particle->ColorR) * interval;
            }
            else
            {
                // A zero delta keeps the value where it is for the whole segment.
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                color = end.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (color + end.ColorVariance.G * randomFactor - particle->ColorG) * interval;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                color = end.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (color + end.ColorVariance.B * randomFactor - particle->ColorB) * interval;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                alpha = end.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (alpha + end.ColorVariance.A * randomFactor - particle->ColorA) * interval;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (end.Size.X + end.SizeVariance.X * randomFactor - particle->SizeX) * interval;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomFactor = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (end.Size.Y + end.SizeVariance.Y * randomFactor - particle->SizeY) * interval;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // The random value is drawn whether or not the Frame flag is set, so each call uses
            // the same number of draws for the frame.
            randomFactor = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // Sets FrameSpeed to arrive at the target frame by the segment's end. Without the
                // flag, a fresh random speed from the emitter is used.
                particle->FrameSpeed = (end.Frame + end.FrameVariance * randomFactor - particle->Frame) * interval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
            }
            return true;
        }
    }
}
