/*
 * Advances one particle layer per frame and spawns its new particles, keeping each live particle
 * tied to an emitter context in the layer's BirthLayer and handing each ending particle to a new
 * emitter context in its DeathLayer. Update first ages every particle with ProcessLifeTime, moves
 * it with StepParticle while it is still inside its current keyframe span, and calls NextKeyFrame
 * when it crosses a span boundary, removing it by swapping in the last particle when no keyframe
 * is left. It then emits burst particles and, when EmissionRate is positive, rate-driven
 * particles, each built by InitParticle and given its first keyframe deltas by NextKeyFrame.
 * Particles are stored as raw Particle7848008 structs in the layer's ParticlesData byte buffer, so
 * ParticlesCount, Capacity and the particle limit bound every write.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using System.Numerics;
    using System.Runtime.CompilerServices;

    using Evtero.Particles;
    using Evtero.Utils;

    #region Public Class
    /**********************************************************************************/

    public class LayerUpdater2138555887 : LayerUpdater
    {
        #region Method - 装填粒子
        /******************************************************************************/

        // 粒子大小
        public unsafe override int ParticleSize => sizeof(Particle7848008);

        // 装填粒子
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            // 取发射器参数
            ref Emitter emitter = ref layer.Emitter;

            // 计算生命周期
            float variance = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

            //设置KeyFrame
            (*particle).KeyFrameIndex = 0;

            //设置ElapsedTime
            (*particle).ElapsedTime = 0f;

            // 计算发射点位置
            Vector2D emitPosition;
            // The emission point is interpolated between this frame's and the previous frame's
            // emitter position as Position + (PrevPosition - Position) * delta, so delta 0 gives
            // Position and delta 1 gives PrevPosition; with Position (10,0), PrevPosition (0,0)
            // and delta 0.25 the particle starts from (7.5,0). Burst emission passes 0, and rate
            // emission passes the part of the frame still left after the particle's emission
            // moment.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            // EmitPosition is stored apart from Position, and RenderPosition starts as their sum
            // here and in StepParticle, so Position stays an offset from the emission point.
            Vector2D.Add(in emitterContext.Position, in emitPosition, out (*particle).EmitPosition);

            // 计算初始位置
            Vector2D position, direction;
            // The emitter function writes an offset shaped by EmitterFunctionParameters; in
            // Update, Prepare runs on the same function before any InitParticle call.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            
            // 设置位置
            float vx = random.NextFloat();
            // (r * 2 - 1) turns a random r into a signed factor, e.g. r = 0.75 gives 0.5, so the
            // point is spread by up to PositionVariance either way.
            position.X += (vx * 2f - 1f) * emitter.PositionVariance.X;
            // The emitter's own position is made relative to origin before the 2x2 transform, so
            // the linear transform acts on the spawn point's offset from origin; the matrix has no
            // translation part, and the emitter context's position enters only through
            // EmitPosition.
            position.X += emitter.EmitterPosition.X - origin.X;

            float vy = random.NextFloat();
            position.Y += (vy * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // 设置方向
            direction.X = position.X + emitter.DirectionOrigin.X;
            // The direction comes from the untransformed spawn offset plus DirectionOrigin, so
            // particles leave along the line from the point -DirectionOrigin through their spawn
            // point; it then goes through the same matrix as the position.
            direction.Y = position.Y + emitter.DirectionOrigin.Y;
            // A zero vector is not normalized; such a particle gets no velocity from Speed and
            // moves only by inherited velocity and acceleration.
            if (direction.X != 0f || direction.Y != 0f)
            {
                // Normalizing happens before the transform, so a scaling matrix also scales the
                // launch speed.
                Vector2D.Normalize(in direction, out direction);
            }

            (*particle).Direction.X = transform.A * direction.X + transform.B * direction.Y;
            (*particle).Direction.Y = transform.C * direction.X + transform.D * direction.Y;

            // 计算速度
            variance = 1f - random.NextFloat() * 2f;
            // Ranged values use 1 - 2r as the signed factor, e.g. r = 0.25 gives 0.5, so the
            // result lies between base - variance and base + variance while r stays within 0 to 1.
            // Direction holds velocity from here on. Colour and size below blend keyframe 0 with
            // the emitter context by the inheritance factor before adding variance: key R 1.0,
            // context R 0.2 and ColorInheritance 0.5 give 0.6. Every attribute reads KeyFrames[0],
            // so a layer needs at least one keyframe.
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // 计算径向加速度
            variance = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            // 计算切向加速度
            variance = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // 计算速度继承
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // 计算R颜色
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            // 计算G颜色
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            // 计算B颜色
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            // 计算A颜色
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // 计算宽度
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;

            // 计算高度
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            (*particle).RenderSizeY = (*particle).SizeY;

            // 计算旋转
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            // 计算帧数
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            // 计算帧间隔
            variance = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
        /******************************************************************************/
        #endregion

        #region Method - 更新粒子
        /******************************************************************************/

        // 更新粒子
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, and this scaled value drives every later lifetime,
            // physics and emission step; layer.ElapsedTime accumulates it as the clock that
            // turbulence evolution reads.
            float timeInMilliseconds = frameTime * 0.001f;
            // The reciprocal turns time left after an emission into a fraction of the frame for
            // InitParticle's position interpolation; a zero frameTime makes it infinite.
            float invTimeInMilliseconds = 1f / timeInMilliseconds;
            layer.ElapsedTime += timeInMilliseconds;

            // Pinning ParticlesData lets the byte buffer be read as a Particle7848008 array for
            // the rest of the method; pointers into it must not outlive this block.
            fixed (byte* bytePtr = layer.ParticlesData)
            {
                Particle7848008* particlePtr = (Particle7848008*)bytePtr;

                // Each live particle of this layer drives the birthLayer emitter context with the
                // same index, and each particle that ends adds a new context to deathLayer.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind scaled by the caller's scale, plus the layer clock, are
                // computed once per frame into one stack-allocated context shared by every
                // StepParticle call.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsEnvironmentContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                KeyFrame2[] keyFrames = layer.KeyFrames;

                // ParticlesCount is read on every pass because removals shrink it inside the loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time to the particle's age and reports
                    // whether it is still before its target keyframe; only then is the particle
                    // moved.
                    if (ProcessLifeTime(&particlePtr[i], keyFrames, timeInMilliseconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlePtr[i], timeInMilliseconds);
                    }
                    else
                    {
                        // NextKeyFrame returns false when the particle has no keyframe left and
                        // cannot loop back, which ends it.
                        if (!NextKeyFrame(random, in layer.Emitter, keyFrames, &particlePtr[i]))
                        {
                            // The particle's birth-layer context, found by the same index i, is
                            // removed together with it.
                            birthLayer.RemoveEmitter(i);

                            // The ending particle's render position, velocity, colour, size and
                            // lifetime seed a fresh death-layer context; Position and PrevPosition
                            // are equal so interpolated emissions from it start from one point.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particlePtr[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;

                            emitterContext.Direction = particlePtr[i].Direction;
                            emitterContext.Color.R = particlePtr[i].ColorR;
                            emitterContext.Color.G = particlePtr[i].ColorG;
                            emitterContext.Color.B = particlePtr[i].ColorB;
                            emitterContext.Color.A = particlePtr[i].ColorA;
                            emitterContext.Size.X = particlePtr[i].RenderSizeX;
                            emitterContext.Size.Y = particlePtr[i].RenderSizeY;
                            // The death context's burst size is the death layer's
                            // InitialParticleCount, and its timed-emission accumulator starts at
                            // zero.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particlePtr[i].LifeTime;
                            // A roll at or below EmitProbability starts the context's clock at
                            // zero; otherwise float.MinValue keeps ElapsedTime negative so the
                            // timed-emission pass skips it, e.g. probability 0.3 and a roll of 0.6
                            // give float.MinValue.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                            // Removal moves the last particle into slot i, so particle order is
                            // not kept; the i-- below makes the loop process the moved particle at
                            // slot i next.
                            layer.ParticlesCount--;
                            particlePtr[i] = particlePtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved on to its next keyframe; this takes back the age
                            // added by ProcessLifeTime so the repeat pass for slot i adds the
                            // frame time once, not twice. After a loopback the age was reset to 0
                            // and becomes minus the frame time here, so the repeat pass brings it
                            // back to 0.
                            particlePtr[i].ElapsedTime -= timeInMilliseconds;
                        }
                        // Revisiting slot i lets one particle cross several keyframes in a single
                        // long frame before it is moved once by the full frame time.
                        i--;
                        continue;
                    }

                    // Surviving particles copy their state into their birth-layer context; the old
                    // Position becomes PrevPosition so emission from that context can interpolate
                    // along this frame's movement.
                    ref EmitterContext emitterContext0 = ref birthLayer.EmitterContexts[i];

                    emitterContext0.PrevPosition = emitterContext0.Position;
                    emitterContext0.Position = particlePtr[i].RenderPosition;

                    emitterContext0.Direction = particlePtr[i].Direction;
                    emitterContext0.Color.R = particlePtr[i].ColorR;
                    emitterContext0.Color.G = particlePtr[i].ColorG;
                    emitterContext0.Color.B = particlePtr[i].ColorB;
                    emitterContext0.Color.A = particlePtr[i].ColorA;
                    emitterContext0.Size.X = particlePtr[i].RenderSizeX;
                    emitterContext0.Size.Y = particlePtr[i].RenderSizeY;
                }

                // Prepare runs once per frame, before either emission pass calls InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit becomes a huge uint here, e.g. -1 gives 4294967295, and
                // the clamp below caps it at Capacity; the clamp keeps every write to
                // particlePtr[ParticlesCount] below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst pass: each context of this layer with a pending EmitParticleCount spawns
                // particles at once until the count runs out or the limit is reached; any count
                // left stays on the context.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 places the particle at the context's current Position, and
                        // NextKeyFrame then sets its deltas toward keyframe 1.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, keyFrames, &particlePtr[layer.ParticlesCount]);

                        // Each new particle gets its own birth-layer context, added while the
                        // particle takes slot ParticlesCount, matching the index pairing the
                        // live-particle loop relies on.
                        ref EmitterContext emitterContext0 = ref birthLayer.AddEmitter();
                        emitterContext0.Position = particlePtr[layer.ParticlesCount].RenderPosition;
                        emitterContext0.PrevPosition = emitterContext0.Position;

                        emitterContext0.Direction = particlePtr[layer.ParticlesCount].Direction;
                        emitterContext0.Color.R = particlePtr[layer.ParticlesCount].ColorR;
                        emitterContext0.Color.G = particlePtr[layer.ParticlesCount].ColorG;
                        emitterContext0.Color.B = particlePtr[layer.ParticlesCount].ColorB;
                        emitterContext0.Color.A = particlePtr[layer.ParticlesCount].ColorA;
                        emitterContext0.Size.X = particlePtr[layer.ParticlesCount].RenderSizeX;
                        emitterContext0.Size.Y = particlePtr[layer.ParticlesCount].RenderSizeY;
                        emitterContext0.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext0.EmitCount = 0f;
                        emitterContext0.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
                        emitterContext0.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is used as the time between two emissions, not as a count: each
                // particle consumes incTime from the context's accumulated time, and zero or a
                // negative value turns timed emission off.
                float incTime = emitterEnvironment.EmissionRate;

                if (incTime > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // The clock advances for every context, including ones that then emit
                        // nothing.
                        emitterContext.ElapsedTime += timeInMilliseconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // Duration -1 means no end; otherwise the context emits only while its age
                        // is at most Duration.
                        if (emitterEnvironment.Duration == -1f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The start/end window, as fractions of the context's LifeTime, is
                            // checked only when it differs from 0 to 1; e.g. 0.2 to 0.8 with
                            // LifeTime 5 allows emission at ages 1 to 4. Skipping leaves EmitCount
                            // untouched, so time outside the window is not stored up.
                            if ((emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f) &&
                                (emitterContext.ElapsedTime < (emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime) || 
                                emitterContext.ElapsedTime > (emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime)))
                            {
                                continue;
                            }

                            // EmitCount carries leftover time between frames: with incTime 0.1,
                            // EmitCount 0.05 and a frame time of 0.27, remainTime 0.32 emits three
                            // particles, leaving 0.22, 0.12 and 0.02 after each, and 0.02 is
                            // stored.
                            float remainTime = emitterContext.EmitCount + timeInMilliseconds;

                            while (remainTime >= incTime && layer.ParticlesCount < particleLimit)
                            {
                                remainTime -= incTime;
                                // The time left after this emission is the particle's age at frame
                                // end, taken as a fraction of the frame: 0.22 / 0.27 is about
                                // 0.81, placing it near PrevPosition because it was emitted early
                                // in the frame.
                                float remainTimeInSeconds = remainTime * invTimeInMilliseconds;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], remainTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, keyFrames, &particlePtr[layer.ParticlesCount]);

                                // The new particle is pre-aged by the remaining time. If that
                                // passes a keyframe, it moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame
                                // ends it.
                                bool kept = ProcessLifeTime(&particlePtr[layer.ParticlesCount], keyFrames, remainTime);
                                // Passing 0 re-tests the new keyframe without ageing the particle
                                // a second time.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, keyFrames, &particlePtr[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particlePtr[layer.ParticlesCount], keyFrames, 0);
                                // A particle that ended is not counted, so the next emission
                                // reuses its slot.
                                if (kept)
                                {
                                    ref EmitterContext emitterContext0 = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the pre-age step and Position
                                    // after it, so the child context sees the path covered since
                                    // emission.
                                    emitterContext0.PrevPosition = particlePtr[layer.ParticlesCount].RenderPosition;
                                    // StepParticle advances the particle by remainTime, matching
                                    // the age ProcessLifeTime gave it.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlePtr[layer.ParticlesCount], remainTime);
                                    emitterContext0.Position = particlePtr[layer.ParticlesCount].RenderPosition;

                                    emitterContext0.Direction = particlePtr[layer.ParticlesCount].Direction;
                                    emitterContext0.Color.R = particlePtr[layer.ParticlesCount].ColorR;
                                    emitterContext0.Color.G = particlePtr[layer.ParticlesCount].ColorG;
                                    emitterContext0.Color.B = particlePtr[layer.ParticlesCount].ColorB;
                                    emitterContext0.Color.A = particlePtr[layer.ParticlesCount].ColorA;
                                    emitterContext0.Size.X = particlePtr[layer.ParticlesCount].RenderSizeX;
                                    emitterContext0.Size.Y = particlePtr[layer.ParticlesCount].RenderSizeY;
                                    emitterContext0.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's accumulator starts at remainTime minus the frame
                                    // time, e.g. 0.22 - 0.27 = -0.05, which is negative whenever
                                    // remainTime is below the frame time.
                                    emitterContext0.EmitCount = remainTime - timeInMilliseconds;
                                    emitterContext0.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
                                    emitterContext0.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops the loop early, the modulo drops whole
                            // intervals so no backlog builds up: 0.32 % 0.1 leaves about 0.02.
                            if (remainTime >= incTime)
                            {
                                remainTime %= incTime;
                            }

                            emitterContext.EmitCount = remainTime;
                        }
                    }
                }
            }
        }
        /******************************************************************************/
        #endregion

        #region Method - 更新生命
        /******************************************************************************/

        // 更新生命
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            // KeyFrameIndex points at the keyframe the particle is heading to, since NextKeyFrame
            // increments it; the particle stays in its span while age < StartTimePercent *
            // LifeTime, e.g. 0.5 of LifeTime 2 gives a boundary at 1.0.
            return (*particle).ElapsedTime < ((keyFrames[(*particle).KeyFrameIndex].StartTimePercent) * (*particle).LifeTime);
        }
        /******************************************************************************/
        #endregion

        #region Method - 变换物理支持
        /******************************************************************************/

        // 变换物理支持
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // 缩放重力
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);

            // 缩放风力
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }
        /******************************************************************************/
        #endregion

        #region Method - 步进粒子
        /******************************************************************************/

        // 步进粒子
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // 颜色步进
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            // 宽度步进
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            // 高度步进
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            // 旋转步进
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            // 帧步进
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            //计算加速度
            Vector2D acceleration = Vector2D.Zero;

            //径向加速度
            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
            {
                // Radial acceleration points along the offset from the emission point and
                // tangential acceleration along (y, -x), a quarter turn of it; both are skipped at
                // zero offset, where there is no direction.
                Vector2D direction = new Vector2D();
                Vector2D.Normalize(in (*particle).Position, out direction);
                Vector2D tangential = new Vector2D(direction.Y, -direction.X);

                direction.X *= (*particle).RadialAccel;
                direction.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                acceleration.X = direction.X + tangential.X;
                acceleration.Y = direction.Y + tangential.Y;
            }
            // 重力加速度
            acceleration.X += (*context).Gravity.X;
            acceleration.Y += (*context).Gravity.Y;
            // 磁力加速度、磁力方向(指向磁力点)值修正
            Vector2D magneticPoint;
            // The magnetic term pulls toward MagneticPoint in proportion to the distance from
            // EmitPosition + Position, measured before blending, the Bezier offset and turbulence.
            magneticPoint.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticPoint.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticPoint, out acceleration);
            // 空气阻力加速度
            Vector2D airResistance;
            // Air resistance opposes velocity in proportion to it, so AirResistance 0.5 on a
            // velocity of (4,0) adds (-2,0).
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Velocity is updated before position, so the position step uses this frame's new
            // velocity; wind is then added straight to Position and never becomes velocity, so air
            // resistance does not slow it.
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            //计算方向
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            //风力加速度(不依赖方向值)
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            //计算位置
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // The blend weight grows with the age fraction: at half of LifeTime with
            // BlendAlphaMultiplier 0.4 the weight toward BlendPosition is 0.2.
            float alpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, alpha, out (*particle).RenderPosition);

            // The Bezier offset uses the raw age fraction and is added after the blend, so
            // blending does not pull the offset toward BlendPosition.
            float t = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D offset;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out offset);
            Vector2D.Add(in (*particle).RenderPosition, in offset, out (*particle).RenderPosition);

            //计算湍流
            int x = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            // Turbulence sample coordinates come from the render position shifted by
            // TurbulenceEvolution times the layer clock, so the field drifts over time; the int
            // cast truncates toward zero before the absolute value is taken.
            int y = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;
            // cx and cy count whole map tiles; the next two lines fold the coordinate into one
            // tile and mirror it on odd tiles. With width 100, x = 250 gives tile 2 and column 50,
            // while x = 150 gives tile 1 and column 50 + (99 - 100) = 49.
            int cx = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int cy = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            x = x - cx * physicsEnvironment.TurbulenceMapImageSize.Width + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - ((x - cx * physicsEnvironment.TurbulenceMapImageSize.Width) << 1)) * (cx & 1);
            y = y - cy * physicsEnvironment.TurbulenceMapImageSize.Height + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ((y - cy * physicsEnvironment.TurbulenceMapImageSize.Height) << 1)) * (cy & 1);
            // Turbulence fades in over TurbulenceFadeInTime of particle age and is capped at 1.
            float fadeIn = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            fadeIn = fadeIn > 1f ? 1f : fadeIn;

            byte* balBytes = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;
            // The X sample is read at row y and the Y sample at the vertically flipped row Height
            // - 1 - y of the same byte map.
            Vector2D color = new Vector2D(balBytes[x + (y * physicsEnvironment.TurbulenceMapImageSize.Width)], balBytes[x + (((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - y) * physicsEnvironment.TurbulenceMapImageSize.Width)]);
            // Scaling by 1/127.5 and subtracting 1 maps each byte to a signed value: 0 gives -1
            // and 255 gives 1.
            Vector2D.Multiply(in color, 1f / 127.5f, out color);
            Vector2D.Subtract(in color, 1f, out color);
            Vector2D.Multiply(in color, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out Vector2D balOffset);
            Vector2D.Add(in (*particle).RenderPosition, in balOffset, out (*particle).RenderPosition);

            // The same samples change only the render size, not SizeX/SizeY, and render size is
            // rebuilt from SizeX/SizeY every step, so the effect does not build up across frames.
            float sf = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            (*particle).RenderSizeX += color.X * sf;
            // Render size is floored at zero.
            if ((*particle).RenderSizeX < 0f) (*particle).RenderSizeX = 0f;
            (*particle).RenderSizeY += color.Y * sf;
            if ((*particle).RenderSizeY < 0f) (*particle).RenderSizeY = 0f;
        }
        /******************************************************************************/
        #endregion

        #region Method - 获取下一关键帧
        /******************************************************************************/

        // 获取下一关键帧
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // At the last keyframe the particle either dies or, with loopback, restarts at
            // keyframe 0 with its age reset. A particle with no lifetime dies even with Loopback.
            if ((*particle).KeyFrameIndex >= (keyframes.Length - 1))
            {
                // With fewer than two keyframes there is no span to loop into, so loopback is
                // refused.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }

            // The flags of the keyframe being left decide which attributes change over the span to
            // the next one; a cleared flag sets that delta to 0 and holds the attribute.
            ref KeyFrame2 currKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = currKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;

            float variance;
            float invPeriod;
            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // invPeriod is one over the time left until the next keyframe starts, so each delta
            // reaches its target exactly there: current R 1, target 0, start at 1.0 and age 0.5
            // give invPeriod 2 and DeltaColorR -2.
            invPeriod = 1f / ((nextKeyFrame.StartTimePercent * (*particle).LifeTime) - (*particle).ElapsedTime);

            // Each flagged attribute draws its own variance, so the number of random draws depends
            // on the flags.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float f = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = ((f + nextKeyFrame.ColorVariance.R * variance) - (*particle).ColorR) * invPeriod;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float f = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = ((f + nextKeyFrame.ColorVariance.G * variance) - (*particle).ColorG) * invPeriod;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float f = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = ((f + nextKeyFrame.ColorVariance.B * variance) - (*particle).ColorB) * invPeriod;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float f = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = ((f + nextKeyFrame.ColorVariance.A * variance) - (*particle).ColorA) * invPeriod;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance) - (*particle).SizeX) * invPeriod;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeY = ((nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance) - (*particle).SizeY) * invPeriod;
            }
            else
            {
                (*particle).DeltaSizeY = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance) - (*particle).Rotate) * invPeriod;
            }
            else
            {
                (*particle).DeltaRotate = 0f;
            }

            // This draw happens whether or not the Frame flag is set: with it, FrameSpeed reaches
            // the next keyframe's frame; without it, FrameSpeed is re-rolled from the emitter's
            // base speed and variance.
            variance = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance) - (*particle).Frame) * invPeriod;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            // true means the particle goes on toward the keyframe now at KeyFrameIndex.
            return true;
        }
        /******************************************************************************/
        #endregion
    }
    /**********************************************************************************/
    #endregion
}
