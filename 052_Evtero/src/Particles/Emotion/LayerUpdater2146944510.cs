/*
 * Advances one particle layer by a frame and emits new particles into it. Particles live as packed
 * structs in the layer's byte buffer. Update first ages each particle: InitParticle creates it,
 * NextKeyFrame sets per-second deltas toward the next key frame, and StepParticle integrates those
 * deltas and the physics. A particle that runs out of key frames is swap-removed and becomes a new
 * emitter on the death layer. Update then emits each emitter's initial burst and finally its
 * time-based stream, capped by the particle limit and capacity. Every random draw comes from the
 * one shared XorshiftRandom, so the order of NextFloat calls fixes which values each particle
 * gets.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The layer's ParticlesData bytes are read as an array of Particle16236616, and ParticleSize
    /// reports that struct's size.
    /// </summary>
    public unsafe class LayerUpdater2146944510 : LayerUpdater
    {
        public override int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills every field of a new particle from key frame 0, the emitter and the emitting
        /// context. delta in 0..1 places the emit point that fraction of the way back from the
        /// context's Position toward its PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D texel;
            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r maps a draw r in 0..1 to a factor from 1 down to -1, so each value below is
            // base ± variance.
            float x1 = (1 - random.NextFloat() * 2);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x1;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D interval;
            // With delta 0.25, Position (0,0) and PrevPosition (8,0), the emit point is (2,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interval);
            Vector2D.Multiply(in interval, delta, out interval);
            Vector2D.Add(in emitterContext.Position, in interval, out particle->EmitPosition);

            // The emitter function supplies the shape offset, then jitter and the
            // emitter-minus-origin shift are added before the 2x2 transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D rectangle);

            // texel is kept after the jitter because the same draws pick the color-mask pixel
            // below, so a particle jittered to the right edge samples the mask's right column.
            texel.X = random.NextFloat();
            rectangle.X += (texel.X * 2 - 1) * emitter.PositionVariance.X;
            rectangle.X += emitter.EmitterPosition.X - origin.X;

            texel.Y = random.NextFloat();
            rectangle.Y += (texel.Y * 2 - 1) * emitter.PositionVariance.Y;
            rectangle.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is stored relative to EmitPosition. RenderPosition is the absolute point
            // used for drawing.
            particle->Position.X = transform.A * rectangle.X + transform.B * rectangle.Y;
            particle->Position.Y = transform.C * rectangle.X + transform.D * rectangle.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            x1 = (1 - random.NextFloat() * 2);
            // The angle is in degrees. The unit direction is rotated by the same matrix as the
            // position and then scaled by the sampled speed.
            CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * x1), out float vecotrX, out float vecotrY);
            particle->Direction.X = transform.A * vecotrX + transform.B * vecotrY;
            particle->Direction.Y = transform.C * vecotrX + transform.D * vecotrY;

            x1 = (1 - random.NextFloat() * 2);
            float magnitude = emitter.Speed + emitter.SpeedVariance * x1;
            particle->Direction.X *= magnitude;
            particle->Direction.Y *= magnitude;

            x1 = (1 - random.NextFloat() * 2);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * x1;

            x1 = (1 - random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * x1;

            // The inherited context direction is added after the transform and is not itself
            // transformed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scaling by size - 1 keeps the index inside the image. For a width of 64 and texel.X
            // of 0.5 this gives column 31.
            int renderX = (int)(texel.X * (emitter.ColorMaskImageSize.Width - 1));
            int renderY = (int)(texel.Y * (emitter.ColorMaskImageSize.Height - 1));

            // Pixels are read as 32-bit ARGB values in row-major order.
            uint* image = (uint*)(IntPtr)emitter.ColorMaskImage;
            image += renderX + renderY * emitter.ColorMaskImageSize.Width;
            Color color = new Color
            {
                Argb = *image
            };
            ColorF value = new ColorF
            {
                R = color.R * (1f / 255),
                G = color.G * (1f / 255),
                B = color.B * (1f / 255),
                A = color.A * (1f / 255)
            };

            //colorR

            x1 = (1 - random.NextFloat() * 2);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask channel is stored on the particle so NextKeyFrame can apply the same mask
            // to later key-frame colors.
            particle->ColorMaskR = value.R;
            particle->ColorR *= value.R;
            // ColorInheritance 0 keeps the particle's own color and 1 takes the context's. For
            // example, color 1, mask 0.5, inheritance 0.25 and a parent value of 0.2 give 0.375 +
            // 0.05 = 0.425 before the variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * x1;

            //colorG

            x1 = (1 - random.NextFloat() * 2);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = value.G;
            particle->ColorG *= value.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * x1;

            //colorB 

            x1 = (1 - random.NextFloat() * 2);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = value.B;
            particle->ColorB *= value.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * x1;

            //colorA

            x1 = (1 - random.NextFloat() * 2);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = value.A;
            particle->ColorA *= value.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * x1;

            //sizeX

            x1 = (1 - random.NextFloat() * 2);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same inheritance blend as color but no mask. RenderSize starts equal
            // to the size and is changed by turbulence later.
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * x1;
            particle->RenderSizeX = particle->SizeX;

            //sizeY

            x1 = (1 - random.NextFloat() * 2);
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * x1;
            particle->RenderSizeY = particle->SizeY;

            x1 = (1 - random.NextFloat() * 2);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * x1;

            x1 = (1 - random.NextFloat() * 2);
            // Frame and FrameSpeed are only seeded here. The NextKeyFrame call that follows every
            // InitParticle in Update overwrites FrameSpeed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * x1;

            x1 = (1 - random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * x1;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;
            // The reciprocal turns leftover emission time in seconds into a fraction of this frame
            // for InitParticle's delta.
            float inSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned for the whole update, because particle pointers are passed
            // to every helper.
            fixed (byte* dataPointer = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)dataPointer;

                Layer deathLayer = layer.DeathLayer;



                //处理物理参数

                PhysicsEnvironmentContext* pec = stackalloc PhysicsEnvironmentContext[1];
                // A single stack context carries the scaled gravity and wind and the layer age for
                // every particle this frame.
                pec[0].ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pec);

                //更新过期的粒子

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime returns false once the particle's age reaches the start of
                    // its target key frame.
                    if (!ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        // When no key frame is left, the particle's final render state seeds a new
                        // emitter on the death layer.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            ref EmitterContext ddc = ref deathLayer.AddEmitter();

                            ddc.Position = particles[i].RenderPosition;
                            ddc.PrevPosition = ddc.Position;
                            ddc.Direction = particles[i].Direction;
                            ddc.Color.R = particles[i].ColorR;
                            ddc.Color.G = particles[i].ColorG;
                            ddc.Color.B = particles[i].ColorB;
                            ddc.Color.A = particles[i].ColorA;
                            ddc.Size.X = particles[i].RenderSizeX;
                            ddc.Size.Y = particles[i].RenderSizeY;
                            ddc.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ddc.EmitCount = 0f;
                            ddc.LifeTime = particles[i].LifeTime;
                            // A failed probability roll sets ElapsedTime to float.MinValue, which
                            // the stream loop below treats as never due. The initial burst count
                            // set just above is still emitted.
                            ddc.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot i and the count
                            // shrinks, so removal order does not preserve particle order.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is removed here because the retry of ProcessLifeTime
                            // adds it again. This keeps the age from counting it twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is checked again. It holds either the moved-in particle or the
                        // same particle on its new key frame, which may also be crossed if the
                        // frame was long.
                        i--;
                        continue;
                    }
                    StepParticle(layer.PhysicsEnvironment, pec, &particles[i], timeInSeconds);
                }

                //释放初始粒子
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The effective limit is the smaller of ParticleLimit and Capacity. A negative
                // limit becomes a large unsigned value and so falls back to Capacity.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        // Burst particles use delta 0, so they start exactly at the context's
                        // Position. NextKeyFrame then targets key frame 1.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                //释放持续粒子

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the seconds between particles. The counter gains frame
                // time, and each emitted particle spends one rate's worth.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Context age only advances while time-based emission is enabled.
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                            continue;

                        // A Duration of -1 means the stream never ends.
                        if (emitterEnvironment.Duration != -1 && emitterContext.ElapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The window is a fraction of the context's LifeTime, so 0.2 to 0.8 on a 5
                        // s life allows emission only between 1 s and 4 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float timeInSecondsStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float timeInSecondsEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < timeInSecondsStart || emitterContext.ElapsedTime > timeInSecondsEnd)
                                continue;
                        }

                        // For example, with a rate of 0.02, a 0.05 s frame and 0.01 carried over,
                        // the counter is 0.06. It emits three particles with 0.04, 0.02 and 0 s of
                        // leftover time.
                        float emitCounter = emitterContext.EmitCount + timeInSeconds;

                        while (emitCounter >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            emitCounter -= emissionRate;

                            // Leftover time over frame time places older particles further back
                            // along the emitter's path. A leftover of 0.04 in a 0.05 frame gives
                            // delta 0.8.
                            float timeConsumed = (emitCounter * inSeconds);
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], timeConsumed);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            //插帧

                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                            // The particle is aged by its leftover time, crossing key frames with
                            // zero extra time until it lands inside one or runs out.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that did not survive is not counted, so its slot is
                            // overwritten by the next one.
                            if (kept)
                            {
                                // The particle also runs its leftover time of physics, so
                                // particles emitted earlier in the frame have moved further.
                                StepParticle(layer.PhysicsEnvironment, pec, &particles[layer.ParticlesCount], emitCounter);
                                layer.ParticlesCount++;
                            }
                        }
                        // Reached only when the limit stopped emission. The backlog is dropped to
                        // less than one interval instead of bursting later.
                        if (emitCounter >= emissionRate)
                        {
                            emitCounter %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCounter;

                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age. It returns true while the age is before its target key
        /// frame's start. For LifeTime 2 and StartTimePercent 0.5 the boundary is 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled once per frame by the layer scale and not per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);


        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Key-frame deltas change color, size and
        /// rotation linearly, then forces change velocity and position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame advances by FrameSpeed, which NextKeyFrame either derives or resamples.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D offset = Vector2D.Zero;

            // Radial and tangential acceleration use the offset from the emit point. They are
            // skipped at zero offset, where no direction exists to normalize.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normal;
                Vector2D.Normalize(particle->Position, out normal);
                // (y, -x) is the normal rotated a quarter turn, which gives the tangential
                // direction.
                Vector2D orthogonal = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                orthogonal.X *= particle->TangentialAccel;
                orthogonal.Y *= particle->TangentialAccel;

                offset.X = normal.X + orthogonal.X;
                offset.Y = normal.Y + orthogonal.Y;
            }

            offset.X += context->Gravity.X;
            offset.Y += context->Gravity.Y;

            // The magnetic pull grows linearly with distance from MagneticPoint to the particle's
            // absolute simulated position.
            Vector2D toCenter = new Vector2D()
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };

            Vector2D.Add(offset, toCenter, out offset);


            // Air resistance opposes the current velocity in proportion to its size.
            Vector2D airResistance = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };

            Vector2D.Add(offset, airResistance, out offset);

            // Velocity is updated before position, so the new velocity moves the particle this
            // step.
            particle->Direction.X += offset.X * timeInSeconds;
            particle->Direction.Y += offset.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly, so air resistance does not damp it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position each step. The blend, curve
            // and turbulence offsets below therefore do not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The render position is mixed toward BlendPosition by age fraction times
            // BlendAlphaMultiplier.
            float blendPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);

            // The curve offset follows the particle's age fraction, from 0 at birth to 1 at its
            // full LifeTime.
            float cubicBezierPercent = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, cubicBezierPercent, out Vector2D cubicBezierOffset);
            Vector2D.Add(particle->RenderPosition, cubicBezierOffset, out particle->RenderPosition);

            //处理噪声图
            int renderX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The sample point drifts with layer age times TurbulenceEvolution, so the field
            // changes over time even for a particle that stays still.
            int renderY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored to positive ones before tiling.
            renderX = renderX < 0 ? -renderX : renderX;
            renderY = renderY < 0 ? -renderY : renderY;

            // Tiling mirrors the map: odd cells are read flipped. With a width of 100, x = 130 is
            // in cell 1 with remainder 30, and the next lines turn it into 30 + (99 - 60) = 69.
            int cellCountX = renderX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int cellCountY = renderY / physicsEnvironment.TurbulenceMapImageSize.Height;

            renderX = renderX - cellCountX * physicsEnvironment.TurbulenceMapImageSize.Width;
            renderY = renderY - cellCountY * physicsEnvironment.TurbulenceMapImageSize.Height;

            renderX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (renderX << 1)) * (cellCountX & 1);
            renderY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (renderY << 1)) * (cellCountY & 1);

            // Turbulence strength ramps from 0 to full over TurbulenceFadeInTime seconds of
            // particle age and then stays at 1.
            float evolutionTimeInSeconds = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            evolutionTimeInSeconds = evolutionTimeInSeconds > 1 ? 1 : evolutionTimeInSeconds;

            // The map holds one byte per pixel. The Y channel is read from the vertically mirrored
            // row, so X and Y take different values from the same map.
            byte* pixels = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D r1 = new Vector2D
            {
                X = pixels[renderX + renderY * physicsEnvironment.TurbulenceMapImageSize.Width],
                Y = pixels[renderX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - renderY) * physicsEnvironment.TurbulenceMapImageSize.Width]
            };

            // Bytes 0..255 become -1..1, so a value of 255 pushes by the full strength and a value
            // of 0 by the full negative strength.
            Vector2D.Multiply(r1, 2f / 255, out r1);
            Vector2D.Subtract(r1, 1f, out r1);
            Vector2D.Multiply(r1, physicsEnvironment.TurbulenceAffectPosition * evolutionTimeInSeconds, out Vector2D p1);
            Vector2D.Add(particle->RenderPosition, p1, out particle->RenderPosition);

            float sizeFactor = physicsEnvironment.TurbulenceAffectSize * evolutionTimeInSeconds;
            // Turbulence changes only the rendered size, clamped at zero. SizeX and SizeY keep
            // following the key frames.
            particle->RenderSizeX += r1.X * sizeFactor;
            particle->RenderSizeX = particle->RenderSizeX < 0 ? 0 : particle->RenderSizeX;
            particle->RenderSizeY += r1.Y * sizeFactor;
            particle->RenderSizeY = particle->RenderSizeY < 0 ? 0 : particle->RenderSizeY;
        }

        /// <summary>
        /// Moves a particle to its next key frame and sets per-second deltas so each flagged value
        /// reaches its target when the age reaches that key frame's start time. It returns false
        /// when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // Past the last key frame the particle dies unless Loopback is set and it has a
            // lifetime. In that case both index and age restart at zero.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags come from the key frame being left, and the targets come from the one
            // being entered.
            KeyFrame2 keyframe = keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            keyframe = keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the seconds left until the target key frame. With LifeTime
            // 2, StartTimePercent 0.5 and age 0.4 it is 1/0.6.
            float inverseStep = 1 / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float x1 = (1 - random.NextFloat() * 2);

                // The target color is multiplied by the particle's own mask. For ColorR 0.2,
                // target 0.8 and 0.6 s remaining, the delta is 1.0 per second.
                float keyFrameColor = keyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (keyFrameColor + keyframe.ColorVariance.R * x1 - particle->ColorR) * inverseStep;
            }
            else
            {
                // A cleared flag holds the channel constant until the next key frame.
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float x2 = (1 - random.NextFloat() * 2);

                float keyFrameColor = keyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (keyFrameColor + keyframe.ColorVariance.G * x2 - particle->ColorG) * inverseStep;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float x3 = (1 - random.NextFloat() * 2);

                float keyFrameColor = keyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (keyFrameColor + keyframe.ColorVariance.B * x3 - particle->ColorB) * inverseStep;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float x4 = (1 - random.NextFloat() * 2);

                float keyFrameColor = keyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (keyFrameColor + keyframe.ColorVariance.A * x4 - particle->ColorA) * inverseStep;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float x5 = (1 - random.NextFloat() * 2);
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * x5 - particle->SizeX) * inverseStep;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                float x6 = (1 - random.NextFloat() * 2);
                particle->DeltaSizeY = (keyframe.Size.Y + keyframe.SizeVariance.Y * x6 - particle->SizeY) * inverseStep;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float x7 = (1 - random.NextFloat() * 2);
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * x7 - particle->Rotate) * inverseStep;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens whether or not the Frame flag is set, so the number of random
            // draws per call does not depend on the flags.
            float x8 = (1 - random.NextFloat() * 2);

            // With the Frame flag set, FrameSpeed is chosen to reach the target frame on time.
            // Otherwise it is resampled from the emitter.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * x8 - particle->Frame) * inverseStep;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * x8;
            }

            return true;
        }
    }
}
