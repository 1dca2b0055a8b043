/*
 * Simulates one layer of a keyframed 2D particle system whose particles live as raw structs in a
 * byte buffer. Each Update first ages the live particles. A particle that passes a keyframe either
 * moves on through NextKeyFrame or is removed and opens an emitter context on the death layer;
 * survivors move with StepParticle and copy their state into the birth layer's context at the same
 * index. Update then emits burst and rate-based particles for this layer's emitter contexts, each
 * built by InitParticle and given a new birth-layer context. The particle count is capped by the
 * smaller of ParticleLimit and Capacity.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
#pragma warning disable 162

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1070843375 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reads layer.ParticlesData as an array of this
        /// struct, with each index one record apart.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a new particle from the emitter settings, the keyframe 0 values and the spawning
        /// emitter context. Delta places the spawn point between the context's current and previous
        /// positions: 0 is the current position, 1 the previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform
                                         , Particle13877320* particle, float delta
                                          )
        {
            Vector2D maskCoord;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a NextFloat value in 0..1 to 1..-1, so each variance is applied symmetrically.
            // Example: LifeTime 2, variance 0.5, NextFloat 0.4 gives randomValue 0.2 and a life of
            // 2.1 seconds.
            float randomValue = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D l = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. A particle emitted
            // partway through a frame starts where the moving emitter was at that moment, not
            // where it is now.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out l);
            Vector2D.Multiply(in l, delta, out l);
            Vector2D.Add(in emitterContext.Position, in l, out particle->EmitPosition);
            // The emitter function gives a local offset. Position jitter and the emitter's own
            // placement relative to origin are added to it before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);
            // The two random coordinates are kept in maskCoord because the same values also pick
            // the color mask pixel below. A particle jittered toward one corner takes the mask
            // color from that corner.
            maskCoord.X = random.NextFloat();
            position.X += (maskCoord.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            maskCoord.Y = random.NextFloat();
            position.Y += (maskCoord.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied. Position stays an offset from
            // EmitPosition, and the render position is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Direction comes from the untransformed offset shifted by DirectionOrigin. A zero
            // vector is not normalized, so such a particle gets no launch velocity from Speed.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0f || position.Y != 0f) {
                Vector2D.Normalize(in position, out position);
            }

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
            randomValue = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            randomValue = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;
            randomValue = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;
            // SpeedInheritance adds a share of the spawning context's velocity. At 0 the particle
            // ignores the emitter's motion; at 1 it carries all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Scales 0..1 to a pixel index and truncates. Example: width 64 and maskCoord.X 0.5
            // give (int)31.5 = 31.
            int maskX = (int)(maskCoord.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(maskCoord.Y * (emitter.ColorMaskImageSize.Height - 1));
            unsafe
            {
                // The mask is read as 32-bit ARGB pixels in rows of Width pixels, so the pixel
                // offset is x + y * Width.
                uint* maskPixel = (uint*)emitter.ColorMaskImage;
                maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;
                Color maskColor;
                maskColor.Argb = *maskPixel;
                ColorF mask;
                // Converts 0..255 channel values to 0..1. A channel of 255 leaves the keyframe
                // color unchanged, and 0 removes it.
                const float byteScale = 1f / Byte.MaxValue;
                mask.R = maskColor.R * byteScale;
                mask.G = maskColor.G * byteScale;
                mask.B = maskColor.B * byteScale;
                mask.A = maskColor.A * byteScale;
                randomValue = 1f - random.NextFloat() * 2f;
                // The keyframe color is masked, then blended with the context color by
                // ColorInheritance, then varied. Example: R 1, mask 0.5, inheritance 0.25, context
                // R 0.2 gives 0.5*0.75 + 0.2*0.25 = 0.425.
                particle->ColorR = layer.KeyFrames[0].Color.R;
                // The mask is stored per channel because NextKeyFrame multiplies every later
                // keyframe target by it.
                particle->ColorMaskR = mask.R;
                particle->ColorR *= mask.R;
                particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;
                randomValue = 1f - random.NextFloat() * 2f;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorMaskG = mask.G;
                particle->ColorG *= mask.G;
                particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;
                randomValue = 1f - random.NextFloat() * 2f;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorMaskB = mask.B;
                particle->ColorB *= mask.B;
                particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;
                randomValue = 1f - random.NextFloat() * 2f;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorMaskA = mask.A;
                particle->ColorA *= mask.A;
                particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;
                randomValue = 1f - random.NextFloat() * 2f;
                // Size follows the same blend with SizeInheritance but has no mask. RenderSizeX
                // starts equal to SizeX until turbulence changes it in StepParticle.
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
                particle->RenderSizeX = particle->SizeX;
                randomValue = 1f - random.NextFloat() * 2f;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;
                randomValue = 1f - random.NextFloat() * 2f;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }
        }

        /// <summary>
        /// Runs in three phases that share the pinned buffer: age and step live particles, emit the
        /// bursts still owed to this layer's contexts, then emit over time at EmissionRate.
        /// FrameTime is in milliseconds.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length in seconds. Multiplying leftover seconds by it gives
            // the fraction of the frame used as InitParticle's delta.
            float timeInFrames = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* p = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)p;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // One physics context per call. Gravity and wind are scaled once here, and every
                // StepParticle call this frame reads them.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // False means the particle's age reached the start of the keyframe it is
                    // heading toward.
                    if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, timeInSeconds) == false)
                    {
                        if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + particleIndex) == false)
                        {
                            // Live particle i is read through birthLayer.EmitterContexts[i]. This
                            // removal and the swap below must move entries the same way, or
                            // contexts would follow the wrong particles.
                            birthLayer.RemoveEmitter(particleIndex);
                            // The dying particle's final position, velocity, color, size and
                            // lifetime seed a death-layer emitter. That emitter's burst size is
                            // the death layer's InitialParticleCount.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[particleIndex].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[particleIndex].Direction;
                            emitterContext.Color.R = particles[particleIndex].ColorR;
                            emitterContext.Color.G = particles[particleIndex].ColorG;
                            emitterContext.Color.B = particles[particleIndex].ColorB;
                            emitterContext.Color.A = particles[particleIndex].ColorA;
                            emitterContext.Size.X = particles[particleIndex].RenderSizeX;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[particleIndex].LifeTime;
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : Single.MinValue;
                            // Swap-remove: the last particle is copied into the freed slot, so
                            // particle order is not kept.
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];

                        }
                        else
                        {
                            // Takes back this frame's aging. The repeat check after
                            // particleIndex-- adds the time again, so the age is unchanged and is
                            // compared with the next keyframe; several keyframes can be crossed in
                            // one frame.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }
                        // The same index is examined again. After a death it holds the particle
                        // swapped in from the end; after a keyframe change it holds the same
                        // particle.
                        particleIndex--;
                        continue;
                    }

                    // PrevPosition keeps last frame's position before Position is overwritten.
                    // That pair is the range InitParticle interpolates over when this particle's
                    // birth emitter spawns children.
                    StepParticle(in layer.PhysicsEnvironment, context, particles + particleIndex, timeInSeconds);
                    ref EmitterContext birthContext = ref birthLayer.EmitterContexts[particleIndex];
                    birthContext.PrevPosition = birthContext.Position;
                    birthContext.Position = particles[particleIndex].RenderPosition;
                    birthContext.Direction = particles[particleIndex].Direction;
                    birthContext.Color.R = particles[particleIndex].ColorR;
                    birthContext.Color.G = particles[particleIndex].ColorG;
                    birthContext.Color.B = particles[particleIndex].ColorB;
                    birthContext.Color.A = particles[particleIndex].ColorA;
                    birthContext.Size.X = particles[particleIndex].RenderSizeX;
                }

                // Prepare runs once before any InitParticle call this frame uses the emitter
                // function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                uint particleLimit;
                {
                    EmitterContext[] emitterContexts = layer.EmitterContexts;
                    // The limit is clamped to Capacity, so particles + ParticlesCount never points
                    // past the allocated records.
                    particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    if (particleLimit > layer.Capacity)
                    {
                        particleLimit = layer.Capacity;
                    }

                    // Each context first pays out its pending burst, at delta 0, at its current
                    // position. When the limit stops the loop, the rest of the count stays on the
                    // context for a later frame.
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                        {
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                            // Sets the per-second deltas that carry the keyframe 0 values toward
                            // keyframe 1.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // Each birth-layer context is added in step with ParticlesCount++,
                            // keeping it at the same index as its particle.
                            ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                            newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                            newEmitterContext.PrevPosition = newEmitterContext.Position;
                            newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                            newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                            newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                            newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                            newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                            newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            newEmitterContext.EmitCount = 0f;
                            newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : Single.MinValue;
                            layer.ParticlesCount++;
                            emitterContext.EmitParticleCount--;
                        }
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds between particles. A value of zero or less turns rate
                // emission off.
                float emitRate = environment.EmissionRate;
                if (emitRate > 0f)
                {
                    EmitterContext[] emitterContexts = layer.EmitterContexts;
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        // The context's age increases every frame; it decides the Duration cutoff
                        // and the emission window.
                        float duration = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (duration < 0) continue;
                        // A Duration of -1 means the context emits without a time limit.
                        if (environment.Duration == -1f || duration <= environment.Duration)
                        {
                            // Restricts emission to a slice of the context's lifetime. Example:
                            // start 0.2, end 0.8 and LifeTime 2 allow emission only between 0.4
                            // and 1.6 seconds.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float emitStart = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEnd = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitStart || emitterContext.ElapsedTime > emitEnd)
                                    continue;
                            }

                            // Each emission subtracts one interval, and the remainder is how long
                            // ago that particle was born within this frame. Example: EmitCount
                            // 0.005, frame 0.016, rate 0.01 give 0.021, leaving 0.011 then 0.001.
                            float emitCounter = emitterContext.EmitCount + timeInSeconds;
                            while (emitCounter >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCounter -= emitRate;

                                // Example: leftover 0.011 in a 0.016 s frame gives delta 0.6875,
                                // so an earlier particle starts nearer the emitter's previous
                                // position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCounter * timeInFrames);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCounter);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // PrevPosition is the spawn point before the particle is
                                    // stepped by its leftover time; Position is where it is at the
                                    // end of this frame.
                                    ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                                    newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, emitCounter);
                                    newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // With the numbers above this is 0.011 - 0.016 = -0.005.
                                    newEmitterContext.EmitCount = emitCounter - timeInSeconds;
                                    newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : Single.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the particle limit stopped emission, the backlog wraps to less
                            // than one interval instead of building up. Example: 0.035 % 0.01 =
                            // 0.005.
                            if (emitCounter >= emitRate)
                                emitCounter %= emitRate;
                            emitterContext.EmitCount = emitCounter;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// KeyFrameIndex is the keyframe the particle is moving toward. Example: LifeTime 2 and
        /// StartTimePercent 0.5 return true while ElapsedTime is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }


        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by the caller's scale once per frame, not once per
            // particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by simple Euler steps. Velocity is updated from the summed
        /// accelerations before position, and the render position is then rebuilt from EmitPosition
        /// + Position with blending and turbulence added on top.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // Color, size and frame change linearly at the rates NextKeyFrame set for the current
            // keyframe span.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D accel = Vector2D.Zero;

            // Radial acceleration points along the offset from the emit point, and tangential
            // acceleration along its perpendicular (r.Y, -r.X). At a zero offset there is no
            // direction, so both are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D r = default;
                Vector2D.Normalize(in particle->Position, out r);
                Vector2D t = new Vector2D(r.Y, -r.X);
                r.X *= particle->RadialAccel;
                r.Y *= particle->RadialAccel;
                t.X *= particle->TangentialAccel;
                t.Y *= particle->TangentialAccel;
                accel.X = r.X + t.X;
                accel.Y = r.Y + t.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            Vector2D l;
            // The magnetic pull grows with the distance to MagneticPoint.
            l.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            l.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in l, out accel);

            // Air resistance is a drag force against the current velocity, proportional to it.
            Vector2D particleDirection = new Vector2D(-particle->Direction.X * physicsEnvironment.AirResistance,
                                               -particle->Direction.Y * physicsEnvironment.AirResistance);
            Vector2D.Add(in accel, in particleDirection, out accel);

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is never added to the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Example: ElapsedTime 1, LifeTime 2 and multiplier 1 give progress 0.5, used as the
            // Vector2D.Mix weight toward BlendPosition.
            float progress = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, progress, out particle->RenderPosition);

            // Blend and turbulence change only RenderPosition. It is rebuilt from Position each
            // step, so these offsets never build up in the physics.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            x = (x < 0) ? -x : x;
            y = (y < 0) ? -y : y;
            // Samples the map as a mirrored tiling: the coordinate is wrapped into one tile and
            // flipped on odd tiles. Example: width 100 gives x 250 → 50, and x 150 → k 1, x 50,
            // flipped to 99 - 50 = 49.
            int k = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int j = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            x = x - k * physicsEnvironment.TurbulenceMapImageSize.Width;// x % it_Width;
            y = y - j * physicsEnvironment.TurbulenceMapImageSize.Height;// y % it_Height;
            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (k & 1);// it_Width - 1 - x;
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (j & 1);// it_Height - 1 - y;
            // Turbulence fades in linearly over TurbulenceFadeInTime and holds at full strength
            // after that.
            float modifier = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (modifier > 1f)
                modifier = 1f;

            Vector2D value;
            unsafe
            {
                byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
                // A single-byte map with rows of Width bytes. X reads row y, and Y reads the
                // mirrored row Height - 1 - y in the same column.
                value.X = (turbulenceMap + x)[y * physicsEnvironment.TurbulenceMapImageSize.Width];
                value.Y = (turbulenceMap + x)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width];
            }
            // Maps bytes 0..255 to -1..1: 0 gives -1, 255 gives 1, and 128 gives about 0.004.
            const float turbulenceScale = 2f / Byte.MaxValue;
            Vector2D.Multiply(in value, turbulenceScale, out value);
            Vector2D.Subtract(in value, 1f, out value);
            Vector2D.Multiply(in value, physicsEnvironment.TurbulenceAffectPosition * modifier, out particleDirection);
            Vector2D.Add(in particle->RenderPosition, in particleDirection, out particle->RenderPosition);
            float sizeFactor = physicsEnvironment.TurbulenceAffectSize * modifier;
            // Only the X sample changes size. A negative render size is clamped to zero.
            particle->RenderSizeX += value.X * sizeFactor;
            if (particle->RenderSizeX < 0f)
                particle->RenderSizeX = 0f;
        }

        /// <summary>
        /// Advances the particle to the next keyframe span and sets its per-second rates so each
        /// flagged property reaches its varied target when the next keyframe starts. Returns false
        /// when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // On the last keyframe the particle either dies (false) or loops back to keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;
                // Looping back resets the age to zero, so the following span runs from keyframe 0
                // to keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The flags of the keyframe being left decide which properties animate in the coming
            // span. Unflagged ones get a zero rate and keep their value.
            ref KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags currKeyFrameFlags = currKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float inverseDuration, targetR, targetG, targetB, targetA;
            float randomValue;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the time left until the next keyframe. Example: LifeTime 2, start
            // 0.75 and age 1 give 1 / 0.5 = 2, so a rate of (target - current) * 2 arrives at 1.5
            // seconds.
            inverseDuration = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((currKeyFrameFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                // The target is scaled by the mask color stored at birth, so masked particles keep
                // their tint on every keyframe.
                targetR = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (targetR + nextKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * inverseDuration;
            }
            else
                particle->DeltaColorR = 0f;

            if ((currKeyFrameFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                targetG = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (targetG + nextKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * inverseDuration;
            }
            else
                particle->DeltaColorG = 0f;

            if ((currKeyFrameFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                targetB = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (targetB + nextKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * inverseDuration;
            }
            else
                particle->DeltaColorB = 0f;

            if ((currKeyFrameFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                targetA = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (targetA + nextKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * inverseDuration;
            }
            else
                particle->DeltaColorA = 0f;


            if ((currKeyFrameFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * inverseDuration;
            }
            else
                particle->DeltaSizeX = 0f;

            // Drawn whether or not the Frame flag is set, so the same number of random values is
            // used either way. Both branches below use it.
            randomValue = 1f - random.NextFloat() * 2f;

            if ((currKeyFrameFlags & ParticlesFlags.Frame) != 0)
            {
                // Sets a frame speed that reaches the target frame exactly when the next keyframe
                // starts; without the flag, the emitter's base frame speed is drawn again.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomValue - particle->Frame) * inverseDuration;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }
}
