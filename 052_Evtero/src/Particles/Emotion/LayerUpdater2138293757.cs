/*
 * Advances one particle layer per frame over a raw byte buffer read as back-to-back particle
 * records. Update ages every live particle, steps its physics while it is between keyframes, and
 * advances or removes it at keyframe boundaries. It then copies each particle's state into the
 * birth layer's emitter context at the same index, so each particle drives one child emitter. New
 * particles come first from each emitter context's pending burst count, then one per fixed
 * interval of accumulated time, capped at the smaller of the layer's particle limit and capacity.
 * Every spawn runs InitParticle, then NextKeyFrame to set per-second rates toward the next
 * keyframe, then AddEmitter on the birth layer.
 */
using System;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
#pragma warning disable 0162
    public class LayerUpdater2138293757 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update casts the pinned ParticlesData to
        /// Particle7585864*, so the buffer layout must match this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);
        /// <summary>
        /// Fills a fresh particle slot from the emitter, keyframe 0 and the spawning emitter
        /// context, drawing random numbers in a fixed order, so reordering the draws changes every
        /// result for a given seed. Jittered values are base plus variance times 1 - 2r: a draw r
        /// of 0 gives base + variance, and r near 1 gives nearly base - variance. Per-second rates
        /// toward later keyframes are not set here; callers follow with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, 
            in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            // 获取 Emitter。
            ref Emitter emitter = ref layer.Emitter;
            // 获取初始 KeyFrame。
            ref KeyFrame2 keyFrame = ref layer.KeyFrames[0];
            // 变量初始化开始
            Single temp;
            // temp2 is reused in turn for the emit-position offset, the two position jitter draws,
            // the angle and the speed.
            Vector2D temp2;
            Vector2D v, rot;
            v.X = 0f;
            v.Y = 0f;
            // [LifeTime]
            temp = 1.0f - random.NextFloat() * 2;
            // Example: LifeTime 2 with LifeTimeVariance 0.5 gives a lifetime between 1.5 and 2.5
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            // [KeyFrameIndex]
            particle->KeyFrameIndex = 0;
            // [ElapsedTime]
            particle->ElapsedTime = 0.0f;
            // [EmitPosition] 加上 emitterContext.Position 和 emitterContext.PrevPosition 的位置变化的衍生位置。
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp2);
            // temp2 is PrevPosition minus Position scaled by delta, the share of the frame the
            // particle was spawned early; delta 0.25 puts EmitPosition a quarter of the way back
            // toward PrevPosition, and delta 0 keeps it at Position.
            Vector2D.Multiply(in temp2, delta, out temp2);
            Vector2D.Add(in emitterContext.Position, in temp2, out particle->EmitPosition);
            // [Position]
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out rot);
            // rot holds the offset chosen by the layer's emitter shape function; each axis then
            // gets a jitter of up to plus or minus PositionVariance and the emitter position
            // measured from origin.
            temp2.X = random.NextFloat();
            rot.X += (temp2.X * 2 - 1) * emitter.PositionVariance.X;
            rot.X += emitter.EmitterPosition.X - origin.X;
            temp2.Y = random.NextFloat();
            rot.Y += (temp2.Y * 2 - 1) * emitter.PositionVariance.Y;
            rot.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 linear part of transform is applied, so Position stays an offset from
            // EmitPosition that is rotated and scaled but not translated.
            particle->Position.X = transform.A * rot.X + transform.B * rot.Y;
            particle->Position.Y = transform.C * rot.X + transform.D * rot.Y;
            // [RenderPosition]
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // [Direction]
            // temp2 充当 角度
            temp = 1.0f - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees; the unit vector from CosSin goes through the
            // same 2x2 transform as the position, so its length picks up the transform's scale
            // before Speed multiplies it.
            temp2.X = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp);
            MathHelper.CosSin(temp2.X, out v.X, out v.Y);
            particle->Direction.X = transform.A * v.X + transform.B * v.Y;
            particle->Direction.Y = transform.C * v.X + transform.D * v.Y;
            // [Direction] * Speed
            temp = 1.0f - random.NextFloat() * 2;
            temp2.X = emitter.Speed + emitter.SpeedVariance * temp;
            // After Speed scales it, Direction is a velocity per second, since StepParticle moves
            // Position by Direction times the step time.
            particle->Direction.X *= temp2.X;
            particle->Direction.Y *= temp2.X;
            // [RadialAccel]
            temp = 1.0f - random.NextFloat() * 2;
            // The radial and tangential accelerations are kept per particle and applied in every
            // StepParticle along and across the particle's offset from its emit point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;
            // [TangentialAccel]
            temp = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;
            // [Direction] 添加 emitterContext.Direction * emitter.SpeedInheritance 的速度影响。
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Inherited velocity is added after the transform, so the emitter context's Direction
            // is used as given.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // [PColorX] Map。
            temp = 1.0f - random.NextFloat() * 2;
            // Each color channel blends keyframe 0 with the emitter context by ColorInheritance
            // and then adds jitter; keyframe R 1.0, context R 0.2 and inheritance 0.5 give 0.6
            // before jitter. Inheritance 0 ignores the context and 1 ignores the keyframe color.
            particle->ColorR = keyFrame.Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += keyFrame.ColorVariance.R * temp;
            // [PColorY]
            temp = 1.0f - random.NextFloat() * 2;
            particle->ColorG = keyFrame.Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += keyFrame.ColorVariance.G * temp;
            // [PColorZ]
            temp = 1.0f - random.NextFloat() * 2;
            particle->ColorB = keyFrame.Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += keyFrame.ColorVariance.B * temp;
            // [PColorW]
            temp = 1.0f - random.NextFloat() * 2;
            particle->ColorA = keyFrame.Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += keyFrame.ColorVariance.A * temp;
            // [SizeX] Map。
            temp = 1.0f - random.NextFloat() * 2;
            // Size uses the same blend with SizeInheritance; RenderSizeX starts equal to SizeX
            // because StepParticle rebuilds the render size from SizeX on every step.
            particle->SizeX = keyFrame.Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += keyFrame.SizeVariance.X * temp;
            particle->RenderSizeX = particle->SizeX;
            // [SizeY]
            temp = 1.0f - random.NextFloat() * 2;
            particle->SizeY = keyFrame.Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += keyFrame.SizeVariance.Y * temp;
            particle->RenderSizeY = particle->SizeY;
            // [Frame]
            temp = 1.0f - random.NextFloat() * 2;
            particle->Frame = keyFrame.Frame + keyFrame.FrameVariance * temp;
            // [FrameSpeed]
            temp = 1.0f - random.NextFloat() * 2;
            // This FrameSpeed is only a starting value; NextKeyFrame, which callers run right
            // after, replaces it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }
        /// <summary>
        /// frameTime is taken in milliseconds and converted to seconds. Live particles are
        /// processed in place, and one that ends is removed by moving the last particle into its
        /// slot. Spawns write at index ParticlesCount and are counted only once kept, so a dropped
        /// spawn's slot is simply overwritten by the next.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // 获取帧数据。
            float timeInSeconds = frameTime * 0.001f;
            // fps only turns a spawn's leftover time into a share of this frame for InitParticle;
            // a 16 ms frame gives fps 62.5.
            float fps = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // 变量初始化。
            Particle7585864* particles;
            // One stack context carries the scaled gravity and wind plus the layer's age to every
            // StepParticle of this call.
            PhysicsEnvironmentContext* physicsContext =
                stackalloc PhysicsEnvironmentContext[1];
            physicsContext->ElapsedTime = layer.ElapsedTime;
            EmitterContext[] emitterContexts;
            UInt32 particleLimit;
            float emitRate;
            ref EmitterEnvironment emitterEnvironment =
                ref layer.EmitterEnvironment;
            // 固定 particleData。
            fixed (Byte* numPtr = layer.ParticlesData)
            {
                // 获取开始地址。
                particles = (Particle7585864*)numPtr;
                // 获取 emitterContexts。
                Layer birthLayer = layer.BirthLayer;
                // 变换物理参数。
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                // particleIndex is declared outside the loop because the body decrements it to
                // revisit a slot.
                int particleIndex;
                for (particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // ProcessLifeTime adds the frame time to the particle's age even when it
                    // returns false; the else branch accounts for that.
                    if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext,
                            particles + particleIndex, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + particleIndex))
                        {
                            // Particle i is paired with birthLayer.EmitterContexts[i], as the
                            // write-back below shows, so its child emitter is removed together
                            // with it before the last particle is copied into slot i.
                            birthLayer.RemoveEmitter(particleIndex);
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time ProcessLifeTime just added, because the repeated
                            // pass over this slot adds it again and compares it with the new
                            // keyframe's start time.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }
                        // The slot is checked again: it now holds either the particle moved in
                        // from the end or the same particle aiming at its next keyframe. If the
                        // removed particle was the last one, the loop ends because the index now
                        // equals the count.
                        particleIndex--;
                        continue;
                    }
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[particleIndex];
                    // The old position is kept so the child emitter can place its spawns between
                    // the previous and current positions.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[particleIndex].RenderPosition;
                    emitterContext.Direction = particles[particleIndex].Direction;
                    emitterContext.Color.R = particles[particleIndex].ColorR;
                    emitterContext.Color.G = particles[particleIndex].ColorG;
                    emitterContext.Color.B = particles[particleIndex].ColorB;
                    emitterContext.Color.A = particles[particleIndex].ColorA;
                    emitterContext.Size.X = particles[particleIndex].RenderSizeX;
                    emitterContext.Size.Y = particles[particleIndex].RenderSizeY;
                }
                // Prepare runs once, before any spawn of this frame calls Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                emitterContexts = layer.EmitterContexts;
                // Example: a ParticleLimit of 500 with a capacity of 300 allows 300 particles.
                particleLimit = (UInt32)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                    // Burst spawns spend each context's pending EmitParticleCount; when the limit
                    // is hit, the remainder stays pending for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        // Sets the per-second rates toward the next keyframe before the particle's
                        // state is copied into its child emitter.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // AddEmitter 可能会改变 layer.EmitterContexts，所以希望写回的话要重新取数组。
                        ref EmitterContext newContext = ref birthLayer.AddEmitter();
                        newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newContext.PrevPosition = newContext.Position;
                        newContext.Direction = particles[layer.ParticlesCount].Direction;
                        newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        // The child emitter starts with the birth layer's own burst count, no
                        // accumulated time, and the particle's lifetime, which scales its emit
                        // window.
                        newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newContext.EmitCount = 0.0f;
                        newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // This roll only decides whether the child may emit on an interval; its
                        // burst count set above is spent either way, since the burst loop does not
                        // check ElapsedTime.
                        newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                // EmissionRate acts as seconds between spawns: time builds up in EmitCount and one
                // particle spawns per emitRate seconds. A value of 0 or less turns interval
                // emission off.
                emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0.0f)
                {
                    // 遍历所有发射器
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        // 获取发射器并且计算发射时间。
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        float newElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (newElapsedTime < 0) continue;
                        // A Duration of -1 means no end; otherwise the emitter stops once its own
                        // age passes Duration seconds.
                        if (emitterEnvironment.Duration == -1.0f || newElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The default window of 0 to 1 skips this check; otherwise emission is
                            // limited to part of the context's lifetime, so 0.2 to 0.5 of a 2 s
                            // lifetime allows 0.4 s to 1.0 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            // Example: EmitCount 0.004, a 0.016 s frame and emitRate 0.005 give
                            // 0.02, so four particles spawn with leftovers 0.015, 0.010, 0.005 and
                            // 0.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;
                                // Leftover time times fps is the share of the frame since the
                                // spawn moment; 0.008 of a 0.016 s frame gives 0.5, putting the
                                // emit point halfway back toward the context's previous position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * fps);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The particle is advanced by its leftover time so staggered
                                // spawns do not bunch up. If that passes a keyframe, it moves on
                                // to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                // With zero added time, each later ProcessLifeTime only rechecks
                                // the age against the newly targeted keyframe.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // AddEmitter 可能会改变 layer.EmitterContexts，所以希望写回的话要重新取数组。
                                    ref EmitterContext newContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step, so the
                                    // child's first interpolation spans this particle's movement
                                    // during its leftover time.
                                    newContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                    newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // One frame is subtracted so that a next frame of the same
                                    // length brings the child's count to exactly the particle's
                                    // leftover age; a leftover of 0.005 in a 0.016 s frame stores
                                    // -0.011.
                                    newContext.EmitCount = emitCount - timeInSeconds;
                                    newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // This holds only when the particle limit stopped the loop; the modulo
                            // drops the backlog, so 0.037 with emitRate 0.01 becomes 0.007.
                            if (emitCount >= emitRate)
                            {
                                emitCount %= emitRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ages a particle and reports whether it is still before the start of the keyframe its
        /// KeyFrameIndex targets, that start being StartTimePercent times LifeTime; 0.5 of a 2 s
        /// lifetime ends the span at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales gravity and wind once per update, so every particle in the frame uses the same
        /// values; magnetic, drag and turbulence settings stay unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Integrates one particle over timeInSeconds: linear rates for color, size and frame, then
        /// velocity from the summed accelerations, then position from the new velocity.
        /// RenderPosition is rebuilt from EmitPosition plus Position on each call before the blend,
        /// curve and turbulence offsets are added, so those offsets never feed back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext * context, Particle7585864* particle, float timeInSeconds)
        {
            // 颜色插值
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // SizeX 插值
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size restarts from the integrated size on every step; only turbulence
            // adds to it.
            particle->RenderSizeX = particle->SizeX;
            // SizeY 插值
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            // Frame 插值
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // 计算 temp = Gravity + (RadialAccel * 法线 + TangentialAccel * 切线) + (MagneticForce * 磁场方向) +
            // (-AirResistance * 速度方向)
            Vector2D temp = Vector2D.Zero;
            // 非零则计算 radial * 法线 + tangent * 切线
            if (particle->Position.X != .0f || particle->Position.Y != .0f)
            {
                // The offset from the emit point gives the radial direction; the check above
                // avoids normalizing a zero vector.
                Vector2D normal;
                Vector2D.Normalize(in particle->Position, out normal);
                // tangent is the normal turned a quarter turn, so TangentialAccel pushes at right
                // angles to the offset.
                var tangent = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                temp.X = normal.X + tangent.X;
                temp.Y = normal.Y + tangent.Y;
            }
            // 加上重力
            temp.X += context->Gravity.X;
            temp.Y += context->Gravity.Y;
            // 加上磁力
            Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out Vector2D temp2);
            // The magnetic term points from the particle's unblended position toward MagneticPoint
            // and grows linearly with distance.
            Vector2D.Subtract(in temp2, in particle->Position, out temp2);
            temp2.X *= physicsEnvironment.MagneticForce;
            temp2.Y *= physicsEnvironment.MagneticForce;
            Vector2D.Add(in temp, in temp2, out temp);
            // 让 temp2 不再为原值
            temp2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // Drag opposes the current velocity in proportion to it.
            temp2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in temp, in temp2, out temp);
            // 计算 direction = direction + temp * timeInSeconds
            particle->Direction.X += temp.X * timeInSeconds;
            // Velocity is updated before position, so the move below already uses the new
            // velocity.
            particle->Direction.Y += temp.Y * timeInSeconds;
            // 进行位移
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // 进行风力影响
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind shifts the position directly and does not build up in Direction.
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // 计算渲染位置
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // 进行位置混合影响
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // alpha is the particle's age fraction times BlendAlphaMultiplier, so the render
            // position is pulled toward BlendPosition as the particle ages.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
            // 进行贝瑟尔曲线影响
            Single t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out Vector2D temp3);
            Vector2D.Add(in particle->RenderPosition, in temp3, out particle->RenderPosition);
            // 进行湍流场影响
            // 取湍流场巡视坐标点
            Int32 turbulenceX = (Int32)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The sample point drifts by TurbulenceEvolution times the layer's age, so the field
            // moves over time even under a still particle.
            Int32 turbulenceY = (Int32)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Taking absolute values mirrors the map across zero.
            turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
            turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;
            Int32 divisionX = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
            Int32 divisionY = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
            // 重新获取坐标
            turbulenceX = turbulenceX - divisionX * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbulenceY = turbulenceY - divisionY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored so the map repeats without seams: with width 64, x 70 gives
            // tile 1 and remainder 6, mirrored to 57.
            turbulenceX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceX << 1)) * (divisionX & 1);
            turbulenceY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceY << 1)) * (divisionY & 1);
            // 计算渐入占比
            Single fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            // fadeIn ramps from 0 to 1 over TurbulenceFadeInTime seconds of the particle's age.
            if (fadeIn > 1.0f)
            {
                fadeIn = 1.0f;
            }
            // 取数据。
            Byte* ptr = (Byte*)physicsEnvironment.TurbulenceMapImage;
            // The map is read as one byte per pixel with Width bytes per row; X comes from row y,
            // and Y from the vertically mirrored row in the same column.
            temp.X = (ptr + turbulenceX)[turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width];
            temp.Y = (ptr + turbulenceX)[((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY) *physicsEnvironment.TurbulenceMapImageSize.Width)];
            // 计算值。
            Vector2D.Multiply(in temp, 1.0f / 255.0f * 2.0f, out temp);
            Vector2D.Subtract(in temp, 1.0f, out temp);
            // 乘以渐入占比和影响位置值。
            Vector2D.Multiply(in temp, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out temp2);
            // 加上累计位置差。
            Vector2D.Add(in particle->RenderPosition, in temp2, out particle->RenderPosition);
            // 计算尺寸乘以渐入占比和影响尺寸值。
            Single fadeInSize = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            // The render size is clamped at zero so turbulence cannot make it negative.
            particle->RenderSizeX += temp.X * fadeInSize;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
            particle->RenderSizeY += temp.Y * fadeInSize;
            if (particle->RenderSizeY < 0.0f)
            {
                particle->RenderSizeY = 0.0f;
            }
        }
        /// <summary>
        /// Starts the span toward the next keyframe: it reads UpdateFlags from the keyframe being
        /// left, moves KeyFrameIndex forward, and sets per-second rates so each flagged value
        /// reaches a jittered target exactly at the next keyframe's start time. It returns false
        /// only when the particle has to be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last key frame, a non-looping particle, or one with no lifetime, ends. A
            // looping one restarts from key frame 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                // After a loop restart in Update's main loop, the frame time is then subtracted
                // and added back, which leaves the age at zero.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrame.UpdateFlags;
            // After the increment, prevFrame is the keyframe now targeted, not the one being left.
            particle->KeyFrameIndex++;
            Single invDeltaTime, temp, temp2, temp3, temp4, temp5, temp6;
            ref KeyFrame2 prevFrame = ref keyframes[particle->KeyFrameIndex];
            // invDeltaTime is one over the time left until the target's start; a target at 0.5 of
            // a 2 s lifetime with age 0.5 leaves 0.5 s and gives 2.
            invDeltaTime = 1.0f / (prevFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                temp = prevFrame.Color.R;
                // Example: ColorR 0.2 heading for 1.0 with invDeltaTime 2 gives 1.6 per second,
                // which reaches 1.0 after 0.5 s.
                particle->DeltaColorR = (temp + prevFrame.ColorVariance.R * temp2 - particle->ColorR) * invDeltaTime;
            }
            else
            {
                // A clear flag holds the value constant over this span.
                particle->DeltaColorR = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                temp3 = prevFrame.Color.G;
                particle->DeltaColorG = (temp3 + prevFrame.ColorVariance.G * temp2 - particle->ColorG) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                temp4 = prevFrame.Color.B;
                particle->DeltaColorB = (temp4 + prevFrame.ColorVariance.B * temp2 - particle->ColorB) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                temp5 = prevFrame.Color.A;
                particle->DeltaColorA = (temp5 + prevFrame.ColorVariance.A * temp2 - particle->ColorA) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (prevFrame.Size.X + prevFrame.SizeVariance.X * temp2 - particle->SizeX) *
                                       invDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                temp2 = 1 - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (prevFrame.Size.Y + prevFrame.SizeVariance.Y * temp2 - particle->SizeY) *
                                       invDeltaTime;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }
            // This draw is made on both branches, so the amount of the random sequence used does
            // not depend on the Frame flag.
            temp2 = 1 - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (prevFrame.Frame + prevFrame.FrameVariance * temp2 - particle->Frame) *
                                       invDeltaTime;
            }
            else
            {
                // Without the Frame flag, the speed is rolled again from the emitter settings
                // rather than aimed at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp2;
            }
            return true;
        }
    }
#pragma warning restore 0162
}
