/*
 * Advances one particle layer by one frame. It ages, moves and recolors the particles stored as
 * raw structs in the layer's byte buffer. Particles that finish are removed, and their final state
 * becomes new emitters in the death layer. New particles are then spawned from each emitter
 * context, first by pending burst count and then by accumulated time. Update pins the buffer and
 * drives everything. ProcessLifeTime checks keyframe timing, StepParticle integrates motion and
 * color, NextKeyFrame sets the per-second rates toward the next keyframe, and InitParticle fills a
 * fresh slot.
 */
using Evtero.Particles.Emotion;
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Methods other than Update take a pointer to one particle and change it in place. In this
    /// class those pointers come from the buffer that Update pins.
    /// </summary>
    public class LayerUpdater2129905134 : LayerUpdater
    {
        /// <summary>
        /// 获取粒子结构的大小。
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                // Update reads layer.ParticlesData as back-to-back structs of this size, indexed
                // from 0 to ParticlesCount - 1.
                return sizeof(Particle15974472);
            }
        }

        /// <summary>
        /// 初始化指定的粒子。
        /// </summary>
        /// <param name="random"></param>
        /// <param name="layer"></param>
        /// <param name="emitterContext"></param>
        /// <param name="origin"></param>
        /// <param name="transform"></param>
        /// <param name="particle"></param>
        /// <param name="delta"></param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D random_vector;
            Vector2D position;

            Single newRandomValue;

            ref Emitter emitter = ref layer.Emitter;

            // Maps u = NextFloat() to 1 - 2u, so u = 0 gives +1 and u = 0.5 gives 0. Each variance
            // below is added with such a signed weight, and each field gets a fresh draw.
            newRandomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * newRandomValue;

            // No Delta fields are set here. Every caller runs NextKeyFrame right after, which
            // moves the index to 1 and fills the per-second rates and FrameSpeed.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;

            Vector2D temp = default;

            // EmitPosition = Position + (PrevPosition - Position) * delta, a point on the
            // emitter's path this frame. With delta 0 it is Position. For example, a leftover of
            // 0.006 s in a 0.016 s frame gives 0.375, which places the particle 37.5% of the way
            // back toward PrevPosition.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out temp);

            Vector2D.Multiply(temp, delta, out temp);

            Vector2D.Add(emitterContext.Position, temp, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // The jitter draws are kept in random_vector because the same values later pick the
            // color-mask pixel, so a particle's mask color tracks where it starts inside the
            // variance box.
            random_vector.X = random.NextFloat();

            position.X += (random_vector.X * 2.0F - 1.0F) * emitter.PositionVariance.X;
            // Shifts the offset from emitter placement into origin-relative space before the
            // transform is applied.
            position.X += emitter.EmitterPosition.X - origin.X;

            random_vector.Y = random.NextFloat();

            position.Y += (random_vector.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is stored as an offset from EmitPosition, computed as x' = A*x + B*y and y'
            // = C*x + D*y. RenderPosition is the absolute sum of the two.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction comes from the untransformed offset shifted by DirectionOrigin. For
            // example, offset (3,4) with a zero DirectionOrigin gives the unit vector (0.6,0.8).
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized, so such a particle gets nothing from Speed and
            // moves only by inherited direction and forces.
            if (position.X != 0.0F || position.Y != 0.0F)
            {
                Vector2D.Normalize(position, out position);
            }

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            Single speed = emitter.Speed + emitter.SpeedVariance * newRandomValue;

            // Scaling the unit direction by speed makes Direction a velocity in units per second,
            // which is how StepParticle integrates it.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * newRandomValue;

            // Adds a SpeedInheritance fraction of the context's Direction. For death-layer
            // contexts, that is the dead particle's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Pixel coordinates are the jitter draws scaled by size minus one and truncated. For
            // example, width 4 with a draw of 0.5 gives (int)1.5 = 1. Pixels are read row-major as
            // 32-bit values, so the offset is x + y * Width.
            int colorMask_x = (int)(random_vector.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMask_y = (int)(random_vector.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* pColor = (uint*)emitter.ColorMaskImage;

            pColor += colorMask_x + colorMask_y * emitter.ColorMaskImageSize.Width;

            Color c;

            c.Argb = *pColor;

            ColorF colorMask;

            // Each 8-bit channel is scaled to 0..1, so 255 gives 1.0 and 128 gives about 0.502.
            colorMask.R = c.R * (1.0f / 255.0f);
            colorMask.G = c.G * (1.0f / 255.0f);
            colorMask.B = c.B * (1.0f / 255.0f);
            colorMask.A = c.A * (1.0f / 255.0f);

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            // For each channel, the keyframe 0 color is multiplied by the mask, then blended with
            // the context color by ColorInheritance (0 keeps its own, 1 takes the context's), then
            // varied. The mask channel is stored because NextKeyFrame multiplies every later
            // target by it.
            particle->ColorR = layer.KeyFrames[0].Color.R;

            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;

            particle->ColorR = particle->ColorR * (1.0F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorG = layer.KeyFrames[0].Color.G;

            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;

            particle->ColorG = particle->ColorG * (1.0F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorB = layer.KeyFrames[0].Color.B;

            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;

            particle->ColorB = particle->ColorB * (1.0F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorA = layer.KeyFrames[0].Color.A;

            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;

            particle->ColorA = particle->ColorA * (1.0F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            // Size follows the same inherit-then-vary steps as color, but without a mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;

            particle->SizeX = particle->SizeX * (1.0F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            particle->SizeY = layer.KeyFrames[0].Size.Y;

            particle->SizeY = particle->SizeY * (1.0F - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * newRandomValue;

            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            // Frame and FrameSpeed get independent draws. NextKeyFrame, run next by the caller,
            // may replace FrameSpeed right away.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * newRandomValue;

            newRandomValue = 1.0f - random.NextFloat() * 2.0F;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * newRandomValue;
        }

        /// <summary>
        /// 更新指定的图层。
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="random"></param>
        /// <param name="origin"></param>
        /// <param name="transform"></param>
        /// <param name="scale"></param>
        /// <param name="frameTime"></param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. For example, 16 ms gives 0.016 s and timeBackInSeconds
            // 62.5, which turns leftover emission time into an InitParticle interpolation factor.
            float timeInSeconds = frameTime * 0.001F;
            float timeBackInSeconds = 1.0F / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned for the whole update, so particles + i and every pointer
            // handed to the helpers stay valid until the block ends.
            fixed (byte* _particles = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)_particles;

                Layer deathLayer = layer.DeathLayer;

                // One physics context per update is allocated on the stack. Gravity, wind and the
                // layer's ElapsedTime are set once and shared by every StepParticle call this
                // frame.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];

                environmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds this frame's time and reports whether the particle is
                    // still short of its target keyframe. If it is, the particle is stepped;
                    // otherwise it moves to its next keyframe or ends.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // An ending particle seeds a death-layer emitter from its final state.
                            // PrevPosition equals Position, so InitParticle's path interpolation
                            // always lands on the death point.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;

                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;

                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;

                            // The new emitter starts with the death layer's burst count and an
                            // empty time accumulator.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0F;

                            emitterContext.LifeTime = particles[i].LifeTime;
                            // If the probability roll fails, elapsed time starts at
                            // Single.MinValue. This keeps it below zero, so the rate emission
                            // skips this emitter.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0F : Single.MinValue;

                            // Swap removal copies the last live particle into slot i, so particle
                            // order is not kept. If i is the last slot, it copies onto itself and
                            // the loop then ends.
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the i--
                            // below reruns this slot and ProcessLifeTime will add that time again
                            // against the new keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // The next iteration revisits slot i. It holds either the same particle
                        // against its new keyframe, or the swapped-in particle, which came from
                        // beyond i and has not been processed this frame.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                uint particlesLimit;

                // Spawning stops at the smaller of ParticleLimit and layer.Capacity.
                particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity) particlesLimit = layer.Capacity;

                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];

                    // Burst emission releases each context's pending count at its current position
                    // (delta 0). Anything the cap blocks stays counted for later frames. These
                    // particles are not stepped until the next Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0F);

                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds per particle: EmitCount accumulates time, and each
                // spawned particle consumes temp of it. A value of zero or below turns rate
                // emission off.
                float temp = environment.EmissionRate;

                if (temp > 0.0F)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];

                        float elapsedTime;

                        elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means no limit. Otherwise the context emits only while
                        // its own ElapsedTime is within Duration.
                        if (environment.Duration == -1.0F || elapsedTime <= environment.Duration)
                        {
                            float emitCount;

                            // The window is given as fractions of the context's LifeTime and is
                            // checked only when it is not the full 0..1. For example, LifeTime 2
                            // with 0.25 and 0.5 emits only between 0.5 s and 1.0 s. A skipped
                            // context keeps its EmitCount unchanged, so time outside the window or
                            // past Duration builds no backlog.
                            if (environment.StartEmitTimePercent != 0.0F || environment.EndEmitTimePercent != 1.0F)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            emitCount = emitterContext.EmitCount + timeInSeconds;

                            // Example: with temp 0.01, EmitCount 0 and a 0.016 s frame, one
                            // particle spawns with leftover 0.006, aged 0.006 s and placed at
                            // factor 0.375. The next frame accumulates 0.022, which gives two
                            // particles with leftovers 0.012 and 0.002.
                            while ((emitCount >= temp && layer.ParticlesCount < particlesLimit))
                            {
                                emitCount -= temp;

                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * timeBackInSeconds);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                // The leftover time was already added once, so the repeated checks
                                // after each keyframe advance pass 0.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, environmentContext, particles + layer.ParticlesCount, emitCount);

                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the cap stopped the loop. Whole intervals
                            // are dropped and the phase is kept, so 0.035 with temp 0.01 becomes
                            // 0.005. A capped emitter therefore does not release a backlog burst
                            // once room frees up.
                            if (emitCount >= temp)
                            {
                                emitCount %= temp;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理指定粒子的声明周期。
        /// </summary>
        /// <param name="particle"></param>
        /// <param name="keyFrames"></param>
        /// <param name="timeInSeconds"></param>
        /// <returns></returns>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Time is added even when the result is false. Update subtracts it again before
            // rerunning the slot.
            particle->ElapsedTime += timeInSeconds;

            // KeyFrameIndex points at the keyframe the particle is heading toward. For example,
            // LifeTime 2 with StartTimePercent 0.5 returns true while ElapsedTime is below 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// 应用物理环境变换。
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="scale"></param>
        /// <param name="context"></param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are combined with the layer scale through Vector2D.Multiply once
            // per Update, not once per particle.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// 步进粒子。
        /// </summary>
        /// <param name="physicsEnvironment"></param>
        /// <param name="context"></param>
        /// <param name="particle"></param>
        /// <param name="timeInSeconds"></param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            // Values change linearly at the per-second rates NextKeyFrame set, so they reach their
            // targets when the particle reaches the next keyframe. RenderSize copies the result.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D cur_vec = Vector2D.Zero;

            // Radial acceleration acts along the unit offset from EmitPosition, and tangential
            // acceleration acts along that unit turned by (y, -x); unit (0.6,0.8) gives
            // (0.8,-0.6). A zero offset skips both, which avoids normalizing a zero vector.
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                Vector2D norm;

                Vector2D.Normalize(particle->Position, out norm);

                Vector2D pos2;

                pos2.X = norm.Y;
                pos2.Y = -norm.X;

                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                pos2.X *= particle->TangentialAccel;
                pos2.Y *= particle->TangentialAccel;

                cur_vec.X = norm.X + pos2.X;
                cur_vec.Y = norm.Y + pos2.Y;
            }

            cur_vec.X += context->Gravity.X;
            cur_vec.Y += context->Gravity.Y;

            Vector2D vec_mf;

            // The magnetic pull grows with the distance from the particle's absolute position to
            // MagneticPoint. Air resistance opposes the velocity in proportion to it.
            vec_mf.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            vec_mf.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(cur_vec, vec_mf, out cur_vec);

            Vector2D vec_ar;

            vec_ar.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            vec_ar.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(cur_vec, vec_ar, out cur_vec);

            // Velocity is updated first, and position then moves with the new velocity. Wind
            // shifts position directly rather than velocity, so it never builds up speed.
            particle->Direction.X += cur_vec.X * timeInSeconds;
            particle->Direction.Y += cur_vec.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            float mid_blendAlpha;

            // t = ElapsedTime / LifeTime restarts at 0 after Loopback. RenderPosition is mixed
            // toward BlendPosition by t * BlendAlphaMultiplier, then the Bezier point at t is
            // added. Position itself is untouched, so neither change feeds back into physics.
            mid_blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, mid_blendAlpha, out particle->RenderPosition);

            float tempBlendAlpha = particle->ElapsedTime / particle->LifeTime;
            Vector2D blendPosition;

            Vector2D.CubicBezierInterpolation(
                physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint,
                tempBlendAlpha,
                out blendPosition);

            Vector2D.Add(particle->RenderPosition, blendPosition, out particle->RenderPosition);
        }

        /// <summary>
        /// 将粒子迭代至下一 <see cref="Evtero.Particles.Emotion.KeyFrame2"/>。
        /// </summary>
        /// <param name="random"></param>
        /// <param name="emitter"></param>
        /// <param name="keyframes"></param>
        /// <param name="particle"></param>
        /// <returns></returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At the last keyframe the particle either restarts from keyframe 0 with its age reset
            // (Loopback) or ends. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0F;
            }

            // Flags come from the keyframe being left and choose which values animate toward the
            // next one. A cleared flag sets that rate to 0, which holds the value. After Loopback,
            // values are not reset, so they move from where they are toward keyframe 1.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags;

            updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            Single up_rtLifeTime; // ~ 1 / (LifeTime - ElapsedTime).

            ref KeyFrame2 next_keyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the time left until the next keyframe starts, and each
            // rate is (target - current) times it. For example, ColorR going from 0.2 to 1.0 with
            // the next keyframe at 0.5 of LifeTime 2 and ElapsedTime 0.2 leaves 0.8 s, which gives
            // a rate of 1.0 per second.
            up_rtLifeTime = 1.0F / (next_keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            Single newRandomValue;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                // The target is scaled by the mask channel stored in InitParticle, so the mask
                // tint holds across all keyframes.
                Single finalColor = next_keyframe.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = (finalColor + next_keyframe.ColorVariance.R * newRandomValue - particle->ColorR) * up_rtLifeTime;
            }
            else particle->DeltaColorR = 0.0F;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                Single finalColor = next_keyframe.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = (finalColor + next_keyframe.ColorVariance.G * newRandomValue - particle->ColorG) * up_rtLifeTime;
            }
            else particle->DeltaColorG = 0.0F;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                Single finalColor = next_keyframe.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = (finalColor + next_keyframe.ColorVariance.B * newRandomValue - particle->ColorB) * up_rtLifeTime;
            }
            else particle->DeltaColorB = 0.0F;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                Single finalColor = next_keyframe.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = (finalColor + next_keyframe.ColorVariance.A * newRandomValue - particle->ColorA) * up_rtLifeTime;
            }
            else particle->DeltaColorA = 0.0F;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                particle->DeltaSizeX = (next_keyframe.Size.X + next_keyframe.SizeVariance.X * newRandomValue - particle->SizeX) * up_rtLifeTime;
            }
            else particle->DeltaSizeX = 0.0F;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                newRandomValue = 1.0F - random.NextFloat() * 2.0F;

                particle->DeltaSizeY = (next_keyframe.Size.Y + next_keyframe.SizeVariance.Y * newRandomValue - particle->SizeY) * up_rtLifeTime;
            }
            else particle->DeltaSizeY = 0.0F;

            // The draw comes before the branch, so this value is consumed whether or not the Frame
            // flag is set. With the flag, FrameSpeed is set to reach the target frame; without it,
            // FrameSpeed is redrawn from the emitter.
            newRandomValue = 1.0F - random.NextFloat() * 2.0F;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next_keyframe.Frame + next_keyframe.FrameVariance * newRandomValue - particle->Frame) * up_rtLifeTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * newRandomValue;
            }

            return true;
        }
    }
}
