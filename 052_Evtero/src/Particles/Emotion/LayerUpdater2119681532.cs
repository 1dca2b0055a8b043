/*
 * Advances one layer of 2D particles by a frame and then emits new ones into the same packed
 * buffer. Update ages each live particle, steps its physics while it stays inside its current
 * keyframe, and hands it to NextKeyFrame at each keyframe boundary, where it is removed once
 * NextKeyFrame reports it dead. It then emits burst particles from each emitter context's pending
 * count, followed by rate-based particles. Each new particle is filled by InitParticle and given
 * per-second change rates by NextKeyFrame, in that order. Per-frame gravity and wind are scaled
 * once into a context that every StepParticle call of the frame shares.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119681532 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one packed particle record; Update reinterprets the layer's ParticlesData
        /// bytes as an array of this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);
        /// <summary>
        /// delta is the fraction of the frame, from 0 to 1, by which the particle's birth precedes
        /// the frame's end; it places the emit point between the emitter's current and previous
        /// positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5750856* particle, float delta)
        {
            Vector2D randValue, position;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw r to 1 - 2r, a signed factor used to spread each value around its base;
            // r = 0.25 gives 0.5. Each property takes its own draw in a fixed order, so reordering
            // these steps changes the particles produced from the same seed.
            float randSign = 1 - random.NextFloat() * 2;
            // Example: LifeTime 2 with variance 0.5 and randSign 0.5 gives 2.25 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randSign;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            /*Emit position*/
            Vector2D direction;
            // The emit point is Position + (PrevPosition - Position) * delta: delta 0 is the
            // current position and delta 0.25 is a quarter of the way back toward the previous
            // one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out direction);
            Vector2D.Multiply(in direction, delta, out direction);
            Vector2D.Add(in emitterContext.Position, in direction, out particle->EmitPosition);
            /*off set position*/
            layer.EmitterFunction.Emit(
                random,
                in layer.EmitterFunctionParameters,
                out position);
            randValue.X = random.NextFloat();//发射器水平偏移量
            // Adds a uniform offset of up to ±PositionVariance and moves the point from
            // origin-relative to emitter-relative coordinates.
            position.X += (randValue.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            randValue.Y = random.NextFloat();//发射器垂直偏移量
            position.Y += (randValue.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so Position stays an offset from
            // EmitPosition with no translation.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            // RenderPosition is the absolute point; StepParticle rebuilds it the same way after
            // each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            /*Direction*/
            randSign = 1 - random.NextFloat() * 2;
            // The angle is in degrees; the resulting unit vector is rotated and scaled by the same
            // matrix as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randSign), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            /*Speed*/
            randSign = 1 - random.NextFloat() * 2;
            // Speed scales only the angle-based direction; the emitter's inherited velocity is
            // added afterwards without that scaling.
            float speed = emitter.Speed + emitter.SpeedVariance * randSign;//基础速度
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            randSign = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randSign;//径向势能
            randSign = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randSign;//横向势能
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            /*颜色*/
            randSign = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Linear blend toward the emitter's color: ColorInheritance 0.25 with keyframe R 1 and
            // context R 0 gives 0.75, before the variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randSign;
            randSign = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randSign;
            randSign = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randSign;
            randSign = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randSign;
            /*尺寸*/
            randSign = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randSign;
            // Only the X size is tracked, and its render copy starts equal to it.
            particle->RenderSizeX = particle->SizeX;

            /*旋转 弧度*/
            randSign = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randSign;

            /*帧序列索引*/
            randSign = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randSign;

            /*帧序列切换速度*/
            randSign = 1 - random.NextFloat() * 2;
            // FrameSpeed set here may be replaced when NextKeyFrame runs right after InitParticle.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randSign;
        }
        /// <summary>
        /// frameTime is in milliseconds. Removing particles by swapping in the last one does not
        /// keep their order.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Example: 16 ms gives 0.016 s and a reciprocal of 62.5, used to turn an in-frame age
            // into InitParticle's delta.
            float timeInSeconds = frameTime * 0.001f;
            float reciprocalTimeInSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pins the byte buffer so the particle pointers stay valid for the whole pass,
            // emission included.
            fixed (byte* pbParticles = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)pbParticles;
                // One stack context for the frame, shared by every StepParticle call below.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(
                    in layer.PhysicsEnvironment,
                    in scale,
                    environmentContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time to the particle's age and is true while
                    // it is still before its current keyframe's start.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(
                        in layer.PhysicsEnvironment,
                        environmentContext, particles + i, timeInSeconds);
                    }
                    else//需要进入下一个KeyFrame
                    {
                        // The particle crossed a boundary: either it moves on to the next keyframe
                        // or, when no next keyframe exists, it dies.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        { //结束生命周期
                            // Swap-remove: the last particle fills slot i and the count shrinks.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the age added by ProcessLifeTime, since the i-- below runs
                            // this particle again and adds the frame time once more under its new
                            // keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Revisits slot i, which now holds either the same particle with a new
                        // keyframe or the one swapped in; once the last slot was removed, the loop
                        // condition ends the pass.
                        i--;
                    }
                }
                // Runs once per frame before any Emit call in the two emission loops below.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emtterContexts = layer.EmitterContexts;
                // A negative limit would wrap to a large uint, so Capacity alone then bounds the
                // count.
                uint nMaxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (nMaxParticles > layer.Capacity) { nMaxParticles = layer.Capacity; }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emtterContexts[i];
                    // Burst emission: pending counts are spent until the buffer limit is hit, and
                    // any remainder stays in EmitParticleCount for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < nMaxParticles)
                    {
                        // delta 0 places burst particles at the emitter's current position; they
                        // are not aged this frame.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the interval in seconds between particles; 0 or less
                // turns rate emission off.
                float lossTime = emitterEnvironment.EmissionRate;

                if (lossTime > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emtterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits without a time limit.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped for the default 0 to 1 range. Otherwise,
                            // with LifeTime 4, start 0.25 and end 0.5, a context emits only while
                            // its age is between 1 and 2 seconds, and EmitCount is left unchanged
                            // outside that window.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }
                            // EmitCount carries leftover time between frames. Example: interval
                            // 0.01, carried 0.004 and frame 0.016 give 0.02, which emits two
                            // particles aged 0.01 and 0 and carries 0.
                            float emitTime = emitterContext.EmitCount + timeInSeconds;
                            while (emitTime >= lossTime && layer.ParticlesCount < nMaxParticles)
                            {
                                emitTime -= lossTime;
                                // After the subtraction emitTime is this particle's age within the
                                // frame; the age 0.01 in a 0.016 frame gives delta 0.625.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitTime * reciprocalTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by emitTime so that particles born
                                // earlier in the frame have already moved. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, environmentContext, particles + layer.ParticlesCount, emitTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit stopped the loop; the backlog
                            // is dropped to less than one interval, so 0.035 becomes 0.005.
                            if (emitTime >= lossTime)
                            {
                                emitTime %= lossTime;
                            }
                            // Stored for the next frame, but only when the context emitted or was
                            // eligible this frame.
                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and reports whether it is still before its current keyframe's start,
        /// which is StartTimePercent times LifeTime: percent 0.5 of a 2 s life ends at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales the environment's gravity and wind by the layer scale once per frame, so
        /// StepParticle reads them from the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);//缩放引力向量
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);//缩放风力向量
        }
        /// <summary>
        /// Called after ProcessLifeTime, so ElapsedTime already includes this step when the blend
        /// and curve fractions are computed.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // Properties move linearly at the rates set by NextKeyFrame, so they reach each
            // keyframe's target at its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D gravity = Vector2D.Zero;

            // Skipped at the emit point itself, where the zero offset has no direction to
            // normalize.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // normal is the unit direction from the emit point; tangent is normal turned a
                // quarter turn, so RadialAccel pushes along that line and TangentialAccel pushes
                // across it.
                Vector2D tangent = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                gravity.X = normal.X + tangent.X;
                gravity.Y = normal.Y + tangent.Y;
            }

            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;
            Vector2D magnetic;
            // Pull toward MagneticPoint grows with distance from the particle's absolute position,
            // scaled by MagneticForce.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in gravity, in magnetic, out gravity);
            Vector2D airResistance;
            // Drag opposite the velocity, proportional to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in gravity, in airResistance, out gravity);
            /*速度矢量*/
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;
            /*位置矢量*/
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly rather than adding to velocity, so it does not build
            // up over time.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //尾焰混合点
            float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // Pulls the rendered point toward BlendPosition by the age fraction times
            // BlendAlphaMultiplier; Position itself is left unchanged.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
            //三阶贝塞尔曲线
            float t = particle->ElapsedTime / particle->LifeTime;
            // Adds a cubic Bézier offset sampled at the age fraction; a looping particle's reset
            // age restarts the curve.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out Vector2D bp);
            Vector2D.Add(in particle->RenderPosition, in bp, out particle->RenderPosition);
        }
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // On the last keyframe, a non-looping particle, or one with no lifetime, reports that
            // it is dead. A looping particle restarts from keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than two keyframes there is no next keyframe to move to.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The flags of the keyframe being left decide which properties change on the way to
            // the next one.
            ref KeyFrame2 keyFrame0 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyFrame0.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyFrame1 = ref keyframes[particle->KeyFrameIndex];
            // Time left until the next keyframe starts. Example: LifeTime 2, next StartTimePercent
            // 0.5 and age 0 give 1 second, so ColorR going from 1 to 0 gets a rate of -1 per
            // second.
            float reciprocalLifeTime = 1f / (keyFrame1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);//倒数
            float randSign;
            // Each target is the next keyframe's value plus its variance times a fresh draw;
            // properties whose flag is clear get a rate of 0 and hold their value.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                float pao = keyFrame1.Color.R;
                particle->DeltaColorR = (pao + keyFrame1.ColorVariance.R * randSign - particle->ColorR) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                float pao = keyFrame1.Color.G;
                particle->DeltaColorG = (pao + keyFrame1.ColorVariance.G * randSign - particle->ColorG) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                float pao = keyFrame1.Color.B;
                particle->DeltaColorB = (pao + keyFrame1.ColorVariance.B * randSign - particle->ColorB) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                float pao = keyFrame1.Color.A;
                particle->DeltaColorA = (pao + keyFrame1.ColorVariance.A * randSign - particle->ColorA) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyFrame1.Size.X + keyFrame1.SizeVariance.X * randSign - particle->SizeX) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randSign = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (keyFrame1.Rotate + keyFrame1.RotateVariance * randSign - particle->Rotate) * reciprocalLifeTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // Drawn before the flag check so that both branches use it and one draw is spent
            // either way.
            randSign = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame1.Frame + keyFrame1.FrameVariance * randSign - particle->Frame) * reciprocalLifeTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randSign;
            }
            // True means the particle has a next keyframe to move toward and stays alive.
            return true;
        }
    }
}
