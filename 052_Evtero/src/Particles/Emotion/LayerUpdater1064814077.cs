/*
 * Emits and advances particles held as raw structs in the layer's byte buffer, with every property
 * interpolated between keyframes. Update converts the frame time to seconds, advances each live
 * particle, and moves it on to its next keyframe or removes it when its clock passes a keyframe
 * boundary. Each particle's state is then copied into the birth layer's emitter context at the
 * same index. After that, Update emits burst particles and then rate-based particles from this
 * layer's own emitter contexts, up to the particle limit. InitParticle sets up a new particle,
 * NextKeyFrame computes its per-second deltas toward the next keyframe, and StepParticle
 * integrates them together with the physics forces.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /**
     *  LayerUpdater 类的派生类，实现了自动生成的粒子发射及更新代码
     *  它具有以下特征：
     *    - 在模拟坐标系中进行发射粒子
     *    - 使用 Vector2D 实现的位置，角度
     *    - 在关键帧之间，发射粒子和更改颜色使用插值
     *    - 更新速度受 重力 影响
     *    - 更新速度受 风 影响
     *    - 更新速度受 磁场 影响
     *    - 更新速度受 空气阻力 影响
     *    - 模拟坐标用于发射的位置
     */
    public class LayerUpdater1064814077 : LayerUpdater
    {
        /**
         *  重写属性以获取具体的粒子结构体大小
         */
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /**
         *  发射初始化粒子
         */
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle7848008* particle, float delta)
        {
            // position is only scratch storage for two random draws; particlePosition is the
            // emission offset before the transform is applied.
            Vector2D position, particlePosition;
            float values;
            ref var emitter = ref layer.Emitter;

            // The pattern 1 - 2r turns a draw r into a signed factor, so each variance is added or
            // subtracted around its base value. For example, r = 0.25 gives 0.5 and r = 0.75 gives
            // -0.5.
            values = (1f - random.NextFloat() * 2f);
            // For example, LifeTime 2, LifeTimeVariance 0.5 and values -0.5 give a lifetime of
            // 1.75 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * values;
            // Update calls NextKeyFrame right after this method, which moves the index to 1 and
            // computes deltas from keyframe 0 toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 emits at the
            // emitter's current position and delta 1 at its previous one. In a 0.016 s frame with
            // 0.008 s of time left over, delta is 0.5, which gives the midpoint.
            Vector2D delta_emitPos;
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out delta_emitPos);
            Vector2D.Multiply(delta_emitPos, delta, out delta_emitPos);
            Vector2D.Add(emitterContext.Position, delta_emitPos, out particle->EmitPosition);

            // The emitter function writes the base offset; Update calls Prepare on it before any
            // InitParticle call in the frame.
            layer.EmitterFunction.Emit(
                random, 
                layer.EmitterFunctionParameters, out particlePosition);
            // Adds a jitter of up to plus or minus PositionVariance on each axis, plus the emitter
            // offset relative to origin. For example, r = 0.75 with a variance of 10 adds 5.
            position.X = random.NextFloat();
            particlePosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;
            particlePosition.X += emitter.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            particlePosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;
            particlePosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Particle Position = ParticlePosition * Trans
            particle->Position.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            // Only the 2x2 part of the transform is applied. Translation enters through
            // EmitPosition, and Position stays an offset from it.
            particle->Position.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;
            // RenderPosition is always rebuilt as EmitPosition + Position before any blending or
            // turbulence is added.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // update Angle
            values = (1f - random.NextFloat() * 2f);

            // Angle is in degrees. The unit vector (cos, sin) goes through the same 2x2 transform
            // as the position, so the emission direction follows the emitter's rotation and scale.
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * values),
                out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            values = (1f - random.NextFloat() * 2f);
            var speed = emitter.Speed + emitter.SpeedVariance * values;

            // After this scaling, Direction holds a velocity in units per second and no longer a
            // unit direction.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // StepParticle applies the radial and tangential accelerations relative to the emit
            // point.
            values = (1f - random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * values;

            values = (1f - random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * values;

            // The parent context's velocity is added in proportion to SpeedInheritance. With 0.5,
            // half of the emitter's motion carries over.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            values = (1f - random.NextFloat() * 2f);
            // Each channel is a blend of keyframe 0 and the parent color by ColorInheritance, plus
            // a signed variance. For example, key R 200, parent R 100 and inheritance 0.25 give
            // 175 before the variance is added.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * values;

            values = (1f - random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * values;

            values = (1f - random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * values;

            values = (1f - random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * values;

            values = (1f - random.NextFloat() * 2f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * values;
            // RenderSize starts equal to Size. StepParticle later adds turbulence only to the
            // render size.
            particle->RenderSizeX = particle->SizeX;

            values = (1f - random.NextFloat() * 2f);
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * values;
            particle->RenderSizeY = particle->SizeY;

            values = (1f - random.NextFloat() * 2f);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * values;

            values = (1f - random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * values;

            values = (1f - random.NextFloat() * 2f);
            // NextKeyFrame, called right after, overwrites FrameSpeed, either with a rate toward
            // the next frame value or with a fresh draw.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * values;
        }

        /**
         *  发射及更新粒子
         */
        public override unsafe void Update(
            Layer layer, 
            XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            // frameTime is in milliseconds. For example, 16 becomes 0.016 s.
            var timeInSeconds = frameTime * 0.001f;
            // inverseTime turns leftover emission time into the 0-to-1 fraction that InitParticle
            // uses to interpolate the emit position.
            var inverseTime = 1.0f / timeInSeconds;
            // The accumulated layer time drives the drift of the turbulence map in StepParticle.
            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte array keeps the raw particle pointers valid for the whole update.
            fixed (byte* particles = layer.ParticlesData)
            {
                var pParticles = (Particle7848008*)particles;
                var birthLayer = layer.BirthLayer;

                // One context per frame holds gravity and wind already multiplied by scale, so
                // StepParticle does not scale them again for each particle.
                PhysicsEnvironmentContext* pContext = stackalloc PhysicsEnvironmentContext[1];
                pContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pContext);

                // Prepare Param for 所有粒子
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still short of its current target keyframe's start time.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, pContext, &pParticles[i], timeInSeconds);
                    }
                    else
                    {
                        // 需要切换到下一帧
                        bool allow_add = true;
                        // A false result ends the particle. True means the index advanced and new
                        // deltas were set.
                        allow_add = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + i);
                        if (!allow_add)
                        {
                            // 删掉粒子
                            birthLayer.RemoveEmitter(i);
                            // The birth layer's emitter at index i is removed along with this
                            // particle. The last particle is then moved into slot i, so the
                            // particle array stays packed.
                            layer.ParticlesCount --;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time added by ProcessLifeTime, so that re-processing the
                            // slot adds the frame time once and not twice.
                            pParticles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Re-runs slot i, which now holds either the moved particle or the same
                        // particle aimed at a new keyframe. A particle can cross several keyframes
                        // in one frame this way.
                        i--;
                        continue;
                    }

                    // Only particles that took a normal step reach this point. Their state becomes
                    // the emitter state at the same index in the birth layer.
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    // The previous position is kept so that the birth layer's InitParticle can
                    // interpolate emit positions across the frame.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = pParticles[i].RenderPosition;
                    emitterContext.Direction = pParticles[i].Direction;
                    emitterContext.Color.R = pParticles[i].ColorR;
                    emitterContext.Color.G = pParticles[i].ColorG;
                    emitterContext.Color.B = pParticles[i].ColorB;
                    emitterContext.Color.A = pParticles[i].ColorA;
                    emitterContext.Size.X = pParticles[i].RenderSizeX;
                    emitterContext.Size.Y = pParticles[i].RenderSizeY;
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Emit burst particles
                var emitterContexts = layer.EmitterContexts;
                // The configured limit is clamped to Capacity, so ParticlesCount never grows past
                // the number of structs the buffer is sized for.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];
                    // A burst spends the context's pending EmitParticleCount all at once. Any
                    // remainder past the limit waits for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 places burst particles at the emitter's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, pParticles + layer.ParticlesCount, 0f);
                        // Sets up the deltas toward the next keyframe. The return value is not
                        // checked here, so the particle is added either way.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                        ref var newEmitterContext = ref birthLayer.AddEmitter();
                        newEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = pParticles[layer.ParticlesCount].RenderSizeY;
                        // Each new particle becomes an emitter in the birth layer, with that
                        // layer's initial burst pending and no carried-over time.
                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                        // When the probability roll fails, float.MinValue keeps the context's
                        // clock negative, so rate-based emission below skips it. Burst emission
                        // does not check the clock.
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                                ? 0
                                                : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit loop particles
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle. A particle spawns each time the
                // accumulated time reaches it.
                var emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // The context clock also drives the Duration limit and the emission
                        // window, both measured in seconds.
                        var elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // Only emit particles if between 
                            var emitCount = timeInSeconds;
                            // The window check is skipped for the default 0-to-1 window. For
                            // example, 0.2 to 0.8 of a 5-second lifetime emits only between 1 s
                            // and 4 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                var startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                // Skipping here also leaves EmitCount unchanged, so time outside
                                // the window is not banked.
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                    continue;
                            }
                            // Example: rate 0.01, frame 0.016 and carry 0.006 give 0.022. Two
                            // particles spawn, with 0.012 and then 0.002 left, and 0.002 is
                            // carried over.
                            emitCount += emitterContext.EmitCount;
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;
                                // The leftover time after subtraction is how long ago in the frame
                                // this particle was emitted. Dividing it by the frame time gives
                                // the emit-position fraction, such as 0.012 / 0.016 = 0.75.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, pParticles + layer.ParticlesCount, emitCount * inverseTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);
                                // Ages the new particle by its leftover time. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // After each advance, 0 is passed, so the time already added is
                                // checked against the new keyframe's start without being counted
                                // twice.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // 发射需要考虑 emitCount，来模拟平滑发射
                                    // 循环中最后一个 dt 会让平滑发射不够平滑，所以不要考虑 delta
                                    ref var newEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before the leftover step, so the child
                                    // emitter's first interpolation spans the particle's motion
                                    // during this frame.
                                    newEmitterContext.PrevPosition = pParticles[layer.ParticlesCount].RenderPosition;
                                    // Stepping by the leftover time brings the particle to where
                                    // it would be at the end of the frame after being emitted that
                                    // long ago.
                                    StepParticle(in layer.PhysicsEnvironment, pContext, &pParticles[layer.ParticlesCount], emitCount);

                                    newEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.Size.Y = pParticles[layer.ParticlesCount].RenderSizeY;
                                    newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Example: leftover 0.012 in a 0.016 frame gives -0.004. The
                                    // child's next accumulation then starts at 0.012 rather than
                                    // the full frame time.
                                    newEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    newEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                                    newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                                            ? 0
                                                            : float.MinValue; // 发射概率
                                    layer.ParticlesCount++;
                                }
                            }

                            // The particle limit can stop the loop with whole periods still
                            // pending. The modulo drops them, so no backlog builds up. For
                            // example, 0.035 % 0.01 gives 0.005.
                            if (emitCount >= emitRate)
                            {
                                emitCount %= emitRate;
                            }

                            // Only the fraction of a period that is left over is kept for the next
                            // frame.
                            emitterContext.EmitCount = emitCount;  // 不足一帧的概率
                        }
                    }
                }
            }
        }

        /**
         *  颗粒寿命处理函数
         */
        protected unsafe bool ProcessLifeTime(
            Particle7848008* particle,
            KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // KeyFrameIndex is the keyframe being approached. With StartTimePercent 0.5 and a
            // lifetime of 2, the boundary falls at 1 s.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /**
         *  将物理环境参数转换成模拟坐标系下的数值
         */
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Only gravity and wind depend on scale. StepParticle reads the other physics
            // parameters directly from the environment.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /**
         *  更新颗粒物状态
         */
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
                                           PhysicsEnvironmentContext* context,
                                           Particle7848008* particle,
                                           float timeInSeconds)
        {
            // color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Each property moves linearly by the per-second delta set in NextKeyFrame, so it
            // reaches the next keyframe's value at that keyframe's start time.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from Size every step, so turbulence offsets never accumulate.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // 更新
            var diff = Vector2D.Zero;

            // Normalizing needs a nonzero offset, so a particle exactly at its emit point gets no
            // radial or tangential push.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // Vector between particle position and start position
                MathHelper.Normalize(particle->Position, out var radial);
                // (y, -x) is the radial vector rotated by -90 degrees. For example, radial (1, 0)
                // gives tangential (0, -1).
                var tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                diff.X = radial.X + tangential.X;
                diff.Y = radial.Y + tangential.Y;
            }

            // Acceleration due to gravity
            diff.X += context->Gravity.X;
            diff.Y += context->Gravity.Y;

            // Acceleration due to MagneticField
            Vector2D magnetic;
            // The pull grows linearly with the distance from the particle's unblended position to
            // MagneticPoint, scaled by MagneticForce.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(diff, magnetic, out diff);

            // Acceleration due to Drag
            Vector2D drag;
            // Drag works against the current velocity in proportion to AirResistance.
            drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(diff, drag, out diff);

            // Velocity
            particle->Direction.X += diff.X * timeInSeconds;
            // Velocity is updated first, and position then uses the new velocity.
            particle->Direction.Y += diff.Y * timeInSeconds;
            // Position is moved with the velocity as just updated.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind shifts the position directly and is never added to the velocity, so drag does
            // not act on it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // renderer point was moved.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Pos' = Lerp( Pos_, BlendPosition, ElapsedTime / LifeTime * BlendAlphaMultiplier );
            var alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // Blending changes only RenderPosition, never Position. For example, at half of the
            // lifetime with a multiplier of 0.5, alpha is 0.25 toward BlendPosition.
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);

            // Turbulence
            var imageX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The map is sampled at the render position, drifted by TurbulenceEvolution times the
            // layer's elapsed time and truncated to an integer. Negative coordinates are mirrored
            // through the absolute value.
            var imageY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            imageX = imageX < 0 ? -imageX : imageX;
            imageY = imageY < 0 ? -imageY : imageY;

            // The map tiles with mirroring, so odd-numbered tiles are flipped. With width 100, x
            // 250 is in tile 2 and gives 50; x 130 is in tile 1, local 30, and becomes 99 - 30 =
            // 69.
            var blockX = imageX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var blockY = imageY / physicsEnvironment.TurbulenceMapImageSize.Height;
            imageX -= blockX * physicsEnvironment.TurbulenceMapImageSize.Width;
            imageY -= blockY * physicsEnvironment.TurbulenceMapImageSize.Height;
            imageX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (imageX << 1)) * (blockX & 1);
            imageY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (imageY << 1)) * (blockY & 1);
            // The turbulence strength ramps linearly from 0 to 1 over TurbulenceFadeInTime seconds
            // of the particle's keyframe clock.
            var factor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (factor > 1.0f)
            {
                factor = 1.0f;
            }

            Vector2D trituration;
            // TurbulenceMapImage is read as one byte per pixel, in rows of Width bytes.
            var image = (byte*)physicsEnvironment.TurbulenceMapImage;
            trituration.X = image[(imageX + imageY * physicsEnvironment.TurbulenceMapImageSize.Width)];
            // The Y component reads the same map with the row index flipped, so one map gives two
            // different noise values.
            trituration.Y = image[(imageX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - imageY) * physicsEnvironment.TurbulenceMapImageSize.Width)];
            // Bytes are mapped from 0..255 to -1..1. For example, 0 gives -1, 255 gives 1 and 128
            // gives about 0.004.
            Vector2D.Multiply(trituration, (1.0f / 255.0f) * 2, out trituration);
            Vector2D.Subtract(trituration, 1, out trituration);

            // The noise offsets only the render position, so it does not feed back into the
            // simulated Position.
            Vector2D.Multiply(trituration, physicsEnvironment.TurbulenceAffectPosition * factor, out var trituration_move);
            Vector2D.Add(particle->RenderPosition, trituration_move, out particle->RenderPosition);

            // The size jitter uses the two noise components, and each render size is clamped at
            // zero.
            var trituration_size = physicsEnvironment.TurbulenceAffectSize * factor;
            particle->RenderSizeX += trituration.X * trituration_size;
            if (particle->RenderSizeX < 0.0f) particle->RenderSizeX = 0.0f;
            particle->RenderSizeY += trituration.Y * trituration_size;
            if (particle->RenderSizeY < 0.0f) particle->RenderSizeY = 0.0f;
        }

        /**
         *  切换到下一个帧
         */
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle7848008* particle)
        {
            // On the last keyframe, the particle either ends (false) or wraps to 0 with its clock
            // reset. Frame 0 then serves only as the source, because the index is incremented to 1
            // next. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // On the last keyframe, the particle also ends when there are fewer than two
                // keyframes to loop through.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags come from the keyframe being left, so each keyframe decides which
            // properties change during the span that follows it.
            ref var old_frame = ref keyframes[particle->KeyFrameIndex];
            var flags = old_frame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var next_frame = ref keyframes[particle->KeyFrameIndex];
            // timeInverse is the reciprocal of the time left until the next keyframe starts. With
            // start 0.5, lifetime 2 and 0.2 s elapsed, it is 1 / 0.8 = 1.25.
            var timeInverse = 1.0f / (next_frame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float values;

            // color
            if ((flags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                values = (1f - random.NextFloat() * 2f);
                var nr = (float)next_frame.Color.R;
                // The target gets a fresh variance draw. The delta covers the gap from the current
                // value, so the channel lands on the target at the boundary.
                particle->DeltaColorR = (nr + next_frame.ColorVariance.R * values - particle->ColorR) * timeInverse;
            }
            else
            {
                // With its flag clear, the channel holds its current value through the span.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                values = (1f - random.NextFloat() * 2f);
                var ng = (float)next_frame.Color.G;
                particle->DeltaColorG = (ng + next_frame.ColorVariance.G * values - particle->ColorG) * timeInverse;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                values = (1f - random.NextFloat() * 2f);
                var nb = (float)next_frame.Color.B;
                particle->DeltaColorB = (nb + next_frame.ColorVariance.B * values - particle->ColorB) * timeInverse;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                values = (1f - random.NextFloat() * 2f);
                var na = (float)next_frame.Color.A;
                particle->DeltaColorA = (na + next_frame.ColorVariance.A * values - particle->ColorA) * timeInverse;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                values = (1f - random.NextFloat() * 2f);
                particle->DeltaSizeX = (next_frame.Size.X + next_frame.SizeVariance.X * values - particle->SizeX) * timeInverse;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                values = (1f - random.NextFloat() * 2f);
                particle->DeltaSizeY = (next_frame.Size.Y + next_frame.SizeVariance.Y * values - particle->SizeY) * timeInverse;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            if ((flags & ParticlesFlags.Rotate)
                == ParticlesFlags.Rotate)
            {
                values = (1f - random.NextFloat() * 2f);
                particle->DeltaRotate = (next_frame.Rotate + next_frame.RotateVariance * values - particle->Rotate) * timeInverse;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // The draw happens whether or not the Frame flag is set, so the random sequence
            // advances the same way in both branches.
            values = (1f - random.NextFloat() * 2f);
            if ((flags & ParticlesFlags.Frame) == ParticlesFlags.Frame)
            {
                // The frame speed is chosen so that Frame reaches the next keyframe's value, plus
                // its variance, exactly at the boundary.
                particle->FrameSpeed = (next_frame.Frame + next_frame.FrameVariance * values - particle->Frame) * timeInverse;
            }
            else
            {
                // Without the Frame flag, the speed is drawn again from the emitter's FrameSpeed
                // and its variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * values;
            }

            return true;
        }



    }

}
