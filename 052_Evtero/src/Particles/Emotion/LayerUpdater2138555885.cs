/*
 * Advances one layer of particles per frame and emits new ones into it, with particle state kept
 * in a raw byte buffer viewed as Particle7848008 structs. Update ages and steps every live
 * particle, moves it on through keyframes or drops it, and copies its position, velocity, color
 * and size into the birth layer's emitter context at the same index, so this layer's particles act
 * as emitters for that layer. It then spawns bursts and timed emissions from this layer's own
 * emitter contexts. InitParticle sets a new particle's starting values, NextKeyFrame gives it
 * per-second deltas toward the next keyframe, and StepParticle applies those deltas along with
 * forces, blending and turbulence.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer Updater
    /// </summary>
    public class LayerUpdater2138555885 : LayerUpdater
    {
        /// <summary>
        /// 获取粒子大小
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// 初始化粒子
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            // new
            Vector2D run = default, distance;
            ref Emitter emit = ref layer.Emitter;
            float factor = 1f;

            // LifeTime
            factor = 1f - random.NextFloat() * 2f;
            // For NextFloat in [0, 1), factor lies in (-1, 1], so each rolled value below is its
            // base plus or minus up to its variance; LifeTime 2 with LifeTimeVariance 0.5 gives a
            // life of 1.5 to 2.5 seconds.
            particle->LifeTime = emit.LifeTime + emit.LifeTimeVariance * factor;
            // The particle starts at index 0 with zero age; each caller runs NextKeyFrame right
            // after, which moves it to keyframe 1 and sets its deltas toward that keyframe.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Offset.
            Vector2D offset = default;
            // The offset runs from the emitter's current position back toward its previous one,
            // scaled by delta as a fraction of the frame: delta 0 puts the particle at Position, 1
            // at PrevPosition, and 0.25 a quarter of the way back, which spreads particles born
            // within one frame along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);

            // EmitPosition
            Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);

            // Position
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out distance);

            // position.X
            run.X = random.NextFloat();
            // (run * 2 - 1) maps the draw onto -1 to 1, so the jitter reaches up to
            // PositionVariance either way; the emitter position is then added relative to origin.
            distance.X += (run.X * 2f - 1f) * emit.PositionVariance.X;
            distance.X += emit.EmitterPosition.X - origin.X;

            // position.Y
            run.Y = random.NextFloat();
            distance.Y += (run.Y * 2f - 1f) * emit.PositionVariance.Y;
            distance.Y += emit.EmitterPosition.Y - origin.Y;

            // renderPosition
            particle->Position.X = transform.A * distance.X + transform.B * distance.Y;
            particle->Position.Y = transform.C * distance.X + transform.D * distance.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            distance.X += emit.DirectionOrigin.X;
            distance.Y += emit.DirectionOrigin.Y;
            if (distance.X != 0 || distance.Y != 0)
            {
                Vector2D.Normalize(in distance, out distance);
            }
            // The unit direction goes through the same transform as the position and is then
            // scaled by the rolled speed, so Direction is a velocity in units per second.
            particle->Direction.X = transform.A * distance.X + transform.B * distance.Y;
            particle->Direction.Y = transform.C * distance.X + transform.D * distance.Y;

            // Speed
            factor = 1f - random.NextFloat() * 2f;
            float scalarSpeed = emit.Speed + emit.SpeedVariance * factor;
            particle->Direction.X *= scalarSpeed;
            particle->Direction.Y *= scalarSpeed;

            // RadialAccel
            factor = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emit.RadialAccel + emit.RadialAccelVariance * factor;

            // TangentialAccel
            factor = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emit.TangentialAccel + emit.TangentialAccelVariance * factor;

            // SpeedInheritance
            particle->Direction.X += emitterContext.Direction.X * emit.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emit.SpeedInheritance;

            // ColorR
            factor = 1f - random.NextFloat() * 2f;
            // Each channel starts from keyframe 0, is blended toward the emitter context's color
            // by ColorInheritance, and is then jittered; R 1, context R 0 and inheritance 0.25
            // give a base of 0.75 before variance. An empty KeyFrames array throws here.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emit.ColorInheritance) + emitterContext.Color.R * emit.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;

            // ColorG
            factor = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emit.ColorInheritance) + emitterContext.Color.G * emit.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;

            // ColorB
            factor = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emit.ColorInheritance) + emitterContext.Color.B * emit.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

            // ColorA
            factor = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emit.ColorInheritance) + emitterContext.Color.A * emit.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

            // SizeX
            factor = 1f - random.NextFloat() * 2f;
            // Size blends by SizeInheritance in the same way; RenderSizeX starts equal to SizeX
            // and only gets turbulence added later, in StepParticle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emit.SizeInheritance) + emitterContext.Size.X * emit.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
            particle->RenderSizeX = particle->SizeX;

            // SizeY
            factor = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emit.SizeInheritance) + emitterContext.Size.Y * emit.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * factor;
            particle->RenderSizeY = particle->SizeY;

            // Rotate
            factor = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * factor;

            // Frame
            factor = 1f - random.NextFloat() * 2f;
            // Frame and FrameSpeed are rolled here, but NextKeyFrame replaces FrameSpeed straight
            // away, either with a speed that reaches the next keyframe's frame or with a fresh
            // roll of the emitter speed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * factor;

            // FrameSpeed
            factor = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emit.FrameSpeed + emit.FrameSpeedVariance * factor;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // New.
            float deltaTimeSeconds = frameTime * 0.001f;
            // frameTime is in milliseconds, so 16 becomes 0.016 s; frameRatio turns leftover emit
            // time into the fraction of this frame that InitParticle uses to place a particle.
            float frameRatio = 1f / deltaTimeSeconds;
            // This total layer age is copied into the physics context below and drives the
            // turbulence drift for every particle this frame.
            layer.ElapsedTime += deltaTimeSeconds;

            // Iterate.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                // The pinned buffer is read as Particle7848008 structs and written up to Capacity
                // entries, so it must hold Capacity particles of ParticleSize bytes each.
                Particle7848008* particles = (Particle7848008*)particlesPtr;
                Layer birthLayer = layer.BirthLayer;
                // A single stack-allocated context is shared by all particles this frame; it holds
                // the layer age plus the gravity and wind that TransformPhysicsParameters scales.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1] { new PhysicsEnvironmentContext { ElapsedTime = layer.ElapsedTime } };
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Particle i drives the birth layer's emitter context i, so the two lists are
                // walked by the same index.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime ages the particle and reports whether it is still before its
                    // next keyframe; only then is the particle stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], deltaTimeSeconds);
                    }
                    else
                    {
                        // At a keyframe boundary, a particle that cannot move on is removed by
                        // copying the last particle into slot i. One that moves on has this
                        // frame's delta taken back off its age, because the retry adds it again in
                        // ProcessLifeTime. Either way i-- makes the loop handle slot i again,
                        // holding either the moved-in particle or the same one against its new
                        // keyframe.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The birth layer's context for this particle is removed at the same
                            // index, along with the particle.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= deltaTimeSeconds;
                        }
                        i--;
                        continue;
                    }

                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    // PrevPosition is shifted before Position is overwritten so the context keeps
                    // this frame's motion; InitParticle reads both to place particles emitted from
                    // the context along that path.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // 发射新颗粒
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // wraps to a huge uint and so falls back to Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }
                // Burst pass: each context spends its pending EmitParticleCount one particle at a
                // time until it reaches zero or the layer is full, and whatever remains stays for
                // later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Burst particles get delta 0, so they start at the context's current
                        // Position and are not stepped this frame.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        // Each new particle gets its own context in the birth layer, with
                        // PrevPosition equal to Position so it starts without motion, a burst of
                        // the birth layer's InitialParticleCount, and an empty emit accumulator.
                        ref EmitterContext currentEmitterContext = ref birthLayer.AddEmitter();
                        currentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        currentEmitterContext.PrevPosition = currentEmitterContext.Position;
                        currentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        currentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        currentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        currentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        currentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        currentEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        currentEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        currentEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        currentEmitterContext.EmitCount = 0f;
                        currentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A roll above EmitProbability sets the age to float.MinValue; adding
                        // frame times never brings that up to zero, so the timed pass below always
                        // skips the context, although its EmitParticleCount is still set above.
                        currentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit.
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle: EmitCount gathers time, and one particle
                // leaves for every full EmissionRate. A value of zero or less turns timed emission
                // off.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float ellapsedTime = (emitterContext.ElapsedTime += deltaTimeSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (ellapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means no end; any other value stops a context from
                        // emitting once its age passes Duration.
                        if (emitterEnvironment.Duration != -1f && ellapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window is a share of the context's LifeTime and is checked only when
                        // it differs from the full 0 to 1 range; LifeTime 2 with percents 0.25 and
                        // 0.5 lets the context emit between 0.5 and 1 second of age.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        // Worked case: EmissionRate 0.01, stored EmitCount 0.004 and a frame of
                        // 0.02 give 0.024, so two particles leave, backdated 0.014 and 0.004
                        // seconds, and 0.004 is stored for the next frame.
                        float deltaEmitTime = emitterContext.EmitCount + deltaTimeSeconds;
                        while (deltaEmitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            deltaEmitTime -= emissionRate;
                            // deltaEmitTime is how long ago within this frame the particle was
                            // born; times frameRatio it becomes the frame fraction that places the
                            // particle back along the emitter's path.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], deltaEmitTime * frameRatio);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its backdated time right away. If
                            // that passes a keyframe, it moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, deltaEmitTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept still sits at index ParticlesCount,
                            // which was not increased, so the next emission overwrites it.
                            if (kept)
                            {
                                ref EmitterContext currentEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before, and Position after, StepParticle
                                // moves the particle for its backdated time, so the new context
                                // sees that motion.
                                currentEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], deltaEmitTime);
                                currentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                currentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                currentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                currentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                currentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                currentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                currentEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                currentEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                currentEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The accumulator starts at deltaEmitTime minus the frame time, so
                                // adding one frame's delta gives back the particle's backdated
                                // age, deltaEmitTime.
                                currentEmitterContext.EmitCount = deltaEmitTime - deltaTimeSeconds;
                                currentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                currentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }
                        // When the layer fills, the loop stops with whole intervals left; the
                        // modulo drops them so they do not come out later as a burst, turning
                        // 0.035 at rate 0.01 into 0.005.
                        if (deltaEmitTime >= emissionRate)
                        {
                            deltaEmitTime %= emissionRate;
                        }
                        emitterContext.EmitCount = deltaEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// 处理颗粒生命周期
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // KeyFrameIndex points at the keyframe the particle is moving toward, so the check
            // uses that keyframe's start time; LifeTime 2 and StartTimePercent 0.5 keep the
            // particle in this stage until it is 1 second old.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// 变换物理参数
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // New.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            // Gravity and wind are both multiplied by the layer scale once per frame here rather
            // than once per particle.
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// 执行颗粒
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // Color.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Each delta is a per-second rate set by NextKeyFrame, so every property changes
            // linearly until the next keyframe.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize restarts from Size on each step, so the turbulence added to it later
            // never builds up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Rotate.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // New.
            Vector2D extraAcceleration = Vector2D.Zero, magneticAcceleration, airResistance, position;
            float renderTime, time;
            Vector2D distance = default;

            // Action force.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // Radial acceleration acts along the particle's offset from its emit point and
                // tangential acceleration along that offset turned a quarter turn, (radial.Y,
                // -radial.X); at the emit point there is no direction, so both are skipped.
                Vector2D radial;
                Vector2D.Normalize(in particle->Position, out radial);
                Vector2D perpendicular = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                perpendicular.X *= particle->TangentialAccel;
                perpendicular.Y *= particle->TangentialAccel;

                extraAcceleration.X = radial.X + perpendicular.X;
                extraAcceleration.Y = radial.Y + perpendicular.Y;
            }

            // 应用重力。
            extraAcceleration.X += context->Gravity.X;
            extraAcceleration.Y += context->Gravity.Y;

            // 应用中心力。
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in extraAcceleration, in magneticAcceleration, out extraAcceleration);

            // 应用空气阻力。
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // Drag points opposite the velocity and is proportional to it.
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in extraAcceleration, in airResistance, out extraAcceleration);

            // 更新速度。
            particle->Direction.X += extraAcceleration.X * timeInSeconds;
            // Velocity is updated before position, so this step's forces already move the particle
            // in this step.
            particle->Direction.Y += extraAcceleration.Y * timeInSeconds;

            // 更新位置。
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // 应用风力。
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly rather than the velocity, so it neither builds up
            // speed nor is slowed by drag.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // 计算渲染坐标。
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 应用最终位置。
            renderTime = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, renderTime, out particle->RenderPosition);
            time = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, time, out position);
            Vector2D.Add(in particle->RenderPosition, in position, out particle->RenderPosition);

            // 混乱。
            {
                // The render position, drifted by TurbulenceEvolution times the layer age, is
                // truncated to whole pixels and made non-negative.
                int turbulenceX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                int turbulenceY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
                turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
                turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;
                // Coordinates past the map wrap with mirroring, since odd tiles flip the remainder
                // to size - 1 - remainder; with width 64, x 70 falls in tile 1 at 6 and is read
                // from column 57.
                int quotientX = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
                int quotientY = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
                int remainderX = turbulenceX - quotientX * physicsEnvironment.TurbulenceMapImageSize.Width;
                int remainderY = turbulenceY - quotientY * physicsEnvironment.TurbulenceMapImageSize.Height;
                remainderX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (remainderX << 1)) * (quotientX & 1);
                remainderY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (remainderY << 1)) * (quotientY & 1);

                // Noise fades in linearly over TurbulenceFadeInTime seconds of particle age and
                // then stays at full strength.
                float factor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                if (factor > 1f)
                {
                    factor = 1f;
                }

                byte* pixel = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();
                Vector2D normalNoise;
                // The map is read as one byte per pixel in rows of Width bytes: X samples (x, y)
                // and Y samples the vertically mirrored row. A byte of 0 scales to 0 and 255 to
                // about 2, and subtracting 1 centres the noise on zero.
                normalNoise.X = pixel[remainderX + remainderY * physicsEnvironment.TurbulenceMapImageSize.Width] * 0.007843138f;
                normalNoise.Y = pixel[remainderX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - remainderY) * physicsEnvironment.TurbulenceMapImageSize.Width] * 0.007843138f;
                Vector2D.Subtract(in normalNoise, 1f, out normalNoise);

                Vector2D noise;
                Vector2D.Multiply(in normalNoise, physicsEnvironment.TurbulenceAffectPosition * factor, out noise);
                Vector2D.Add(in particle->RenderPosition, in noise, out particle->RenderPosition);
                // Size noise goes only into RenderSize and is clamped at 0, so the rendered size
                // never goes negative.
                float affect = physicsEnvironment.TurbulenceAffectSize * factor;
                particle->RenderSizeX += normalNoise.X * affect;
                if (particle->RenderSizeX < 0f)
                {
                    particle->RenderSizeX = 0f;
                }
                particle->RenderSizeY += normalNoise.Y * affect;
                if (particle->RenderSizeY < 0f)
                {
                    particle->RenderSizeY = 0f;
                }
            }
        }

        /// <summary>
        /// 下一个关键帧
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // Check.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // On the last keyframe, a looping emitter restarts the particle at index 0 with
                // age 0, but only with two or more keyframes and a positive LifeTime; otherwise
                // false is returned and the caller ends the particle.
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0f)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
                else
                {
                    return false;
                }
            }

            // New.
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left, not the one being reached, decide which
            // properties animate.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;

            // New.
            ref KeyFrame2 nextKeyFrame = ref keyframes[++particle->KeyFrameIndex];
            // This is the time left until the next keyframe starts. Each delta is the target plus
            // jitter minus the current value, divided by this time, so the value arrives on time;
            // ColorR 0.2 heading to 1.0 with 0.5 s left gives timeInterval 2 and a delta of 1.6
            // per second.
            float nextTimePercent = nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            float timeInterval = 1.0f / nextTimePercent;
            float factor, value;

            // Color.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.R;
                particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * factor - particle->ColorR) * timeInterval;
            }
            else
            {
                // A cleared flag holds the property still until the next keyframe.
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.G;
                particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * factor - particle->ColorG) * timeInterval;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.B;
                particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * factor - particle->ColorB) * timeInterval;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.A;
                particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * factor - particle->ColorA) * timeInterval;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            // Size.
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * factor - particle->SizeX) * timeInterval;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * factor - particle->SizeY) * timeInterval;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            // Rotate.
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                factor = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * factor - particle->Rotate) * timeInterval;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            //Frame
            factor = 1f - random.NextFloat() * 2f;
            // The roll above happens whether or not the flag is set, so each call draws the same
            // number of randoms; without the flag, FrameSpeed is re-rolled from the emitter rather
            // than set to zero, so the frame keeps advancing.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * factor - particle->Frame) * timeInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
            }
            return true;
        }
    }
}
