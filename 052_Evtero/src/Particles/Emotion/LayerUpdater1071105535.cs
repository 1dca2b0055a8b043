/*
 * Simulates one particle layer whose particles live as fixed-size records in a byte buffer and
 * also act as emitters for linked layers. Each Update call first ages live particles and moves
 * each one to its next keyframe or retires it. It then creates new particles from the layer's
 * emitter contexts, first as an initial burst and then at a time-based rate. InitParticle seeds a
 * particle from keyframe 0 and the emitter settings, NextKeyFrame sets per-second deltas toward
 * the following keyframe, and StepParticle integrates those deltas plus physics and turbulence.
 * Particle slot i is copied into BirthLayer.EmitterContexts[i] each frame, and a dying particle
 * seeds a new context in DeathLayer.
 */
using System;
using Evtero;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1071105535 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as consecutive records of this size, so this is
        /// the byte stride of one particle slot.
        /// </summary>
        public unsafe override int ParticleSize
        {
            get
            {
                return sizeof(Particle14139464);
            }
        }

        #region InitParticle

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            var distortionSource = new Vector2D();
            Vector2D emitPosition;
            ref Emitter emitter = ref layer.Emitter;
            // Each variance draw turns a NextFloat result r into 1 - 2r, so r = 0 gives +1 and r =
            // 0.5 gives 0; the value then scales a ±Variance setting. Draws happen in a fixed
            // order, so adding, removing or reordering one changes every later value for the same
            // seed.
            float variance = 1.0f - random.NextFloat() * 2;

            // Life time
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Position
            var deltaPosition = new Vector2D();
            // delta picks a point between the context's current and previous positions:
            // EmitPosition = Position + (PrevPosition - Position) * delta, so 0 is the current
            // position and 1 the previous one. Example: Position (10,0), PrevPosition (0,0) and
            // delta 0.6 give EmitPosition (4,0).
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(deltaPosition, delta, out deltaPosition);
            Vector2D.Add(emitterContext.Position, deltaPosition, out particle->EmitPosition);

            // The emitter function gives a local offset; position jitter and the emitter offset
            // relative to origin are added to it before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            // The two jitter draws are kept in distortionSource and reused below to pick the color
            // mask pixel, so a particle's mask color follows where it landed within
            // PositionVariance.
            distortionSource.X = random.NextFloat();
            emitPosition.X += (distortionSource.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            distortionSource.Y = random.NextFloat();
            emitPosition.Y += (distortionSource.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, so Position is a rotated and scaled
            // offset from EmitPosition; all translation comes from EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition is rebuilt as EmitPosition + Position here and again in StepParticle.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction with parent random transform
            variance = 1.0f - random.NextFloat() * 2;
            // The angle is in degrees before conversion; the vector built from CosSin's two
            // outputs goes through the same 2x2 transform as the position, so the direction
            // follows the transform's rotation.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out var sina, out var cosa);

            particle->Direction.X = transform.A * sina + transform.B * cosa;
            particle->Direction.Y = transform.C * sina + transform.D * cosa;

            // Speed
            variance = 1.0f - random.NextFloat() * 2;
            float emitSpeed = emitter.Speed + emitter.SpeedVariance * variance;
            // Direction holds a velocity, not a unit vector: it is scaled by speed here and
            // changed by acceleration in StepParticle.
            particle->Direction.X *= emitSpeed;
            particle->Direction.Y *= emitSpeed;

            // Radial acceleration
            variance = 1.0f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            // Tangential acceleration
            variance = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Speed inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color mask
            int maskX = (int)(distortionSource.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(distortionSource.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as row-major 32-bit ARGB pixels, so the pixel offset is x + y *
            // width.
            uint* maskData = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            maskData += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color maskColor;
            maskColor.Argb = *maskData;

            ColorF maskColorF;
            // Channels are scaled from 0..255 to 0..1, so 255 keeps the keyframe color and 0
            // clears it.
            maskColorF.R = maskColor.R * (1f / 255f);
            maskColorF.G = maskColor.G * (1f / 255f);
            maskColorF.B = maskColor.B * (1f / 255f);
            maskColorF.A = maskColor.A * (1f / 255f);

            // Color R
            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is stored so NextKeyFrame can apply it to every later keyframe
            // target as well.
            particle->ColorMaskR = maskColorF.R;
            // Each channel starts from keyframe 0, is multiplied by its mask factor, blended with
            // the context color by ColorInheritance (0 keeps its own, 1 takes the parent's), then
            // offset by variance. Example: keyframe R 1.0, mask 0.5, inheritance 0.25, parent R
            // 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before variance.
            particle->ColorR *= maskColorF.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            // Color G
            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            // Color B
            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            // Color A
            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Size
            variance = 1.0f - random.NextFloat() * 2;
            // Size uses the same inherit-then-vary steps as color, without a mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // StepParticle recomputes RenderSizeX from SizeX each step and then adds turbulence on
            // top.
            particle->RenderSizeX = particle->SizeX;

            // Spin angle
            variance = 1.0f - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            // Frame
            variance = 1.0f - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            // Frame speed
            variance = 1.0f - random.NextFloat() * 2;
            // This base frame speed is replaced right after emission when NextKeyFrame runs,
            // either by a speed that reaches the next keyframe's Frame or by a fresh draw of the
            // same emitter setting.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        #endregion

        #region Update

        /// <summary>
        /// frameTime is in milliseconds. Live particles are advanced first and new ones emitted
        /// afterwards, so particles created this frame are never stepped by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Example: frameTime 16 gives 0.016 s and frequency 62.5, the factor that turns
            // leftover seconds into a fraction of this frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float frequency = 1f / timeInSeconds;

            // Layer age accumulates across frames and drives turbulence evolution through
            // environmentContext.
            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned for the whole update so particlesArray remains valid while
            // particles are read and written by pointer.
            fixed (byte* data = layer.ParticlesData)
            {
                var particlesArray = (Particle14139464*)data;
                Layer layerA = layer.BirthLayer;
                Layer layerB = layer.DeathLayer;

                // One context holds this frame's scaled gravity and wind plus the layer age,
                // shared by every StepParticle call below.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];

                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame step and returns false once the particle
                    // reaches its target keyframe's start time; the particle then moves on to the
                    // next keyframe or dies.
                    if (!ProcessLifeTime(particlesArray + i, layer.KeyFrames, timeInSeconds))
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesArray + i))
                        {
                            // The particle is dead: its birth-layer context is removed, a
                            // death-layer context is seeded from its last state, and the last
                            // particle is moved into slot i to keep the array packed.
                            layerA.RemoveEmitter(i);
                            ref EmitterContext splitContextB = ref layerB.AddEmitter();
                            splitContextB.Position = particlesArray[i].RenderPosition;
                            splitContextB.PrevPosition = splitContextB.Position;
                            splitContextB.Direction = particlesArray[i].Direction;
                            splitContextB.Color.R = particlesArray[i].ColorR;
                            splitContextB.Color.G = particlesArray[i].ColorG;
                            splitContextB.Color.B = particlesArray[i].ColorB;
                            splitContextB.Color.A = particlesArray[i].ColorA;
                            splitContextB.Size.X = particlesArray[i].RenderSizeX;
                            // The new context starts with the death layer's initial burst count
                            // and an empty emit accumulator.
                            splitContextB.EmitParticleCount = layerB.EmitterEnvironment.InitialParticleCount;
                            splitContextB.EmitCount = 0;
                            splitContextB.LifeTime = particlesArray[i].LifeTime;
                            // float.MinValue stays negative however much frame time is added,
                            // which is what the rate loop's negative-age check relies on.
                            splitContextB.ElapsedTime = random.NextFloat() <= layerB.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // Example: with 5 particles and i = 1, the count drops to 4 and the
                            // particle in slot 4 is copied into slot 1.
                            layer.ParticlesCount--;
                            particlesArray[i] = particlesArray[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the retry of
                            // this slot adds it again.
                            particlesArray[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is processed again: after a death it holds the swapped-in
                        // particle, after a keyframe change the same particle against its new
                        // target. Example: age 0.9, step 0.2, target at 1.0: age 1.1 fails,
                        // NextKeyFrame advances, age returns to 0.9 and the retry ages it to 1.1
                        // against the next target.
                        i--;
                        continue;
                    }

                    StepParticle(layer.PhysicsEnvironment, environmentContext, particlesArray + i, timeInSeconds);

                    // The old Position is kept as PrevPosition before overwriting, so InitParticle
                    // can place the birth layer's emissions between last and current position.
                    ref EmitterContext globalEmitterContext = ref layerA.EmitterContexts[i];
                    globalEmitterContext.PrevPosition = globalEmitterContext.Position;
                    globalEmitterContext.Position = particlesArray[i].RenderPosition;
                    globalEmitterContext.Direction = particlesArray[i].Direction;
                    globalEmitterContext.Color.R = particlesArray[i].ColorR;
                    globalEmitterContext.Color.G = particlesArray[i].ColorG;
                    globalEmitterContext.Color.B = particlesArray[i].ColorB;
                    globalEmitterContext.Color.A = particlesArray[i].ColorA;
                    globalEmitterContext.Size.X = particlesArray[i].RenderSizeX;
                }

                // Particle emit function initialize
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps the slot at particlesArray + ParticlesCount inside
                // the buffer.
                uint particleCountLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleCountLimit > layer.Capacity)
                {
                    particleCountLimit = layer.Capacity;
                }

                // Initialize new particles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Initial burst: each context emits its EmitParticleCount at its current
                    // position (delta 0). If the limit stops the loop, the remaining count stays
                    // on the context for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleCountLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particlesArray + layer.ParticlesCount, 0f);
                        // Sets the rates toward keyframe 1; the particle is counted whatever
                        // NextKeyFrame returns.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesArray + layer.ParticlesCount);

                        // Each new particle also gets a birth-layer context filled from its
                        // initial state.
                        ref EmitterContext newEmitterContext = ref layerA.AddEmitter();
                        newEmitterContext.Position = particlesArray[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particlesArray[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particlesArray[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particlesArray[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particlesArray[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particlesArray[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particlesArray[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.EmitParticleCount = layerA.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particlesArray[layer.ParticlesCount].LifeTime;
                        newEmitterContext.ElapsedTime = random.NextFloat() <= layerA.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit count case
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is compared with accumulated seconds, so it acts as the time
                // between emissions; 0 or less turns rate emission off.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // The context's ElapsedTime is its own age, separate from any particle
                        // age.
                        float elapsedTimeSec = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeSec < 0)
                        {
                            continue;
                        }
                        // Duration -1 means no time limit; otherwise a context stops emitting once
                        // older than Duration seconds.
                        if (emitterEnvironment.Duration != -1f && elapsedTimeSec > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // Emission window as fractions of the context's LifeTime; the check is
                        // skipped for the full 0..1 range. Example: LifeTime 2, start 0.25 and end
                        // 0.5 limit emission to ages 0.5 to 1.0 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries leftover seconds between frames. Example: rate 0.1,
                        // EmitCount 0.08, step 0.05 give 0.13, so one particle is emitted with
                        // 0.03 s left, and InitParticle gets delta 0.03 * 20 = 0.6, placing it 60%
                        // of the way back toward PrevPosition.
                        float targetEmitCount = emitterContext.EmitCount + timeInSeconds;
                        while (targetEmitCount >= emissionRate && layer.ParticlesCount < particleCountLimit)
                        {
                            targetEmitCount -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, particlesArray + layer.ParticlesCount, targetEmitCount * frequency);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesArray + layer.ParticlesCount);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particlesArray + layer.ParticlesCount, layer.KeyFrames, targetEmitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesArray + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlesArray + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext newEmitterContext = ref layerA.AddEmitter();
                                // PrevPosition is taken before the leftover step and Position
                                // after it, so the new context's movement this frame covers only
                                // the leftover time.
                                newEmitterContext.PrevPosition = particlesArray[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, environmentContext, particlesArray + layer.ParticlesCount, targetEmitCount);
                                newEmitterContext.Position = particlesArray[layer.ParticlesCount].RenderPosition;
                                newEmitterContext.Direction = particlesArray[layer.ParticlesCount].Direction;
                                newEmitterContext.Color.R = particlesArray[layer.ParticlesCount].ColorR;
                                newEmitterContext.Color.G = particlesArray[layer.ParticlesCount].ColorG;
                                newEmitterContext.Color.B = particlesArray[layer.ParticlesCount].ColorB;
                                newEmitterContext.Color.A = particlesArray[layer.ParticlesCount].ColorA;
                                newEmitterContext.Size.X = particlesArray[layer.ParticlesCount].RenderSizeX;
                                newEmitterContext.EmitParticleCount = layerA.EmitterEnvironment.InitialParticleCount;
                                // The new context's accumulator is the leftover minus this frame's
                                // step, so adding one step of the same length gives back the
                                // leftover.
                                newEmitterContext.EmitCount = targetEmitCount - timeInSeconds;
                                newEmitterContext.LifeTime = particlesArray[layer.ParticlesCount].LifeTime;
                                newEmitterContext.ElapsedTime = random.NextFloat() <= layerA.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit stopped the loop; the modulo drops the
                        // backlog instead of carrying it. Example: rate 0.1 and 0.35 left give
                        // 0.05.
                        if (targetEmitCount >= emissionRate)
                        {
                            targetEmitCount %= emissionRate;
                        }

                        emitterContext.EmitCount = targetEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before its target keyframe, which
        /// starts at StartTimePercent * LifeTime. Example: LifeTime 2, target start 0.5: true while
        /// ElapsedTime &lt; 1.0. KeyFrameIndex must already point at the target, as NextKeyFrame
        /// leaves it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale once per frame so StepParticle can use them
        /// directly.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle: linear rates from NextKeyFrame for color, size and rotation,
        /// frame by FrameSpeed, then physics, blend and turbulence. RenderPosition and RenderSizeX
        /// are rebuilt from scratch on each call.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // Color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // Physics params
            var accel = Vector2D.Zero;
            // Radial acceleration
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                var radial = new Vector2D();
                var tan = new Vector2D();

                // Radial acceleration points along Position, the offset from EmitPosition;
                // tangential uses that direction turned to (y, -x). A particle at its emit point
                // is skipped because that offset has no direction.
                Vector2D.Normalize(particle->Position, out radial);
                tan.X = radial.Y;
                tan.Y = -radial.X;
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tan.X *= particle->TangentialAccel;
                tan.Y *= particle->TangentialAccel;
                accel.X += radial.X + tan.X;
                accel.Y += radial.Y + tan.Y;
            }
            // Gravity acts as acceleration, while wind is added further down straight to position.
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            // Magnetic acceleration
            var magnetic = new Vector2D
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };
            // Magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint; air resistance below opposes the velocity in proportion to it.
            Vector2D.Add(accel, magnetic, out accel);
            // Air resistance acceleration
            var resistance = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(accel, resistance, out accel);
            // Speed += accel * dt
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            // Position += speed * dt
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Position += wind * dt
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // Render position = emit position + position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Blend shift
            float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

            // Move to turbulence field
            int tsx = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int tsy = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            tsx = tsx < 0 ? -tsx : tsx;
            tsy = tsy < 0 ? -tsy : tsy;
            // Mirrored tiling: odd tiles are flipped so neighbouring tiles meet at matching edge
            // pixels. Example: width 64, tsx 70 give tile 1 and mod 6; the tile is odd, so modx =
            // 6 + (63 - 12) = 57, the mirror of 6.
            int mapWrapIndexX = tsx / physicsEnvironment.TurbulenceMapImageSize.Width;
            int mapWrapIndexY = tsy / physicsEnvironment.TurbulenceMapImageSize.Height;
            int modx = tsx - mapWrapIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int mody = tsy - mapWrapIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;
            modx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (modx << 1)) * (mapWrapIndexX & 1);
            mody += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mody << 1)) * (mapWrapIndexY & 1);
            // Turbulence fades in over TurbulenceFadeInTime seconds of particle age and is capped
            // at full strength.
            float turbulenceFade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFade > 1f)
            {
                turbulenceFade = 1f;
            }
            // Move to turbulence offset
            byte* turbulenceData = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            // Both offsets read column modx of the byte map, X from row mody and Y from the
            // vertically mirrored row, so the two axes take different values from one map.
            var turbulenceOffset = new Vector2D
            {
                X = (int)((turbulenceData + modx)[mody * physicsEnvironment.TurbulenceMapImageSize.Width]),
                Y = (int)((turbulenceData + modx)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mody) * physicsEnvironment.TurbulenceMapImageSize.Width])
            };
            // Bytes map onto -1..1: 0 gives -1 and 255 gives +1.
            Vector2D.Multiply(turbulenceOffset, (2f / 255f), out turbulenceOffset);
            Vector2D.Subtract(turbulenceOffset, 1f, out turbulenceOffset);
            var turbulencePositionOffset = new Vector2D();
            Vector2D.Multiply(turbulenceOffset, physicsEnvironment.TurbulenceAffectPosition * turbulenceFade, out turbulencePositionOffset);
            Vector2D.Add(particle->RenderPosition, turbulencePositionOffset, out particle->RenderPosition);
            float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFade;
            // Size uses only the X offset and is clamped at 0 so turbulence cannot give a negative
            // render size.
            particle->RenderSizeX += turbulenceOffset.X * turbulenceSize;
            if (particle->RenderSizeX < 0f)
            {
                particle->RenderSizeX = 0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each animated value
        /// reaches the target's value at the target's start time. Returns false only when there is
        /// no next keyframe and the particle does not loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // The last keyframe has no successor. Without Loopback, or with no lifetime, the
            // particle dies. With Loopback its age restarts, while LifeTime and current values
            // carry over.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which values animate toward the next
            // one; unflagged values get a zero rate and stay where they are.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float lifeLeft;
            float variance;
            float targetValueA;
            float targetValueR;
            float targetValueG;
            float targetValueB;
            ref KeyFrame2 targetKeyframe = ref keyframes[particle->KeyFrameIndex];
            // lifeLeft is 1 over the seconds until the target starts. Example: LifeTime 2, target
            // start 0.5, age 0 give 1 s, so ColorA going from 1 toward target 0 gets DeltaColorA =
            // -1 per second and reaches 0 at age 1.0.
            lifeLeft = 1f / (targetKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // Color R
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                // Targets are multiplied by the particle's mask factor from InitParticle, so the
                // mask tints every keyframe; variance is added after the mask.
                targetValueR = targetKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (targetValueR + targetKeyframe.ColorVariance.R * variance - particle->ColorR) * lifeLeft;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            // Color G
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                targetValueG = targetKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (targetValueG + targetKeyframe.ColorVariance.G * variance - particle->ColorG) * lifeLeft;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            // Color B
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                targetValueB = targetKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (targetValueB + targetKeyframe.ColorVariance.B * variance - particle->ColorB) * lifeLeft;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            // Color A
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                targetValueA = targetKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (targetValueA + targetKeyframe.ColorVariance.A * variance - particle->ColorA) * lifeLeft;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = (targetKeyframe.Size.X + targetKeyframe.SizeVariance.X * variance - particle->SizeX) * lifeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Spin angle
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2;
                particle->DeltaRotate = (targetKeyframe.Rotate + targetKeyframe.RotateVariance * variance - particle->Rotate) * lifeLeft;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Frame speed
            variance = 1.0f - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (targetKeyframe.Frame + targetKeyframe.FrameVariance * variance - particle->Frame) * lifeLeft;
            }
            else
            {
                // Without the Frame flag, the frame plays at a fresh emitter speed instead of
                // aiming for a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }

        #endregion
    }
}
