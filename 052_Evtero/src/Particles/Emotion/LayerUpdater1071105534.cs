/*
 * Drives one particle layer per frame. It ages and moves live particles, turns dead ones into
 * emitters on the death layer, then spawns new particles from each emitter context, both as bursts
 * and at a steady rate. Particles sit packed in layer.ParticlesData as Particle14139464 values,
 * ParticlesCount long, reached through a pinned pointer. Each particle moves between keyframes:
 * NextKeyFrame stores per-second deltas toward the next keyframe, ProcessLifeTime says when that
 * segment's end time is passed, and StepParticle applies the deltas plus physics. InitParticle
 * must run before NextKeyFrame on a new slot, since the deltas are measured from the start values
 * it writes.
 */
#pragma warning disable 1591

namespace Evtero.Particles.Emotion
{
    using System;
    using Evtero.Utils;

    /// <summary>
    /// No instance state is kept; every method works only on the layer, pointers and contexts
    /// passed in.
    /// </summary>
    public class LayerUpdater1071105534 : LayerUpdater
    {
        /// <summary>
        /// 获取单个粒子的大小。
        /// </summary>
        public unsafe override int ParticleSize { get => sizeof(Particle14139464); }

        /// <summary>
        /// 初始化粒子。
        /// </summary>
        /// <param name="random">使用的随机数源。</param>
        /// <param name="layer">要初始化的图层。</param>
        /// <param name="emitterContext">发射器上下文。</param>
        /// <param name="origin">图层的原点。</param>
        /// <param name="transform">图层的变换矩阵。</param>
        /// <param name="particle">要被初始化的粒子。</param>
        /// <param name="delta">发射位置在当前位置与上一位置之间的插值比例。</param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            // random2 keeps the two position-jitter draws because the color mask lookup reuses
            // them, so a particle's mask pixel follows its offset inside the variance box.
            Vector2D random2, multi;
            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r turns a draw r into a signed factor, so each property spreads around its base
            // by up to its variance either way; r = 0.25 gives +0.5, r = 0.75 gives -0.5.
            float variance = 1.0f - (random.NextFloat() * 2.0f);

            //Init Life Cycle
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // Index 0 with zero elapsed time puts the particle at keyframe 0; the caller's
            // NextKeyFrame then moves it to index 1 and sets its deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            //Init Position
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D fixPosition);
            Vector2D.Multiply(in fixPosition, delta, out fixPosition);
            Vector2D.Add(in emitterContext.Position, in fixPosition, out particle->EmitPosition);

            // The emitter function writes a shape offset into multi; jitter and the emitter's
            // offset from the origin are added before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out multi);

            // Each axis gets jitter up to PositionVariance either way, plus the emitter position
            // relative to the layer origin.
            random2.X = random.NextFloat();
            multi.X += (random2.X * 2f - 1.0f) * emitter.PositionVariance.X;
            multi.X += emitter.EmitterPosition.X - origin.X;

