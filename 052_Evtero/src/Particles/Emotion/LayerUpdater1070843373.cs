/*
 * Advances one particle layer each frame and spawns its new particles, keeping them in a raw byte
 * buffer read as Particle13877320 records. Update first ages each live particle with
 * ProcessLifeTime. Inside its keyframe segment the particle is moved by StepParticle; at the end
 * of the segment NextKeyFrame either sets new per-second deltas or the particle is removed. New
 * particles are then placed by InitParticle, first as an initial burst and then as a time-driven
 * stream from the layer's emitter contexts. Each particle is paired with the emitter context at
 * the same index in BirthLayer; the two are added and removed together, and the context is
 * refreshed each frame from the particle's state.
 */
using System;
using Evtero.Utils;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    // 1070843373
    public class LayerUpdater1070843373 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record in ParticlesData, which Update reinterprets as a
        /// Particle13877320 array.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the emitting
        /// context. delta in [0,1] moves the spawn point back from the context's current position
        /// toward its previous one, so particles spawned within one frame spread along the
        /// emitter's path instead of stacking.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D v;
            
            ref var emitter = ref layer.Emitter;

            // If NextFloat returns values in [0,1), this variance lies in (-1,1], so each property
            // is the base value plus or minus up to its variance.
            var variance = 1 - (random.NextFloat() * 2);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D emitDisplacement = default;
            // Example: with Position (10,0), PrevPosition (0,0) and delta 0.25, the displacement
            // is (-2.5,0), so EmitPosition becomes (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitDisplacement);
            Vector2D.Multiply(in emitDisplacement, delta, out emitDisplacement);
            Vector2D.Add(in emitterContext.Position, in emitDisplacement, out particle->EmitPosition);

            Vector2D position;
            // The emitter shape function gives a local offset. The position variance, emitter
            // offset and origin are then added before the 2x2 transform, which has no translation
            // part.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            // v keeps both random draws, because they are reused as the color-mask coordinates
            // below. The mask color then matches where the particle fell inside the variance
            // rectangle.
            v.X = random.NextFloat();
            position.X += (v.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            v.Y = random.NextFloat();
            position.Y += (v.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Position is stored relative to EmitPosition; RenderPosition is the absolute point.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Shifting by DirectionOrigin makes the launch direction point from the negated
            // DirectionOrigin through the spawn offset.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            // A zero offset is left as the zero vector rather than normalized. Such a particle
            // then gets no speed along a direction and moves only by inherited velocity and
            // forces.
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
            // Speed is applied after the transform, so any scaling in the matrix also scales the
            // launch velocity.
            variance = 1 - (random.NextFloat() * 2);
            var speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            variance = 1 - (random.NextFloat() * 2);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1 - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // Part of the emitting context's velocity is added on top, weighted by
            // SpeedInheritance.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Example: v.X of 0.5 with a mask width of 101 gives column 50. Pixels are read as
            // 32-bit values, row-major with a stride of Width.
            var maskX = (int)(v.X * (emitter.ColorMaskImageSize.Width - 1));
            var maskY = (int)(v.Y * (emitter.ColorMaskImageSize.Height - 1));
            var pmask = (uint*)(void*)emitter.ColorMaskImage;
            pmask += maskX + maskY * emitter.ColorMaskImageSize.Width;
            var maskColor = *(Color*)(void*)pmask;
            ColorF maskColorF;
            // Each byte channel of the mask pixel is scaled into a float factor, which later also
            // scales every keyframe target color in NextKeyFrame.
            maskColorF.R = maskColor.R * 0.003921569f;
            maskColorF.G = maskColor.G * 0.003921569f;
            maskColorF.B = maskColor.B * 0.003921569f;
            maskColorF.A = maskColor.A * 0.003921569f;

            variance = 1 - (random.NextFloat() * 2);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColorF.R;
            particle->ColorR *= maskColorF.R;
            // Blends the masked keyframe color with the parent context color. With
            // ColorInheritance 0.25, the result is 0.75 of its own color plus 0.25 of the
            // parent's, before variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1 - (random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1 - (random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1 - (random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1 - (random.NextFloat() * 2f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size inherits from the context in the same way as color, but is not masked.
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;
            variance = 1 - (random.NextFloat() * 2);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1 - (random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Runs one frame for the layer in three phases: update existing particles, emit each
        /// context's pending initial burst, then emit by elapsed time. Particles are appended at
        /// ParticlesCount, so emission order is also storage order.
        /// </summary>
        public override unsafe void Update(Layer layer,
            XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is converted with a factor of 0.001 into the seconds used by all physics
            // and lifetime values.
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned for the whole update, because particle pointers and indices are
            // used throughout.
            fixed (byte* bparticles = layer.ParticlesData)
            {
                var particles = (Particle13877320*)bparticles;
                var birthLayer = layer.BirthLayer;
                // One physics context on the stack is shared by every particle this frame. It
                // holds the layer time and the gravity and wind scaled once by
                // TransformPhysicsParameters.
                PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    var p = &particles[i];
                    // ProcessLifeTime adds the frame time first. A false result means the particle
                    // has reached the start time of the keyframe it was heading to.
                    if (ProcessLifeTime(p, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, p, timeInSeconds);
                    }
                    else
                    {
                        // A false result from NextKeyFrame ends the particle. It is removed by
                        // moving the last particle into slot i, so particle order is not kept, and
                        // its BirthLayer context at index i is removed with it.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, p))
                        {
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added. When i-- repeats
                            // this slot, the same frame time is counted once against the new
                            // keyframe. For example, elapsed 1.2 goes back to 1.184 and returns to
                            // 1.2 on the repeat.
                            p->ElapsedTime -= timeInSeconds;
                        }
                        // Repeats slot i. After a removal it holds the particle moved in from the
                        // end, which has not been updated yet.
                        i--;
                        continue;
                    }

                    // Syncs the paired BirthLayer context from the particle. PrevPosition keeps
                    // last frame's point, so a layer emitting from this context can place
                    // particles between the two positions.
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = p->RenderPosition;
                    emitterContext.Direction = p->Direction;
                    emitterContext.Color.R = p->ColorR;
                    emitterContext.Color.G = p->ColorG;
                    emitterContext.Color.B = p->ColorB;
                    emitterContext.Color.A = p->ColorA;
                    emitterContext.Size.X = p->RenderSizeX;
                }

                // Prepared once before any InitParticle call this frame, because InitParticle
                // calls Emit on the same function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var cemitters = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity. Because of the uint cast,
                // a negative ParticleLimit falls back to Capacity.
                var maxParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticleCount > layer.Capacity)
                {
                    maxParticleCount = layer.Capacity;
                }
                // Initial burst: each context spends its EmitParticleCount until the cap is
                // reached. Any remainder waits for a later frame. This loop does not check the
                // context's ElapsedTime, so the probability roll does not affect it.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref cemitters[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleCount)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the particle on its way to keyframe 1 and computes its per-second
                        // deltas before it is counted.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        ref var birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // The new child context gets the birth layer's initial burst count and an
                        // empty time accumulator.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // The context emits over time only if the roll passes. Otherwise its
                        // ElapsedTime starts so far below zero that later frames never bring it
                        // back above zero.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;
                // emissionRate is used as seconds per particle. EmitCount gathers elapsed time,
                // and each new particle consumes one emissionRate from it.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref cemitters[i];
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means emission is not limited by the context's age.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is a fraction of the context's lifetime. Example:
                            // LifeTime 2, start 0.25 and end 0.5 allow emission only between 0.5 s
                            // and 1 s of age. Skipped frames add nothing to EmitCount.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Example: with EmitCount 0, a frame of 0.016 s and emissionRate
                            // 0.005, the loop emits three particles, with leftovers 0.011, 0.006
                            // and 0.001. The last 0.001 s carries over.
                            var emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < maxParticleCount)
                            {
                                emitCount -= emissionRate;
                                // The leftover time divided by the frame time is the delta that
                                // spreads these particles back along the context's path. Older
                                // particles sit nearer the previous position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], (emitCount * invTimeInSeconds));
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref var birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the leftover step and Position
                                    // after it, so the child context spans the particle's first
                                    // movement.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, &particles[layer.ParticlesCount], emitCount);
                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child accumulator starts one frame length below this
                                    // particle's leftover age.
                                    birthEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // Only true when the cap stopped the loop. The backlog is reduced to
                            // less than one interval, so a burst does not pile up.
                            if (emitCount >= emissionRate) emitCount %= emissionRate;
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before the start time of keyframe
        /// KeyFrameIndex, that is, the keyframe it is heading toward.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Example: a LifeTime of 2 s and a target StartTimePercent of 0.5 keep the particle in
            // this segment while ElapsedTime is below 1 s.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer scale into the per-frame context, so
        /// StepParticle uses scaled values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies one time step. Color, size and frame move linearly by their deltas; velocity
        /// comes from forces and then moves the position. Render position and render size get blend
        /// and turbulence offsets on top.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // The deltas come from NextKeyFrame as rates per second, so each channel reaches its
            // target when the segment ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial and tangential acceleration act relative to the particle's offset from
            // EmitPosition. At a zero offset there is no direction, so both are skipped.
            var acceleration = Vector2D.Zero;
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D positionNormal = default;
                Vector2D.Normalize(in particle->Position, out positionNormal);
                // The unit offset turned by a quarter turn gives the tangential direction.
                var tangentialDir = new Vector2D(positionNormal.Y, -positionNormal.X);
                positionNormal.X *= particle->RadialAccel;
                positionNormal.Y *= particle->RadialAccel;
                tangentialDir.X *= particle->TangentialAccel;
                tangentialDir.Y *= particle->TangentialAccel;
                acceleration.X = positionNormal.X + tangentialDir.X;
                acceleration.Y = positionNormal.Y + tangentialDir.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            Vector2D magneticForce;
            // The pull grows with the distance from the particle's absolute position to
            // MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * 
                physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * 
                physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);
            Vector2D airResistance;
            // Drag is proportional to the current velocity and opposes it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistance, out acceleration);
            // Velocity is updated before position, so the new velocity moves the particle in this
            // same step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is not added to the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from EmitPosition plus Position every step. Blend and
            // turbulence offsets below therefore do not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The pull toward BlendPosition grows with the particle's age as a fraction of its
            // lifetime, times BlendAlphaMultiplier.
            var blendPercent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);

            // The turbulence map is sampled at the render position, shifted over time by
            // TurbulenceEvolution times the layer time.
            var mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // The coordinates are made non-negative, then wrapped into the map with every odd tile
            // mirrored. Example with width 100: 250 gives tile 2, so column 50; 130 gives tile 1
            // with remainder 30, which mirrors to 99 - 60 + 30 = 69.
            mapX = mapX < 0 ? -mapX : mapX;
            mapY = mapY < 0 ? -mapY : mapY;
            var mapWrapX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var mapWrapY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;
            mapX -= mapWrapX * physicsEnvironment.TurbulenceMapImageSize.Width;
            mapY -= mapWrapY * physicsEnvironment.TurbulenceMapImageSize.Height;
            mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (mapWrapX & 1);
            mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (mapWrapY & 1);
            // Turbulence ramps in linearly over TurbulenceFadeInTime and then stays at full
            // strength.
            var turbulenceFadeInPercent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFadeInPercent > 1) turbulenceFadeInPercent = 1;
            var pbuf = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            // The map has one byte per pixel. X reads row mapY and Y reads the vertically flipped
            // row in the same column, so the two axes get different values.
            turbulence.X = (pbuf + mapX)[mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (pbuf + mapX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Each byte is scaled so that 0 becomes -1 and 255 becomes 1.
            Vector2D.Multiply(in turbulence, 2.0f / 255.0f, out turbulence);
            Vector2D.Subtract(in turbulence, 1, out turbulence);
            Vector2D turbulenceDisplacement = default;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInPercent, out turbulenceDisplacement);
            Vector2D.Add(in particle->RenderPosition, in turbulenceDisplacement, out particle->RenderPosition);
            // Turbulence also changes the render size through its X value, and the render size is
            // kept at zero or above.
            var turbulenceSizeMultiplier = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInPercent;
            particle->RenderSizeX += turbulence.X * turbulenceSizeMultiplier;
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Starts the particle's next keyframe segment. For each channel flagged on the keyframe
        /// being left, it sets a per-second delta that reaches the next keyframe's value, with
        /// variance, when that segment starts. Unflagged channels get a delta of zero. Returns true
        /// when a segment was set up.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe there is no next segment; with loopback the particle restarts
            // from keyframe 0 and its elapsed time resets. A particle with no lifetime ends even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // UpdateFlags come from the departing keyframe, so the flags on the keyframe being
            // left decide which channels animate in the segment that follows.
            ref var current = ref keyframes[particle->KeyFrameIndex];
            var lastUpdateFlags = current.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var next = ref keyframes[particle->KeyFrameIndex];
            // The inverse of the time left until the next keyframe. Example: ColorA 1, target 0,
            // segment end at 2 s and elapsed 0.5 s give a delta of -1/1.5 per second.
            var invTimeInSeconds = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float variance, targetValue, deltaValue;
            if ((lastUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                // The target color is scaled by the particle's stored mask channel, so masked
                // particles stay tinted at every keyframe.
                targetValue = next.Color.R * particle->ColorMaskR;
                deltaValue = (targetValue + next.ColorVariance.R * variance - particle->ColorR) * invTimeInSeconds;
                particle->DeltaColorR = deltaValue;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((lastUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                targetValue = next.Color.G * particle->ColorMaskG;
                deltaValue = (targetValue + next.ColorVariance.G * variance - particle->ColorG) * invTimeInSeconds;
                particle->DeltaColorG = deltaValue;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((lastUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                targetValue = next.Color.B * particle->ColorMaskB;
                deltaValue = (targetValue + next.ColorVariance.B * variance - particle->ColorB) * invTimeInSeconds;
                particle->DeltaColorB = deltaValue;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((lastUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                targetValue = next.Color.A * particle->ColorMaskA;
                deltaValue = (targetValue + next.ColorVariance.A * variance - particle->ColorA) * invTimeInSeconds;
                particle->DeltaColorA = deltaValue;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((lastUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                deltaValue = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * invTimeInSeconds;
                particle->DeltaSizeX = deltaValue;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            // One draw serves both cases: the variance of the target frame, or a fresh random
            // frame speed when the frame is not keyframed.
            variance = 1 - (random.NextFloat() * 2);
            if ((lastUpdateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * variance - particle->Frame) * invTimeInSeconds;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
