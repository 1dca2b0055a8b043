/*
 * Advances one particle layer by a frame time given in milliseconds. It ages and moves the live
 * particles, then spawns new ones from each emitter context, first from pending quotas and then at
 * a fixed interval. Particles are raw structs packed into the layer's byte buffer. The first
 * ParticlesCount slots are live, and a removed particle is replaced by the last one. Keyframes
 * hold target values: NextKeyFrame turns the next target into per-second rates, and StepParticle
 * integrates those rates together with the physics forces. ProcessLifeTime decides when a particle
 * has reached its next keyframe.
 */
using System;
using Evtero.Utils;

using System.Runtime.CompilerServices;


#pragma warning disable CS0809
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater that reads the layer's particle buffer as an array of Particle7848008 records
    /// through pointers, so the buffer must be laid out in that record's size.
    /// </summary>
    public unsafe class LayerUpdater1064814060 : LayerUpdater
    {
        /// <summary>
        /// Get particle size
        /// </summary>
        public override int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle from keyframe 0 and the emitter settings. delta is the fraction
        /// of the frame since the spawn moment, from 0 to 1, and sets how far back toward the
        /// context's previous position the emit point lies. Each randomized value is base +
        /// variance × uniform, where uniform = 1 − 2 × NextFloat: a draw of 0.25 gives uniform 0.5,
        /// so a life of 2 s with variance 1 becomes 2.5 s. Deltas stay as left by earlier use of
        /// the slot until NextKeyFrame sets them.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D direction;
            ref Emitter emitter = ref layer.Emitter;
            float uniform;
            float emitPositionRandomValue;
            Vector2D newDirection;

            // 计算出淘汰时间
            uniform = 1f - random.NextFloat() * 2f;
            // The lifetime is the scale for every keyframe time, because a keyframe starts at
            // StartTimePercent × LifeTime.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * uniform;

            // 复位
            particle->KeyFrameIndex = 0;
            // Keyframe 0 is the starting state. The caller must call NextKeyFrame afterwards to
            // load the rates toward keyframe 1.
            particle->ElapsedTime = 0;

            // 计算发射器中心和发射器之间点，
            Vector2D deltaPosition = default;
            // Interpolates from Position back toward PrevPosition. With delta 0.25, Position
            // (10,0) and PrevPosition (0,0), the emit point is (7.5,0). Particles spawned in one
            // frame are thereby spread along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            // EmitPosition is the world anchor. Position below is only the offset from it, and
            // StepParticle applies the radial and tangential forces relative to this anchor.
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // 执行发射器函数，得到随机发射器中心位置、发射方向
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out newDirection);

            // 计算出X轴发射位置随机值
            emitPositionRandomValue = random.NextFloat();

            // 计算出X轴发射位置
            newDirection.X += (emitPositionRandomValue * 2 - 1) * emitter.PositionVariance.X;

            // 计算出X轴发射位置
            newDirection.X += emitter.EmitterPosition.X - origin.X;

            // 计算出Y轴发射位置随机值
            emitPositionRandomValue = random.NextFloat();

            // 计算出Y轴发射位置
            newDirection.Y += (emitPositionRandomValue * 2 - 1) * emitter.PositionVariance.Y;

            // 计算出Y轴发射位置
            newDirection.Y += emitter.EmitterPosition.Y - origin.Y;

            // 乘以渲染矩阵，计算出实际发射器位置
            particle->Position.X = transform.A * newDirection.X + transform.B * newDirection.Y;
            // Only the 2×2 part of the transform (A, B, C, D) is applied. Translation comes from
            // EmitPosition, so the offset is rotated and scaled but not moved.
            particle->Position.Y = transform.C * newDirection.X + transform.D * newDirection.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // Sets the render position at once, so a particle spawned with delta 0 already has a
            // valid RenderPosition before StepParticle first runs.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 加上方向偏移
            newDirection.X += emitter.DirectionOrigin.X;
            // The direction points along offset + DirectionOrigin. Particles therefore fan away
            // from the point opposite DirectionOrigin, and with DirectionOrigin zero they go
            // straight outward.
            newDirection.Y += emitter.DirectionOrigin.Y;
            // 归一化
            if (newDirection.X != 0 || newDirection.Y != 0)
            {
                // The guard skips normalizing a zero vector. That vector keeps zero length, so
                // such a particle gets no speed from the emitter and only inherits the emitter's
                // velocity.
                Vector2D.Normalize(in newDirection, out newDirection);
            }

            // 乘以渲染矩阵，计算出实际发射器方向
            particle->Direction.X = transform.A * newDirection.X + transform.B * newDirection.Y;
            // Same 2×2 transform as the position, so directions rotate and scale with the rendered
            // emitter.
            particle->Direction.Y = transform.C * newDirection.X + transform.D * newDirection.Y;

            // 计算出发射速度
            uniform = 1f - random.NextFloat() * 2f;
            // Speed is applied to the normalized direction, so Direction becomes the velocity in
            // units per second.
            float speed = emitter.Speed + emitter.SpeedVariance * uniform;

            particle->Direction.X *= speed;
            // Direction holds the velocity from here on. StepParticle adds acceleration × time to
            // it and moves Position by it.
            particle->Direction.Y *= speed;

            // 计算出径向加速度
            uniform = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * uniform;

            // 计算出切向加速度
            uniform = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * uniform;

            // 加上发射器速度
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Inherited velocity is added after the speed scaling. It is therefore the context's
            // Direction times SpeedInheritance and is not scaled by Speed.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // 计算出发射R
            uniform = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the keyframe color with the emitter context color. With inheritance 0.25, a
            // key value of 1.0 and a context value of 0.2, the result is 1.0 × 0.75 + 0.2 × 0.25 =
            // 0.8, before variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * uniform;

            // 计算出发射G
            uniform = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * uniform;

            // 计算出发射B
            uniform = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * uniform;

            // 计算出发射A
            uniform = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * uniform;

            // 计算出X轴发射粒子大小
            uniform = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * uniform;
            // RenderSize starts equal to Size. StepParticle later resets it from Size each step
            // before adding the turbulence, so the turbulence never builds up in Size.
            particle->RenderSizeX = particle->SizeX;

            // 计算出Y轴发射粒子大小
            uniform = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * uniform;
            particle->RenderSizeY = particle->SizeY;

            // 计算出发射旋转
            uniform = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * uniform;

            // 计算出发射帧
            uniform = 1f - random.NextFloat() * 2f;
            // Frame is fractional and advances by FrameSpeed per second in StepParticle.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * uniform;

            // 计算出速度
            uniform = 1f - random.NextFloat() * 2f;
            // This FrameSpeed holds only until NextKeyFrame, which either derives it from the next
            // keyframe's Frame target or draws it again from these same emitter values.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * uniform;
        }



        /// <summary>
        /// The processing order matters. Existing particles are advanced before spawning, so this
        /// frame's spawns are not stepped a full frame. Spawns from quotas get no step at all,
        /// while interval spawns are stepped only by their leftover time.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 毫秒转为秒
            float timeInSeconds = frameTime * 0.001f;
            // Frames per second for this step. At 16 ms, timeInSeconds is 0.016 and this is 62.5,
            // which turns a leftover time in seconds into a fraction of the frame.
            float ratioFrameTine = 1f / timeInSeconds;

            // 计算动画流逝时间
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned so the particle pointers stay valid for the whole update,
            // including the writes during spawning.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)data;

                // 环境参数，分配在栈上
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                // The layer time, not the particle time, drives the turbulence sampling offset.
                // The turbulence field therefore drifts the same for every particle.
                context->ElapsedTime = layer.ElapsedTime;

                // 变换物理环境参数
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // 更新粒子
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // true means the particle is still before its next keyframe and only needs
                    // integrating. false means that keyframe has been reached.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        // 更新粒子状态
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // On false the particle has used its last keyframe and cannot loop back.
                        // The last live particle is moved into its slot.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // 移除当前粒子
                            layer.ParticlesCount--;
                            // Swap-remove keeps the live particles packed in the first
                            // ParticlesCount slots, though their order is not kept.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes the frame time back out because the i-- below makes the loop
                            // test this slot again, and ProcessLifeTime will add the time once
                            // more. Net aging stays one frame, and a particle that skips several
                            // short keyframes goes through them in the same frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // 减一计数再循环，防止访问到刚替换的无效的粒子
                        i--;
                    }
                }

                // 预先运行发射器函数
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // 获取发射器实例数据
                EmitterContext[] emitterContext = layer.EmitterContexts;

                // 获取发射器环境参数
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // 安全粒子数量限制
                uint particleCapacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The effective limit is the lower of ParticleLimit and the buffer capacity. A
                // negative ParticleLimit becomes a large uint in the cast and so falls back to
                // Capacity.
                if (particleCapacity > layer.Capacity)
                {
                    particleCapacity = layer.Capacity;
                }

                // 处理名额发射发射器
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Quota spawns happen at the context's current position (delta 0) and are not
                    // aged. They stop early at capacity, and the quota left over is kept for later
                    // frames.
                    ref EmitterContext emitter = ref emitterContext[i];
                    while (emitter.EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleCapacity)
                    {
                        // 初始化粒子参数
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0);

                        // 加载粒子第二关键帧
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // 更新粒子数量
                        layer.ParticlesCount++;

                        // 发射名额计数减一
                        emitter.EmitParticleCount--;
                    }
                }

                // 获取粒子发射间隔
                float emissionRate = emitterEnvironment.EmissionRate;
                // 粒子发射间隔大于0时，按间隔发射粒子
                if (emissionRate > 0)
                {
                    // Interval emission runs only when EmissionRate is positive, which also guards
                    // the division-like use of the rate as a step and the modulo below.
                    // EmissionRate is the seconds between spawns, not a count per second.
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // Each context keeps its own clock (ElapsedTime) and its own leftover time
                        // (EmitCount), so several emitters in one layer run out of step with each
                        // other.
                        ref EmitterContext emitter = ref emitterContext[i];

                        // 计算经过时间
                        float emitterElapsedTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // A Duration of −1 means the emitter emits with no time limit.
                        if (emitterEnvironment.Duration != -1f &&
                            emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            // 当前发射器停止发射
                            continue;
                        }

                        // 计算时间百分比
                        if (emitterEnvironment.StartEmitTimePercent != 0 ||
                            emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            // 发射开始时间、发射结束时间
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            // The window is a fraction of the context's LifeTime. With LifeTime 4,
                            // start 0.25 and end 0.5, emission happens only from 1 s to 2 s. When
                            // the window is the full 0 to 1 range, this check is skipped.
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;

                            // 发射不在范围内
                            if (emitter.ElapsedTime < startEmitTime ||
                                emitter.ElapsedTime > endEmitTime)
                            {
                                // 处理下一个粒子发射器
                                continue;
                            }
                        }

                        // 发射间隔累计
                        float emissionRateAccumulation = emitter.EmitCount + timeInSeconds;
                        // Each spawn takes one interval from the accumulated time. Rate 0.1, carry
                        // 0.05 and frame 0.2 give 0.25 in total: two spawns with leftovers 0.15
                        // and 0.05, and 0.05 is carried.
                        while (emissionRateAccumulation >= emissionRate &&
                            layer.ParticlesCount < particleCapacity)
                        {
                            // What remains after the subtraction is how long ago, within this
                            // frame, the particle was born. The particle is placed along the
                            // emitter path and aged by that amount.
                            emissionRateAccumulation -= emissionRate;

                            // 初始化粒子参数
                            InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], emissionRateAccumulation * ratioFrameTine);

                            // 加载粒子第二关键帧
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Each backfilled particle is aged by the leftover time, so spawns
                            // spread evenly within the frame. If that time passes a keyframe, the
                            // particle moves on to its next keyframe as a live particle does, and
                            // it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emissionRateAccumulation);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that ends during its own backfill is not counted, so the
                            // same slot is overwritten by the next spawn.
                            if (kept)
                            {
                                // 更新粒子状态
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emissionRateAccumulation);

                                // 更新粒子数量
                                layer.ParticlesCount++;
                            }
                        }

                        // The accumulator can still be at least one interval only when the
                        // capacity stopped the loop. The modulo drops the backlog, so no burst of
                        // spawns follows once room frees up. With rate 0.1 and 0.35 left, 0.05 is
                        // kept.
                        if (emissionRateAccumulation >= emissionRate)
                        {
                            emissionRateAccumulation %= emissionRate;
                        }
                        // 更新累计发射时间
                        emitter.EmitCount = emissionRateAccumulation;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start time of its
        /// target keyframe. With LifeTime 2, StartTimePercent 0.5 and elapsed 0.9 + 0.2, it returns
        /// false because 1.1 ≥ 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // 叠加时间
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled per axis by the render scale once per update and stored
            // in the stack context, so StepParticle reads them instead of scaling for each
            // particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            // 变换环境参数
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. First the keyframe rates are applied, then
        /// the acceleration updates the velocity and the new velocity moves the position. Wind
        /// moves the position directly without changing the velocity. Last, the blend toward
        /// BlendPosition and the turbulence are applied to the render values only.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // 更新粒子状态
            // 颜色
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // 尺寸
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Size holds the keyframe-interpolated value and RenderSize the displayed one.
            // RenderSize is reset from Size here so the turbulence added below does not carry over
            // between steps.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // 旋转角度
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // 帧
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // 计算出发射器加速度
            Vector2D acceleration = new Vector2D(0, 0);

            // The radial direction is the unit vector of the offset from EmitPosition. At the
            // anchor it is undefined, so both forces are skipped there.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // 径向加速度、切向加速度
                Vector2D radial = default;
                Vector2D.Normalize(in particle->Position, out radial);
                // The tangent is the radial direction turned by a right angle: (x, y) becomes (y,
                // −x). For radial (1,0) it is (0,−1).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            // 重力作用
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // 磁力点作用
            Vector2D pointEffect = new Vector2D();
            pointEffect.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            // The magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint, like a spring, instead of falling off with distance.
            pointEffect.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in pointEffect, out acceleration);

            // 阻力作用
            Vector2D airResistance = new Vector2D();
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // The drag opposes the current velocity in proportion to it. With AirResistance 0.5
            // and velocity (10,0), it adds (−5,0) to the acceleration.
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // 计算出当前方向 = 方向 + 加速度 * 时间步长
            particle->Direction.X += acceleration.X * timeInSeconds;
            // The velocity is updated before the position, so the position step below already uses
            // the new velocity.
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // 位移 = 计算出当前位置 + 方向
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // 风力作用 = 环境风向 * 时间步长
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind shifts the position but not Direction, so drag and the radial force never act
            // on it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // 计算出实际位置 = 粒子发射中心 + 当前位置
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 计算出经过时间比例
            float ratioElapsed = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // The weight grows linearly from 0 at birth to BlendAlphaMultiplier at the end of the
            // lifetime. Only RenderPosition is pulled toward BlendPosition, while Position stays
            // unblended for the physics.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, ratioElapsed, out particle->RenderPosition);

            int turbulenceTextureX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The turbulence map is sampled at the integer render position, shifted over time by
            // TurbulenceEvolution so the field drifts.
            int turbulenceTextureY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            turbulenceTextureX = turbulenceTextureX < 0 ? -turbulenceTextureX : turbulenceTextureX;
            // Absolute values fold negative coordinates onto the positive side of the map.
            turbulenceTextureY = turbulenceTextureY < 0 ? -turbulenceTextureY : turbulenceTextureY;

            int repeatX = turbulenceTextureX / physicsEnvironment.TurbulenceMapImageSize.Width;
            // repeatX and repeatY count how many whole map widths or heights the coordinate lies
            // past.
            int repeatY = turbulenceTextureY / physicsEnvironment.TurbulenceMapImageSize.Height;

            turbulenceTextureX -= repeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbulenceTextureY -= repeatY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd repeats are mirrored. With Width 64 and x = 100, repeatX is 1 and x becomes 36.
            // Then x += (63 − 72) gives 27, which is 63 − 36, so the tiles meet without a seam.
            turbulenceTextureX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceTextureX << 1)) * (repeatX & 1);
            turbulenceTextureY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceTextureY << 1)) * (repeatY & 1);


            // Turbulence fades in over TurbulenceFadeInTime seconds of the particle's age and is
            // capped at full strength.
            float turbulenceValue = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceValue > 1)
            {
                turbulenceValue = 1;
            }

            byte* mapImage = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            // X reads the texel at (x, y). Y reads the same column at the vertically flipped row,
            // so one grayscale map gives two different components.
            turbulence.X = mapImage[turbulenceTextureY * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceTextureX];
            turbulence.Y = mapImage[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceTextureY) * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceTextureX];

            Vector2D.Multiply(in turbulence, 1f / 255f * 2, out turbulence);
            // Maps the byte 0..255 to −1..1: 0 gives −1 and 255 gives 1. The offset can then push
            // either way.
            Vector2D.Subtract(in turbulence, 1f, out turbulence);

            Vector2D offsetPosition = default;
            // TurbulenceAffectPosition sets the offset in render units. At full fade-in, a texel
            // of 255 with an affect of 8 shifts the particle by 8.
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceValue, out offsetPosition);


            Vector2D.Add(in particle->RenderPosition, in offsetPosition, out particle->RenderPosition);


            // The same noise changes the rendered size, scaled by TurbulenceAffectSize. The size
            // is then clamped at zero so a strong negative sample cannot make it negative.
            float tar = physicsEnvironment.TurbulenceAffectSize * turbulenceValue;

            particle->RenderSizeX += turbulence.X * tar;
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
            particle->RenderSizeY += turbulence.Y * tar;
            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Moves the particle to the next keyframe and sets per-second rates that reach that
        /// keyframe's value, with variance, at its start time. It returns false when the particle
        /// is on its last keyframe and cannot loop. A property whose flag is clear in the current
        /// keyframe gets rate 0 and stays constant.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // 到结尾看loopback
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime.
                // Otherwise the caller removes the particle or, when spawning, drops it.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                // Looping restarts the particle's clock and keyframe index, but its current values
                // are kept. The next segment therefore runs from wherever the particle is toward
                // keyframe 1.
                particle->ElapsedTime = 0;
            }

            // 获取当前帧
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // 获取当前帧更新掩码
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            // 计算下一帧索引
            particle->KeyFrameIndex++;

            // 计算随机值
            float uniform;

            // 获取目标帧
            ref KeyFrame2 durationKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // 计算 K帧开始秒-经过秒 的乘法逆
            float ratio = 1f / (durationKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // 当前帧掩码
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                float destinationColorR = durationKeyFrame.Color.R;
                // The rate is (target − current) / time left. Current ColorR 1, target 0 and 0.8 s
                // left give −1.25 per second, which reaches 0 right at the keyframe.
                particle->DeltaColorR = (destinationColorR + durationKeyFrame.ColorVariance.R * uniform - particle->ColorR) * ratio;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                float destinationColorG = durationKeyFrame.Color.G;
                particle->DeltaColorG = (destinationColorG + durationKeyFrame.ColorVariance.G * uniform - particle->ColorG) * ratio;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                float destinationColorB = durationKeyFrame.Color.B;
                particle->DeltaColorB = (destinationColorB + durationKeyFrame.ColorVariance.B * uniform - particle->ColorB) * ratio;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                float destinationColorA = durationKeyFrame.Color.A;
                particle->DeltaColorA = (destinationColorA + durationKeyFrame.ColorVariance.A * uniform - particle->ColorA) * ratio;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (durationKeyFrame.Size.X + durationKeyFrame.SizeVariance.X * uniform - particle->SizeX) * ratio;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (durationKeyFrame.Size.Y + durationKeyFrame.SizeVariance.Y * uniform - particle->SizeY) * ratio;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                uniform = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (durationKeyFrame.Rotate + durationKeyFrame.RotateVariance * uniform - particle->Rotate) * ratio;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This value is drawn whether or not the Frame flag is set. It serves either as the
            // variance of the frame target or for drawing the emitter's FrameSpeed again.
            uniform = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (durationKeyFrame.Frame + durationKeyFrame.FrameVariance * uniform - particle->Frame) * ratio;
            }
            else
            {
                // Without the Frame flag the frame keeps running at the emitter's speed instead of
                // stopping, unlike the other properties, which get rate 0.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * uniform;
            }
            return true;
        }
    }
}
