/*
 * Runs one particle layer each frame. It ages the particles through their keyframes, integrates
 * their physics, spawns new particles from the layer's emitter contexts and hands emitter contexts
 * on to the linked birth and death layers. Update runs three passes in order: it advances or
 * retires the live particles, then fires each context's pending burst, then emits over time at the
 * environment's rate. Spawning seeds a particle from the emitter and keyframe 0, then computes
 * per-second deltas toward the next keyframe, which each physics step applies. Update reads
 * birthLayer.EmitterContexts[i] for particle i, so every particle added or removed is matched by
 * an AddEmitter or RemoveEmitter call on the birth layer.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;
using Evtero.Components;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073202671 : LayerUpdater
    {
        /// <summary>
        /// Gives the byte size of one Particle16236616 record. Update treats layer.ParticlesData as
        /// an array of that struct, so this value sets the stride of the buffer.
        /// </summary>
        public override unsafe int ParticleSize
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => sizeof(Particle16236616);
        }

        /// <summary>
        /// Seeds a new particle from the emitter settings, keyframe 0 and the spawning emitter
        /// context. Each "1 - NextFloat() * 2" maps a NextFloat value in 0..1 onto a factor from 1
        /// down to -1, so each variance spreads both ways around its base. NextKeyFrame must run
        /// afterwards, because this method sets no Delta* fields.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D point;

            ref Emitter emitter = ref layer.Emitter;

            var temp = new Vector2D();
            var jitter = new Vector2D();

            temp.X = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp.X;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // delta is the share of the frame that passed since emission: 0 spawns at the
            // context's current Position and 1 at its PrevPosition. With Position (10,0),
            // PrevPosition (0,0) and delta 0.375, EmitPosition is (6.25,0), so particles emitted
            // during one frame spread along the emitter's path instead of stacking up.
            temp.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
            temp.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;
            temp.X *= delta;
            temp.Y *= delta;
            particle->EmitPosition.X = emitterContext.Position.X + temp.X;
            particle->EmitPosition.Y = emitterContext.Position.Y + temp.Y;

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out point);

            // The jitter values are kept because they are used again below as the lookup
            // coordinates into the color mask image.
            jitter.X = random.NextFloat();
            point.X += (jitter.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // The offset is taken relative to origin before the 2x2 matrix is applied, so Position
            // is relative to EmitPosition and RenderPosition is their sum.
            point.X += emitter.EmitterPosition.X - origin.X;

            jitter.Y = random.NextFloat();
            point.Y += (jitter.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            point.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * point.X + transform.B * point.Y;
            particle->Position.Y = transform.C * point.X + transform.D * point.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction comes from the emit point shifted by DirectionOrigin, so particles
            // move away from that point. A zero vector has no direction and is left as is.
            point.X += emitter.DirectionOrigin.X;
            point.Y += emitter.DirectionOrigin.Y;
            if (point.X != 0f || point.Y != 0f)
            {
                Vector2D.Normalize(in point, out point);
            }

            // The matrix is applied after normalizing, so a scaling transform also scales the
            // speed.
            particle->Direction.X = transform.A * point.X + transform.B * point.Y;
            particle->Direction.Y = transform.C * point.X + transform.D * point.Y;

            temp.X = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * temp.X;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp.X;

            // SpeedInheritance adds a share of the emitter context's own motion to the new
            // particle's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The position jitter in 0..1 picks a mask pixel, so the color tint matches where the
            // particle spawned. With a 64-pixel-wide mask and jitter.X of 0.5, w = (int)(0.5*63) =
            // 31. The pixels are read as row-major 32-bit ARGB values.
            var w = (int)(jitter.X * (emitter.ColorMaskImageSize.Width - 1));
            var h = (int)(jitter.Y * (emitter.ColorMaskImageSize.Height - 1));
            var pixels = (uint*)emitter.ColorMaskImage;
            pixels += w + h * emitter.ColorMaskImageSize.Width;
            var c0 = new Color { Argb = *pixels };
            var imagef = new ColorF();
            // Multiplying by 1/255 scales each 0..255 channel into the range 0..1.
            imagef.R = c0.R * 0.003921569f;
            imagef.G = c0.G * 0.003921569f;
            imagef.B = c0.B * 0.003921569f;
            imagef.A = c0.A * 0.003921569f;

            temp.X = 1f - random.NextFloat() * 2f;
            // Each channel takes the keyframe 0 color, tints it by the mask, blends it with the
            // context's color by ColorInheritance (0 keeps its own color, 1 takes the context's)
            // and then adds variance. The mask channel is stored because NextKeyFrame tints every
            // later keyframe target with it.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = imagef.R;
            particle->ColorR *= imagef.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = imagef.G;
            particle->ColorG *= imagef.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = imagef.B;
            particle->ColorB *= imagef.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = imagef.A;
            particle->ColorA *= imagef.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            // Size is blended with the context's size in the same way as color. RenderSize starts
            // equal to Size, and StepParticle later adds turbulence to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp.X;
            particle->RenderSizeX = particle->SizeX;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * temp.X;
            particle->RenderSizeY = particle->SizeY;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp.X;

            temp.X = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp.X;
        }

        /// <summary>
        /// frameTime is in milliseconds. The first pass retires or advances particles and refreshes
        /// the birth layer's contexts. The second pass fires the burst counts. The third emits
        /// particles over time, with each one placed and aged by the share of the frame it has
        /// already lived.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float seconds = frameTime * 0.001f;
            float inverseSeconds = 1f / seconds;
            layer.ElapsedTime += seconds;
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle16236616*)data;
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;
                // Gravity and wind are scaled once per frame into this one-element stack buffer,
                // which every StepParticle call in the frame shares.
                var physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A false result means the particle's clock has passed the start of the
                    // keyframe it is heading toward.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, seconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, seconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // The particle is retired. Its final render state becomes a new
                            // death-layer context, which bursts InitialParticleCount particles.
                            birthLayer.RemoveEmitter(i);
                            ref var emitterContext2 = ref deathLayer.AddEmitter();
                            emitterContext2.Position = particles[i].RenderPosition;
                            emitterContext2.PrevPosition = emitterContext2.Position;
                            emitterContext2.Direction = particles[i].Direction;
                            emitterContext2.Color.R = particles[i].ColorR;
                            emitterContext2.Color.G = particles[i].ColorG;
                            emitterContext2.Color.B = particles[i].ColorB;
                            emitterContext2.Color.A = particles[i].ColorA;
                            emitterContext2.Size.X = particles[i].RenderSizeX;
                            emitterContext2.Size.Y = particles[i].RenderSizeY;
                            emitterContext2.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext2.EmitCount = 0f;
                            emitterContext2.LifeTime = particles[i].LifeTime;
                            // If the probability roll fails, ElapsedTime is set to float.MinValue
                            // so that emitter's clock sits below zero and the rate loop skips it.
                            emitterContext2.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // The last particle is moved into slot i to fill the gap, so the order
                            // of the array is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting seconds cancels the time that ProcessLifeTime will add
                            // again when slot i is re-run. A particle with LifeTime 2 whose next
                            // keyframe starts at 50% and whose clock reaches 1.01 s gets new
                            // deltas, goes back to 0.994 s when seconds is 0.016, and reaches 1.01
                            // s again on the retry.
                            particles[i].ElapsedTime -= seconds;
                        }
                        // Slot i is processed again, because it now holds either the moved
                        // particle or the same particle with its new keyframe.
                        i--;
                        continue;
                    }
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    // PrevPosition and Position bracket this frame's movement, and InitParticle
                    // interpolates between them when the birth layer emits.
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
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so that particles + ParticlesCount stays inside
                // the buffer.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];
                    // Burst particles spawn at the context's current position with delta 0 and are
                    // not stepped in this frame. If the limit is reached, the rest of
                    // EmitParticleCount stays for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        // The result is ignored here, so the particle is counted even when
                        // NextKeyFrame returns false.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref var emitterContext2 = ref birthLayer.AddEmitter();
                        emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext2.PrevPosition = emitterContext2.Position;
                        emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext2.EmitCount = 0f;
                        emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref var environment = ref layer.EmitterEnvironment;
                // emissionRate is the time in seconds between two particles, because it is
                // compared with seconds accumulated in EmitCount.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        ref var elapsedTime = ref emitterContext.ElapsedTime;
                        float elapsed = elapsedTime += seconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 means the context emits for as long as it exists.
                        if (environment.Duration == -1.0f || elapsed <= environment.Duration)
                        {
                            float emitCount;
                            // The window check is skipped when the window covers the whole 0..1
                            // span of the context's LifeTime. A context outside its window skips
                            // the EmitCount update as well, so no emission time builds up while it
                            // is closed.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float startTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }
                            // With EmitCount 0, emissionRate 0.01 and seconds 0.016, emitCount
                            // becomes 0.016. One particle is emitted with 0.006 left, delta
                            // 0.006/0.016 = 0.375, and the particle ages 0.006 s. The remaining
                            // 0.006 carries over to the next frame.
                            emitCount = emitterContext.EmitCount + seconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * inverseSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is advanced by the time it has already lived. If
                                // that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The birth context records the render position before and
                                    // after the sub-frame step, so the birth layer can interpolate
                                    // across it.
                                    ref var birthContext = ref birthLayer.AddEmitter();
                                    birthContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                    birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // This starts the context's accumulator from the leftover time
                                    // less this frame's seconds: with a leftover of 0.006 and
                                    // seconds of 0.016, it starts at -0.01.
                                    birthContext.EmitCount = emitCount - seconds;
                                    birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // The loop can stop at the particle limit with whole intervals left.
                            // The modulo drops them and keeps only the fraction, so a backlog
                            // never bursts out later.
                            if (emitCount >= emissionRate)
                            {
                                emitCount = emitCount % emissionRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe the particle is moving toward, so this returns true
        /// while ElapsedTime is before that keyframe's start time. With LifeTime 2 and
        /// StartTimePercent 0.5, the span ends at 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied component by component by the layer scale.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Runs one explicit integration step over timeInSeconds. The step applies the per-second
        /// keyframe deltas and then integrates forces: velocity is updated before position, and
        /// wind moves the position directly without changing velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // RenderSize is reset from Size on every step, so the turbulence added below never
            // builds up over time.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial acceleration points along Position, which is the offset from EmitPosition,
            // and tangential acceleration is perpendicular to it. At the emit point itself neither
            // direction exists, so both are skipped.
            var acceleration = Vector2D.Zero;
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out var radial);
                var tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The magnetic pull grows with the distance to MagneticPoint. Air resistance acts
            // against the current velocity.
            var magnetic = new Vector2D
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };
            Vector2D.Add(in acceleration, in magnetic, out acceleration);
            var resistance = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(in acceleration, in resistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from EmitPosition plus Position, so the blend and
            // turbulence offsets below only affect rendering and never feed back into the
            // simulation.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend toward BlendPosition grows with the share of LifeTime that has passed,
            // scaled by BlendAlphaMultiplier.
            var blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

            // The turbulence map scrolls over time by TurbulenceEvolution. Negative coordinates
            // are mirrored by taking their absolute value.
            var mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            mapX = mapX < 0 ? -mapX : mapX;
            mapY = mapY < 0 ? -mapY : mapY;
            var tileX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var tileY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;
            var pixelX = mapX - tileX * physicsEnvironment.TurbulenceMapImageSize.Width;
            var pixelY = mapY - tileY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored, so the map tiles with no seams. For a width of 64 and mapX
            // of 70, tileX is 1 and pixelX is 6, which becomes 64-1-6 = 57.
            pixelX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (pixelX << 1)) * (tileX & 1);
            pixelY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (pixelY << 1)) * (tileY & 1);

            // Turbulence fades in over TurbulenceFadeInTime seconds of the particle's age and
            // stays at full strength after that.
            var alpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (alpha > 1f)
            {
                alpha = 1f;
            }
            var pixels = (byte*)physicsEnvironment.TurbulenceMapImage;
            var turbulence = new Vector2D();
            // Both components come from the same column of the one-byte-per-pixel map. X reads row
            // pixelY and Y reads the vertically mirrored row.
            turbulence.X = (pixels + pixelX)[pixelY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (pixels + pixelX)[((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - pixelY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Multiplying by 2/255 and subtracting 1 maps each byte from 0..255 to about -1..1, so
            // a value of 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulence, 0.007843138f, out turbulence);
            Vector2D.Subtract(in turbulence, 1f, out turbulence);
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * alpha, out var positionOffset);
            Vector2D.Add(in particle->RenderPosition, in positionOffset, out particle->RenderPosition);
            var sizeFactor = physicsEnvironment.TurbulenceAffectSize * alpha;
            particle->RenderSizeX += turbulence.X * sizeFactor;
            // Turbulence can push the rendered size below zero, so it is clamped at 0.
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
            particle->RenderSizeY += turbulence.Y * sizeFactor;
            if (particle->RenderSizeY < 0.0f)
            {
                particle->RenderSizeY = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle on to its next keyframe and computes per-second deltas that reach
        /// that keyframe's values when its start time comes. Returns false when the particle has
        /// passed its last keyframe and cannot loop back, and Update then retires it.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                // On loopback the keyframe index and clock restart. The current color, size and
                // rotation are kept, so the next span starts from where the particle is now.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left. Any property whose flag is not set gets
            // a delta of zero and keeps its value during this span.
            var flags = keyframe0.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];
            // The duration is the time left until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and an ElapsedTime of 0.2, it is 0.8 s, so moving a color from
            // 0.2 to a target of 1.0 gives a delta of 1 per second.
            var inverseDuration = 1f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float variance;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                // The target color is tinted by the mask sampled at spawn, the same way
                // InitParticle tinted the starting color.
                var target = keyframe1.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (target + keyframe1.ColorVariance.R * variance - particle->ColorR) * inverseDuration;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                var target = keyframe1.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (target + keyframe1.ColorVariance.G * variance - particle->ColorG) * inverseDuration;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                var target = keyframe1.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (target + keyframe1.ColorVariance.B * variance - particle->ColorB) * inverseDuration;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                var target = keyframe1.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (target + keyframe1.ColorVariance.A * variance - particle->ColorA) * inverseDuration;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * variance - particle->SizeX) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (keyframe1.Size.Y + keyframe1.SizeVariance.Y * variance - particle->SizeY) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * variance - particle->Rotate) * inverseDuration;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // A variance value is drawn in both branches. Without the Frame flag, FrameSpeed is
            // reset to the emitter's rate with new variance at each keyframe; with the flag, it is
            // set to reach the target frame on time.
            variance = 1.0f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * variance - particle->Frame) * inverseDuration;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            return true;
        }
    }
}