            random2.Y = random.NextFloat();
            multi.Y += (random2.Y * 2f - 1.0f) * emitter.PositionVariance.Y;
            multi.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position stays an offset from
            // EmitPosition that can be rotated or scaled but not moved.
            particle->Position.X = transform.A * multi.X + transform.B * multi.Y;
            particle->Position.Y = transform.C * multi.X + transform.D * multi.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Init Direction
            variance = 1.0f - (random.NextFloat() * 2.0f);
            // The angle is in degrees; the unit vector goes through the same 2x2 transform and is
            // then scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            //Init Acceleration
            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            //Init Inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //Init Color Mask
            int x = (int)(random2.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(random2.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* ptr = (uint*)emitter.ColorMaskImage;
            // The mask is read as row-major 32-bit pixels, so the index is x + y * Width.
            ptr += x + y * emitter.ColorMaskImageSize.Width;
            Color temp = new Color { Argb = *ptr };
            // Channels are scaled from bytes to the 0..1 range, so 255 gives 1.0 and 51 gives 0.2.
            ColorF temp2 = new ColorF {
                R = temp.R * (1.0f / 255.0f),
                G = temp.G * (1.0f / 255.0f),
                B = temp.B * (1.0f / 255.0f),
                A = temp.A * (1.0f / 255.0f)
            };

            //Init Colors
            variance = 1.0f - (random.NextFloat() * 2.0f);
            // Each channel is the keyframe 0 color times the mask, blended toward the context
            // color by ColorInheritance, then varied; color 1, mask 0.5, inheritance 0.25 and
            // context 0.2 give 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is kept because NextKeyFrame multiplies every later target color by
            // it.
            particle->ColorMaskR = temp2.R;
            particle->ColorR *= temp2.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = temp2.G;
            particle->ColorG *= temp2.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = temp2.B;
            particle->ColorB *= temp2.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = temp2.A;
            particle->ColorA *= temp2.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            //Init Size
            variance = 1.0f - (random.NextFloat() * 2.0f);
            // Size follows the color pattern without a mask; RenderSizeX starts equal to SizeX and
            // only StepParticle's turbulence moves it away.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            //Init Rotate
            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            //Init Frame
            variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            //Init Frame Speed
            variance = 1.0f - (random.NextFloat() * 2.0f);
            // This speed holds only until NextKeyFrame, which overwrites FrameSpeed on every
            // keyframe change.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// 更新图层。
        /// </summary>
        /// <param name="layer">要更新的图层。</param>
        /// <param name="random">用于更新的随机源。</param>
        /// <param name="origin">图层的原点。</param>
        /// <param name="transform">图层的变换矩阵。</param>
        /// <param name="scale">图层使用的比例因子。</param>
        /// <param name="frameTime">最后一次更新流逝的毫秒数。</param>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds and everything below works in seconds, so 16 ms
            // becomes 0.016.
            float time = frameTime * 0.001f;
            // inverseTime turns leftover seconds into a fraction of this frame for spawn-position
            // interpolation.
            float inverseTime = 1.0f / time;

            // The layer's total time drives turbulence drift through the physics context.
            layer.ElapsedTime += time;

            // Pins the particle bytes so they can be walked as a Particle14139464 array for the
            // whole update.
            fixed (byte* pddata = layer.ParticlesData)
            {
                var ptr = (Particle14139464*)pddata;
                var deathLayer = layer.DeathLayer;
                // One stack context holds this frame's gravity and wind scaled by the layer scale,
                // plus the layer time, shared by every StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                int count;
                for (count = 0; count < layer.ParticlesCount; count++)
                {
                    // A particle still inside its keyframe segment just steps; one past the
                    // segment end either moves on to its next keyframe or dies.
                    if (ProcessLifeTime(&ptr[count], layer.KeyFrames, time))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &ptr[count], time);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &ptr[count]))
                        {
                            // A dying particle becomes an emitter on the death layer, handing on
                            // its rendered position, velocity, color, size and lifetime;
                            // PrevPosition equals Position so its spawns do not spread along a
                            // path.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = ptr[count].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = ptr[count].Direction;
                            emitterContext.Color.R = ptr[count].ColorR;
                            emitterContext.Color.G = ptr[count].ColorG;
                            emitterContext.Color.B = ptr[count].ColorB;
                            emitterContext.Color.A = ptr[count].ColorA;
                            emitterContext.Size.X = ptr[count].RenderSizeX;
                            // The new emitter starts with a pending burst of InitialParticleCount
                            // particles.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = ptr[count].LifeTime;
                            // A failed roll against EmitProbability sets float.MinValue, which
                            // stays negative however much frame time is added.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;
                            // Swap-remove: the last particle fills this slot, keeping the array
                            // packed without shifting.
                            layer.ParticlesCount--;
                            ptr[count] = ptr[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds time again when the slot is revisited, so
                            // taking it off here keeps the elapsed time unchanged for the check
                            // against the new keyframe.
                            ptr[count].ElapsedTime -= time;
                        }
                        // Revisits the same slot, which now holds either the moved-in last
                        // particle or this particle at its next keyframe; a long frame can thus
                        // pass several keyframes in turn.
                        count--;
                    }
                }

