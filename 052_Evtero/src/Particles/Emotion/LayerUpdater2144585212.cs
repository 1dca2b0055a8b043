/*
 * Simulates a layer of 2D particles that are stored as raw structs in a byte buffer. Update
 * converts the frame time to seconds, ages each live particle and moves it with StepParticle, and
 * removes dead particles by copying the last particle over them. It then spawns new particles:
 * first those requested per emitter context, then those due from the emission rate. InitParticle
 * sets up each new particle, and NextKeyFrame gives it per-second rates of change toward its next
 * keyframe. StepParticle applies those rates along with forces, blending, a curve offset and noise
 * read from a byte map.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    /// <summary>
    /// Handles layers whose particles use the Particle13877320 layout; all per-particle state lives
    /// in layer.ParticlesData, and this class declares no fields of its own.
    /// </summary>
    public class LayerUpdater2144585212 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
        /// this struct, so the buffer stride must match it.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particle13877320);
        }

        /// <summary>
        /// Sets a new particle's life time, position, velocity, accelerations, color, size and
        /// frame, but not its rates of change, which NextKeyFrame computes right after. delta
        /// places the emission point between the context's current position (0) and its previous
        /// position (1), which spreads particles spawned partway through a frame along the
        /// emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            Vector2D normalizedPosition, position;
            float randomValue;


            //
            // 初始化生命时间
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Each randomValue maps a NextFloat value in 0..1 to a factor from 1 down to -1, so a
            // Variance widens the base both ways; e.g. LifeTime 2 with LifeTimeVariance 0.5 gives
            // 1.5 to 2.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;


            //
            // 初始化关键帧
            //

            particle->KeyFrameIndex = 0;
            // Starts at keyframe 0 with no time elapsed; the following NextKeyFrame call moves the
            // index to 1 and aims the particle at that keyframe.
            particle->ElapsedTime = 0.0f;


            //
            // 初始化位置
            //

            Vector2D deltaPosition = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            // EmitPosition stays fixed after spawn; Position below is the particle's offset from
            // it, and radial forces and integration work on that offset.
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter function supplies a local offset, which is then jittered within plus or
            // minus PositionVariance and shifted by the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // The raw 0..1 draws are kept in normalizedPosition so that the same values also pick
            // the color mask pixel below, tying a particle's mask color to where it landed in the
            // variance box.
            normalizedPosition.X = random.NextFloat();
            position.X += (normalizedPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            normalizedPosition.Y = random.NextFloat();
            position.Y += (normalizedPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            unchecked {
                // Only the 2x2 part of transform is applied, rotating and scaling the local
                // offset; translation comes from EmitPosition.
                particle->Position.X = transform.A * position.X + transform.B * position.Y;
                particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            }

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            //
            // 初始化方向
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees; the unit direction goes through the same matrix as the
            // position, so emission rotates with the layer.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out Single angleCos, out Single angleSin);

            unchecked {
                particle->Direction.X = transform.A * angleCos + transform.B * angleSin;
                particle->Direction.Y = transform.C * angleCos + transform.D * angleSin;
            }


            //
            // 初始化速度
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            Single speed = emitter.Speed + emitter.SpeedVariance * randomValue;

            // From here on Direction holds velocity: the transformed unit vector times the rolled
            // speed.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            //
            // 初始化加速度
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // These accelerations stay constant for the particle's life; StepParticle applies them
            // along and across its offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;


            //
            // 速度继承上层发射体速度
            //

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Adds a share of the emitting context's own velocity; SpeedInheritance 0.5 keeps half
            // of it, and 0 ignores it.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            //
            // 初始化颜色遮罩
            //

            UInt32 colorMaskImageX = (UInt32)(normalizedPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            UInt32 colorMaskImageY = (UInt32)(normalizedPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
            UInt32* colorMaskImagePixel = (UInt32*)(IntPtr)emitter.ColorMaskImage;
            colorMaskImagePixel += colorMaskImageX + colorMaskImageY * emitter.ColorMaskImageSize.Width;
            Color colorMaskImageColor = *(Color*)colorMaskImagePixel;

            ColorF colorMask = default;
            unchecked {
                // Scales byte channels to 0..1 so the mask can multiply float colors.
                colorMask.R = colorMaskImageColor.R * (1.0f / 255.0f);
                colorMask.G = colorMaskImageColor.G * (1.0f / 255.0f);
                colorMask.B = colorMaskImageColor.B * (1.0f / 255.0f);
                colorMask.A = colorMaskImageColor.A * (1.0f / 255.0f);
            }


            //
            // 初始化颜色
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored per channel so that NextKeyFrame applies the same mask to each
            // later keyframe target color.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            // ColorInheritance blends toward the parent color; e.g. keyframe 1.0, mask 0.5,
            // inheritance 0.25 and parent 0.2 give 0.5 * 0.75 + 0.2 * 0.25 = 0.425, before the
            // variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;


            //
            // 初始化大小
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            // RenderSizeX starts as a copy because StepParticle adds size noise only to the render
            // value and keeps SizeX as the noise-free base.
            particle->RenderSizeX = particle->SizeX;


            //
            // 初始化帧
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;


            //
            // 初始化帧率速度
            //

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // FrameSpeed is in frames per second; NextKeyFrame replaces it for every keyframe
            // segment.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        /// <summary>
        /// The pass order matters. Existing particles are aged and moved before any spawning, so
        /// particles created this frame are not stepped twice. Requested emissions come next, then
        /// rate-based emissions, and each rate-based particle is pre-aged by its own sub-frame
        /// time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime)
        {
            // frameTime is scaled by 0.001, so it is treated as milliseconds; all simulation times
            // below are in seconds.
            Single deltaTime = frameTime * 0.001f;
            Single deltaTimeInv = 1.0f / deltaTime;

            // Layer time drives the noise scroll in StepParticle.
            layer.ElapsedTime += deltaTime;

            // The buffer is pinned only for this block, so the particle pointers must not outlive
            // it.
            fixed (Byte* particlesData = layer.ParticlesData) {
                Particle13877320* particles = (Particle13877320*)particlesData;

                // Per-frame physics values, with gravity and wind scaled, computed once and shared
                // by every StepParticle call this frame.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                //
                // 更新粒子生命状态
                //

                for (Int32 i = 0; i < layer.ParticlesCount; i++) {
                    // True means the particle is still before its target keyframe's start time, so
                    // it is simply moved. Otherwise it advances to the next keyframe or dies.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTime);
                    else {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i])) {
                            // 粒子死亡
                            layer.ParticlesCount--;
                            // Removes the particle in O(1) by copying the last particle into its
                            // slot, so particle order is not preserved.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the i--
                            // below reruns this slot and adds deltaTime again against the new
                            // keyframe.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Reprocesses slot i: it now holds either the moved-in last particle or
                        // the same particle with a new target keyframe. When the last particle
                        // itself dies, the decremented count ends the loop.
                        i--;
                    }
                }

                //
                // 使用发射函数产生新的粒子
                //

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The effective limit is the smaller of the configured ParticleLimit and the
                // buffer capacity.
                UInt32 particlesLimit = (UInt32)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;

              
                        for (Int32 j = 0; j < layer.EmittersCount; j++) {
                            ref EmitterContext emitterContext = ref emitterContexts[j];
                            // Requested particles spawn at the context's current position (delta
                            // 0) and are not stepped this frame. Requests beyond the limit stay in
                            // EmitParticleCount for later frames.
                            while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit) {
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                layer.ParticlesCount++;

                                emitterContext.EmitParticleCount--;
                            }
                        }

                //
                // 使用发射参数产生新的粒子
                //

                ref EmitterEnvironment emitterParameters = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between particles; zero or a
                // negative value turns rate-based emission off.
                Single emitterDelta = emitterParameters.EmissionRate;
                if (emitterDelta > 0.0f) {
                    for (Int32 j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        Single emitDelta = (emitterContext.ElapsedTime += deltaTime);
                        // A context that failed its probability roll never emits over time.
                        if (emitDelta < 0) continue;
                        // A Duration of -1 means the context emits without a time limit.
                        if (emitterParameters.Duration == -1.0f || emitDelta <= emitterParameters.Duration) {
                            // The window check is skipped for the default 0..1 range. For example,
                            // LifeTime 4 with percents 0.25 and 0.5 emits only between 1 and 2
                            // seconds.
                            if (emitterParameters.StartEmitTimePercent != 0.0f ||
                                emitterParameters.EndEmitTimePercent != 1.0f) {
                                Single startEmitTime = emitterParameters.StartEmitTimePercent * emitterContext.LifeTime;
                                Single endEmitTime = emitterParameters.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount carries the leftover seconds from earlier frames. E.g. an
                            // interval of 0.02, deltaTime 0.05 and leftover 0.01 give 0.06, which
                            // spawns three particles with remainders 0.04, 0.02 and 0, leaving 0.
                            emitDelta = emitterContext.EmitCount + deltaTime;
                            while (emitDelta >= emitterDelta && layer.ParticlesCount < particlesLimit) {
                                emitDelta -= emitterDelta;

                                // The remainder is how long ago in this frame the particle was
                                // due. 0.04 / 0.05 = 0.8 places it 80% of the way back toward the
                                // previous position, and it is then aged by those 0.04 seconds.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitDelta * deltaTimeInv);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The count only grows if the pre-aged particle is still inside
                                // its first segment; otherwise the slot is overwritten by the next
                                // spawn.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitDelta)) {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitDelta);

                                    layer.ParticlesCount++;
                                }
                            }

                            // This only happens when the particle limit stopped the loop. The
                            // backlog is cut below one interval, so a full buffer does not release
                            // a burst of particles later.
                            if (emitDelta >= emitterDelta)
                                emitDelta %= emitterDelta;
                            emitterContext.EmitCount = emitDelta;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of its target
        /// keyframe. E.g. LifeTime 2 with a target StartTimePercent of 0.5 ends the segment at 1
        /// second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied component-wise by the layer scale, so they match the
        /// scaled space.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, Single timeInSeconds)
        {
            // Color, size and frame change linearly, using the per-second rates NextKeyFrame set
            // for the current segment.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;


            Vector2D force = Vector2D.Zero;

            //
            // 计算径向力
            //

            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
                Vector2D radialForce;
                Vector2D.Normalize(in particle->Position, out radialForce);
                // The tangential direction is the outward unit vector rotated by a quarter turn,
                // (y, -x), so TangentialAccel makes particles swirl around EmitPosition.
                Vector2D tangentialForce = new Vector2D(radialForce.Y, -radialForce.X);

                radialForce.X *= particle->RadialAccel;
                radialForce.Y *= particle->RadialAccel;
                tangentialForce.X *= particle->TangentialAccel;
                tangentialForce.Y *= particle->TangentialAccel;

                force.X = radialForce.X + tangentialForce.X;
                force.Y = radialForce.Y + tangentialForce.Y;
            }


            //
            // 计算重力
            //

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;


            //
            // 计算磁场力
            //

            Vector2D magne;
            // Pulls toward MagneticPoint in proportion to its distance from the particle's
            // absolute position (EmitPosition + Position).
            magne.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magne.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in magne, out force);


            //
            // 计算空气阻力
            //

            Vector2D drag;
            // Drag opposes the velocity in proportion to its size.
            drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in drag, out force);


            //
            // 计算位置
            //

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;


            //
            // 计算风力
            //

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            //
            // 计算融合位置
            //

            Single blendDelta = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendDelta, out particle->RenderPosition);


            //
            // 计算贝塞尔曲线位置
            //

            Single delta1 = particle->ElapsedTime / particle->LifeTime;

            Vector2D curve;
            // Adds a point on the curve through StartPoint, CPoint and EndPoint, taken at the life
            // fraction, as an offset on top of the blended position.
            Vector2D.BezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint, physicsEnvironment.EndPoint, delta1, out curve);
            Vector2D.Add(particle->RenderPosition, curve, out particle->RenderPosition);


            //
            // 计算噪点
            //

            Int32 noiseX = (Int32)(particle->RenderPosition.X + physicsEnvironment.NoiseEvolution.X * context->ElapsedTime);
            Int32 noiseY = (Int32)(particle->RenderPosition.Y + physicsEnvironment.NoiseEvolution.Y * context->ElapsedTime);
            noiseX = noiseX < 0 ? -noiseX : noiseX;
            noiseY = noiseY < 0 ? -noiseY : noiseY;
            // The integer coordinates are tiled with mirroring: odd tiles are flipped. With a
            // width of 100, 250 maps to 50, while 150 maps to 50 and is then flipped to 99 - 50 =
            // 49.
            Int32 noiseXMod = noiseX / physicsEnvironment.NoiseMapSize.Width;
            Int32 noiseYMod = noiseY / physicsEnvironment.NoiseMapSize.Height;
            noiseX = noiseX - noiseXMod * physicsEnvironment.NoiseMapSize.Width;
            noiseY = noiseY - noiseYMod * physicsEnvironment.NoiseMapSize.Height;
            noiseX += (physicsEnvironment.NoiseMapSize.Width - 1 - (noiseX << 1)) * (noiseXMod & 1);
            noiseY += (physicsEnvironment.NoiseMapSize.Height - 1 - (noiseY << 1)) * (noiseYMod & 1);

            // The noise strength ramps from 0 to 1 over NoiseFadeTime seconds of the particle's
            // life, then stays at 1.
            Single noiseDelta = particle->ElapsedTime / physicsEnvironment.NoiseFadeTime;
            if (noiseDelta > 1.0f)
                noiseDelta = 1.0f;

            Byte* noiseMapPixel = (Byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D noise;
            // Both axes read the same byte map; Y comes from the vertically flipped row, so the
            // two components differ.
            noise.X = noiseMapPixel[noiseX + noiseY * physicsEnvironment.TurbulenceMapImageSize.Width];
            noise.Y = noiseMapPixel[noiseX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - noiseY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps a byte to a signed offset; byte 0 gives -1.
            Vector2D.Multiply(noise, 0.007843138f, out noise);
            Vector2D.Subtract(noise, 1.0f, out noise);


            //
            // 叠加位置噪点
            //

            Single noisePositionDelta = physicsEnvironment.NoiseAffectPosition * noiseDelta;
            Vector2D noisePosition;
            Vector2D.Multiply(noise, noisePositionDelta, out noisePosition);

            Vector2D.Add(particle->RenderPosition, noisePosition, out particle->RenderPosition);


            //
            // 叠加大小噪点
            //

            Single noiseSizeDelta = physicsEnvironment.NoiseAffectSize * noiseDelta;
            particle->RenderSizeX += noise.X * noiseSizeDelta;
            // The size noise can shrink the particle, but the render size is clamped so it never
            // goes below 0.
            if (particle->RenderSizeX < 0.0f)
                particle->RenderSizeX = 0.0f;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets rates that reach the new target values
        /// exactly at that keyframe's start time. Returns false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe, Loopback restarts the cycle at keyframe 0 with elapsed time
            // reset. Otherwise the particle dies. A particle with no lifetime dies even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 source = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels animate toward the
            // target; channels not flagged get a zero rate and hold their value.
            ParticlesFlags updateFlags = source.UpdateFlags;
            particle->KeyFrameIndex++;

            Single deltaTimeInv, randomValue;
            ref KeyFrame2 target = ref keyframes[particle->KeyFrameIndex];

            // One over the seconds left until the target keyframe starts. E.g. LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0 give 1, so ColorR going from 0.2 to 0.8
            // changes at 0.6 per second.
            deltaTimeInv = 1.0f / (target.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0) {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                // The target color is multiplied by the particle's stored mask, so the mask tint
                // lasts across keyframes.
                Single r = target.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (r + target.ColorVariance.R * randomValue - particle->ColorR) * deltaTimeInv;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0) {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                Single g = target.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (g + target.ColorVariance.G * randomValue - particle->ColorG) * deltaTimeInv;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0) {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                Single b = target.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (b + target.ColorVariance.B * randomValue - particle->ColorB) * deltaTimeInv;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0) {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                Single a = target.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (a + target.ColorVariance.A * randomValue - particle->ColorA) * deltaTimeInv;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0) {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (target.Size.X + target.SizeVariance.X * randomValue - particle->SizeX) * deltaTimeInv;
            }
            else
                particle->DeltaSizeX = 0.0f;

            // This draw happens whether or not the Frame flag is set, so the number of random
            // values used per call stays the same.
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (target.Frame + target.FrameVariance * randomValue - particle->Frame) * deltaTimeInv;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;

            return true;
        }
    }
}