                // Prepare runs once per frame, before any Emit call inside InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                //粒子数上限
                EmitterContext[] contexts = layer.EmitterContexts;
                // The limit is the smaller of ParticleLimit and Capacity, and both spawn loops
                // stop at it.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                    limit = layer.Capacity;
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref contexts[i];
                    // Burst emission: pending particles spawn at the current emitter position
                    // (delta 0) without ageing; if the limit stops the loop, the rest stay pending
                    // for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], 0.0f);
                        // This computes per-second deltas toward keyframe 1. With fewer than two
                        // keyframes it computes none and returns false.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                //发射粒子
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // A rate of zero or less turns steady emission off, and context elapsed time is
                // only advanced inside this block.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref contexts[i];
                        float elapsedTime = (emitterContext.ElapsedTime += time);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 means emit without end; otherwise emission stops once the
                        // context is older than Duration seconds.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            //粒子的工作时段
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                // The window is a share of the context's LifeTime; with LifeTime
                                // 2, start 0.25 and end 0.5, it emits only while its elapsed time
                                // is between 0.5 and 1.0 seconds.
                                float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                    continue;
                            }

                            // EmitCount carries leftover seconds and emissionRate works as seconds
                            // between particles; with 0.016 s frames, rate 0.005 and no leftover,
                            // three particles spawn with dt 0.011, 0.006 and 0.001 (delta 0.6875,
                            // 0.375, 0.0625) and 0.001 carries over.
                            float dt = emitterContext.EmitCount + time;
                            while (dt >= emissionRate && layer.ParticlesCount < limit)
                            {
                                dt -= emissionRate;

                                // dt is both the particle's head start and, times inverseTime, how
                                // far back along the emitter path it spawns, so earlier spawns sit
                                // further back and are older.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], dt * inverseTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, dt);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept leaves ParticlesCount as it was, so
                                // the next spawn overwrites its slot.
                                if (kept)
                                {
                                    // Physics steps by the same leftover dt that aged the
                                    // particle.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &ptr[layer.ParticlesCount], dt);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the limit cut the loop short; the backlog is trimmed
                            // below one interval so a full layer does not store a growing debt of
                            // spawns.
                            if (dt >= emissionRate)
                                dt %= emissionRate;
                            emitterContext.EmitCount = dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理生命周期，并在当前关键帧时段结束时返回<c>false</c>，否则返回<c>true</c>。
        /// </summary>
        /// <param name="particle">粒子。</param>
        /// <param name="keyFrames">关键帧数组。</param>
        /// <param name="timeInSeconds">流逝的时间。</param>
        /// <returns>如果当前关键帧时段结束返回<c>false</c>，否则<c>true</c>。</returns>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // A time of 0 rechecks without ageing, as Update's keyframe catch-up loop does.
            particle->ElapsedTime += timeInSeconds;

            // KeyFrameIndex names the keyframe being moved toward; with LifeTime 2 and
            // StartTimePercent 0.5 this is true until ElapsedTime reaches 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// 按比例因子变换物理参数。
        /// </summary>
        /// <param name="environment">相应的环境。</param>
        /// <param name="scale">图层使用的比例因子。</param>
        /// <param name="context">环境上下文。</param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Only gravity and wind are scaled; the magnetic point, blend position and turbulence
            // values are read unscaled in StepParticle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// 步进粒子。
        /// </summary>
        /// <param name="physicsEnvironment">物理环境参数。</param>
        /// <param name="context">环境上下文。</param>
        /// <param name="particle">粒子指针，用于按引用传递。</param>
        /// <param name="timeInSeconds">上次运行到现在流逝的秒数。</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // Deltas from NextKeyFrame are per second, so linear steps reach each keyframe target
            // as the segment ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is reset from SizeX each step, so the turbulence size change added below
            // does not build up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D total = Vector2D.Zero;

            //Accel
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // Radial points out from EmitPosition along the offset, and (y, -x) is that
                // direction turned a quarter turn for tangential push.
                Vector2D.Normalize(in particle->Position, out Vector2D temp);
                Vector2D temp2 = new Vector2D(temp.Y, -temp.X);
                //Radial Acceleration
                temp.X *= particle->RadialAccel;
                temp.Y *= particle->RadialAccel;
                //Tangential Acceleration
                temp2.X *= particle->TangentialAccel;
                temp2.Y *= particle->TangentialAccel;
                //Total Acceleration
                total.X = temp.X + temp2.X;
                total.Y = temp.Y + temp2.Y;
            }

            //Magnetic
            total.X += context->Gravity.X;
            total.Y += context->Gravity.Y;
            Vector2D.Multiply(new Vector2D(physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X,
                physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y), physicsEnvironment.MagneticForce, out Vector2D temp3);
            Vector2D.Add(in total, in temp3, out total);
            //Magnetic End

            //AirResistance
            Vector2D.Multiply(new Vector2D(-particle->Direction.X, -particle->Direction.Y), physicsEnvironment.AirResistance, out temp3);
            Vector2D.Add(in total, in temp3, out total);

            //Move
            particle->Direction.X += total.X * timeInSeconds;
            particle->Direction.Y += total.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Blend Position
            float blendTime = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendTime, out particle->RenderPosition);

            //Turbulence
            int renderPositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int renderPositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            renderPositionX = renderPositionX < 0 ? -renderPositionX : renderPositionX;
            renderPositionY = renderPositionY < 0 ? -renderPositionY : renderPositionY;
            // The map tiles the plane; division gives the tile index and the offset within it.
            int cellY = renderPositionX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int cellX = renderPositionY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int offsetX = renderPositionX - cellY * physicsEnvironment.TurbulenceMapImageSize.Width;
            int offsetY = renderPositionY - cellX * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored, offset becoming size - 1 - offset, so neighbouring tiles
            // meet without seams; with width 64 and x = 70, the tile is 1 and offset 6 becomes 57.
            offsetX = offsetX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetX << 1)) * (cellY & 1);
            offsetY = offsetY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetY << 1)) * (cellX & 1);
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age, then
            // stays at full strength.
            float turbulenceAffect = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            turbulenceAffect = turbulenceAffect <= 1.0f ? turbulenceAffect : 1.0f;
            byte* a = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D temp4;
            // X reads the map at the offset and Y at the vertically flipped row, giving two
            // samples from one single-byte map.
            temp4.X = a[offsetX + offsetY * physicsEnvironment.TurbulenceMapImageSize.Width];
            temp4.Y = a[offsetX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Bytes map to about -1..1: 0 gives -1, 128 gives 0, 255 gives 0.9921875.
            Vector2D.Multiply(temp4, 1 / 128.0f, out temp4);
            Vector2D.Subtract(in temp4, 1.0f, out temp4);
            Vector2D.Multiply(temp4, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffect, out Vector2D temp5);
            Vector2D.Add(in particle->RenderPosition, in temp5, out particle->RenderPosition);
            float temp6 = physicsEnvironment.TurbulenceAffectSize * turbulenceAffect;
            // Size turbulence uses the X sample; the clamp keeps the rendered size from going
            // negative.
            particle->RenderSizeX += temp4.X * temp6;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0f;
        }

        /// <summary>
        /// 转到粒子的下一个关键帧。
        /// </summary>
        /// <param name="random">使用的随机数源。</param>
        /// <param name="emitter">发射器参数。</param>
        /// <param name="keyframes">关键帧数组。</param>
        /// <param name="particle">要步进的粒子。</param>
        /// <returns>如果到了循环结束返回<c>false</c>，否则<c>true</c>。</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // At the last keyframe with Loopback on, the segment and elapsed time reset, and the
            // current values then interpolate toward keyframe 1. A particle with no lifetime ends
            // even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0f)
                {
                    particle->KeyFrameIndex = 0; particle->ElapsedTime = 0f;
                }
                else
                {
                    return false;
                }
            }

            ref KeyFrame2 originFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left, so they pick which properties animate over
            // the coming segment; unflagged ones get zero delta and hold their value.
            var flags = originFrame.UpdateFlags;
            //Update animation
            particle->KeyFrameIndex++;
            //下一步使用的预计算参数
            float inv;
            float temp;
            float temp2, temp3, temp4, temp5;
            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
            // inv is one over the seconds left until the next keyframe starts; LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.6 give 1 / 0.4 = 2.5.
            inv = 1.0f / (frame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                temp2 = frame.Color.R * particle->ColorMaskR;
                // Delta is (target - current) * inv, so the value lands on target as the segment
                // ends; 0.4 toward 0.8 with inv 2.5 gives 1.0 per second. Target colors are scaled
                // by the stored mask.
                particle->DeltaColorR = ((temp2 + frame.ColorVariance.R * temp) - particle->ColorR) * inv;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                temp3 = frame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((temp3 + frame.ColorVariance.G * temp) - particle->ColorG) * inv;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                temp4 = frame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((temp4 + frame.ColorVariance.B * temp) - particle->ColorB) * inv;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                temp5 = frame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((temp5 + frame.ColorVariance.A * temp) - particle->ColorA) * inv;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((frame.Size.X + frame.SizeVariance.X * temp) - particle->SizeX) * inv;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((frame.Rotate + frame.RotateVariance * temp) - particle->Rotate) * inv;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This draw is taken whether or not Frame is flagged, so the number of draws per call
            // depends only on the color, size and rotate flags.
            temp = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((frame.Frame + frame.FrameVariance * temp) - particle->Frame) * inv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }

            return true;
        }
    }
}
