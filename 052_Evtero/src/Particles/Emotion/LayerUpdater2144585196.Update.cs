/*
 * Advances one layer by a frame given in milliseconds. Live particles in the pinned
 * layer.ParticlesData are visited first. ProcessLifeTime ages each one, and while it stays before
 * its target keyframe StepParticle applies color, size, frame and physics. Once a particle passes
 * that keyframe, NextKeyFrame either sets deltas toward the following keyframe or reports that the
 * particle has ended, and an ended particle is removed by moving the last one into its slot. Then
 * each emitter context's pending burst count is spawned, and finally timed emission spawns a
 * particle every EmissionRate seconds and carries leftover time between frames in EmitCount; no
 * spawn happens once ParticlesCount reaches the limit.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    partial class LayerUpdater2144585196
    {
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 20 gives 0.02 s and fps 50, and fps later turns
            // leftover seconds into frame fractions for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float fps = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle13877320*)particlesData;

                // One context per call holds the scaled gravity and wind and the layer's elapsed
                // time, shared by every particle stepped this frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time to the particle's clock before its test,
                    // so true means the particle is still heading toward its current target
                    // keyframe.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            //Remove
                            --layer.ParticlesCount;
                            // Swap-remove: the last particle fills slot i, so particle order is
                            // not kept.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the aging that the recheck will add again, so the particle
                            // ages by one frame in total even if it crosses several keyframes.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot i. After a removal it holds the moved particle, which has
                        // not been processed this frame; after a keyframe change it is the same
                        // particle, checked against its new target.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // Capping at layer.Capacity keeps ParticlesCount, and so every write at particles
                // + ParticlesCount, within that count.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    // Burst particles spawn at the current position (delta 0) and are not aged.
                    // Whatever the limit blocks stays in EmitParticleCount for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);

                        // Moves from keyframe 0 toward keyframe 1 and sets the deltas; the result
                        // is not checked here, and the particle is counted anyway.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;

                // EmissionRate acts as the number of seconds between particles: 0.01 spawns one
                // every 10 ms, and 0 or below turns timed emission off.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        // A Duration of -1 means no limit; otherwise emission stops once the
                        // context is older than Duration.
                        if (emitterEnvironment.Duration == -1f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                // The window is a fraction of the context's LifeTime: LifeTime 2
                                // with 0.25 and 0.5 emits only between 0.5 s and 1 s. Skipping
                                // leaves EmitCount unchanged, so no time is banked outside the
                                // window.
                                var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }


                            // Example: EmitCount 0.004, a frame of 0.02 s and a rate of 0.01 give
                            // 0.024. Two particles spawn, with leftovers 0.014 and 0.004, and
                            // 0.004 is carried over.
                            var timeStep = emitterContext.EmitCount + timeInSeconds;

                            while (timeStep >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeStep -= emissionRate;

                                // The leftover time is how long ago in this frame the particle
                                // spawned: 0.014 s at 50 fps gives delta 0.7, which places it 70%
                                // of the way back toward the previous position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, timeStep * fps);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeStep);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Applies the leftover time once as a physics step. A particle
                                    // that is not kept leaves its slot to be overwritten by the
                                    // next spawn.
                                    StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, timeStep);

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped the loop, whole intervals are dropped: 0.035
                            // with a rate of 0.01 keeps 0.005, so a blocked backlog does not burst
                            // out later.
                            if (timeStep >= emissionRate)
                            {
                                timeStep %= emissionRate;
                            }

                            emitterContext.EmitCount = timeStep;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// KeyFrameIndex points at the keyframe the particle is moving toward, and its
        /// StartTimePercent times LifeTime is the absolute time at which it is reached. LifeTime 2
        /// and a start of 0.5 keep the result true until 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by scale once per frame, so StepParticle uses the scaled values
        /// without recomputing them for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle13877320* particle, float timeInSeconds)
        {
            // Linear animation toward the target keyframe, using the per-second deltas that
            // NextKeyFrame set.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX restarts from SizeX on each step because turbulence below adds its
            // offset to the rendered size only.
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D emitForce = Vector2D.Zero;

            //Radial acceleration
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // The radial force points along the particle's offset from its emit point, outward
                // for a positive RadialAccel, and the tangential force is that direction turned a
                // right angle. At exactly zero offset there is no direction, so both are skipped.
                Vector2D.Normalize(in particle->Position, out var radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                emitForce.X = radial.X + tangential.X;
                emitForce.Y = radial.Y + tangential.Y;
            }

            //Gravity
            emitForce.X += context->Gravity.X;
            emitForce.Y += context->Gravity.Y;

            //Magnetism
            Vector2D magnetic;
            // Magnetism pulls toward MagneticPoint in proportion to the distance from the
            // particle's world position, EmitPosition plus Position, like a spring.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
                * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
                * physicsEnvironment.MagneticForce;

            Vector2D.Add(in emitForce, in magnetic, out emitForce);

            Vector2D airResistance;
            // Air resistance opposes the current velocity, in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in emitForce, in airResistance, out emitForce);


            // Velocity is updated first, and the new velocity then moves the position. Wind moves
            // the position directly, so air resistance never damps it.
            particle->Direction.X += emitForce.X * timeInSeconds;
            particle->Direction.Y += emitForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from the simulated position on each step, so the blend,
            // curve and turbulence offsets below never accumulate.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Age as a fraction of life, times BlendAlphaMultiplier, weights the pull of the
            // rendered position toward BlendPosition.
            var blendAlpharation = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpharation, out particle->RenderPosition);

            var positionCBInterpolation = (particle->ElapsedTime / particle->LifeTime);

            // A cubic Bezier through StartPoint, CPoint1, CPoint2 and EndPoint is sampled at the
            // particle's life fraction and added as an offset.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, positionCBInterpolation, out var cbPosition);
            Vector2D.Add(in particle->RenderPosition, in cbPosition, out particle->RenderPosition);

            // The sampling coordinates drift with the layer's elapsed time, so the turbulence
            // field changes over the layer's life.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int xStep = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yStep = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            int xShift = x - xStep * physicsEnvironment.TurbulenceMapImageSize.Width;
            int yShift = y - yStep * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Mirror-repeat, where odd tiles are flipped: with width 100 and x 130, xStep is 1 and
            // xShift 30, which becomes 30 + (99 - 60) = 69, that is 99 - 30.
            xShift += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xShift << 1)) * (xStep & 1);
            yShift += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yShift << 1)) * (yStep & 1);

            // Turbulence ramps in over TurbulenceFadeInTime seconds of the particle's age and is
            // clamped at full strength.
            var turbulenceAffectionAlpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceAffectionAlpha > 1) turbulenceAffectionAlpha = 1;

            var turbulenceMapImage = (byte*)(nint)physicsEnvironment.TurbulenceMapImage;

            Vector2D affect;
            // X comes from the pixel and Y from the vertically mirrored row of the same byte map.
            affect.X = turbulenceMapImage[xShift + yShift * physicsEnvironment.TurbulenceMapImageSize.Width];
            affect.Y = turbulenceMapImage[xShift + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yShift) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps bytes 0..255 to -1..1: 255 gives 1 and 0 gives -1.
            Vector2D.Multiply(in affect, 2 / 255.0f, out affect);
            Vector2D.Subtract(in affect, 1.0f, out affect);

            Vector2D.Multiply(in affect, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffectionAlpha, out var affectPosition);
            Vector2D.Add(in particle->RenderPosition, in affectPosition, out particle->RenderPosition);

            float affectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceAffectionAlpha;

            // Size turbulence uses the X sample only, and the result is clamped so the rendered
            // size never goes negative.
            particle->RenderSizeX += affect.X * affectSize;

            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe the particle ends unless Loopback is on, there are at least two
            // keyframes and LifeTime is positive. Looping restarts its clock at keyframe 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var frame0 = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left choose which properties animate over this
            // segment; unflagged properties get a zero delta and hold their value.
            var flags = frame0.UpdateFlags;

            particle->KeyFrameIndex++;

            float timeInverse, variance01, deltaValue;

            ref var frame1 = ref keyframes[particle->KeyFrameIndex];


            // This is the inverse of the time left until the next keyframe starts, so each delta
            // reaches its target exactly then. ColorR 0.2 heading to 0.8 with 0.5 s left gives 1.2
            // per second.
            timeInverse = 1 / (frame1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);


            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance01 = 1.0f - random.NextFloat() * 2.0f;

                // Color targets are scaled by the mask stored at spawn, which keeps the mask's
                // tint across keyframes.
                deltaValue = frame1.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = ((deltaValue + frame1.ColorVariance.R * variance01) - particle->ColorR) * timeInverse;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance01 = 1.0f - random.NextFloat() * 2.0f;

                deltaValue = frame1.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = ((deltaValue + frame1.ColorVariance.G * variance01) - particle->ColorG) * timeInverse;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance01 = 1.0f - random.NextFloat() * 2.0f;

                deltaValue = frame1.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = ((deltaValue + frame1.ColorVariance.B * variance01) - particle->ColorB) * timeInverse;

            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance01 = 1.0f - random.NextFloat() * 2.0f;

                deltaValue = frame1.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = ((deltaValue + frame1.ColorVariance.A * variance01) - particle->ColorA) * timeInverse;

            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance01 = 1.0f - random.NextFloat() * 2.0f;
                // Size targets get variance but no mask.
                particle->DeltaSizeX = ((frame1.Size.X + frame1.SizeVariance.X * variance01) - particle->SizeX) * timeInverse;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This draw happens whether or not Frame is flagged, and it serves both branches
            // below.
            variance01 = 1.0f - random.NextFloat() * 2.0f;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // Sets FrameSpeed so that Frame reaches the target frame at the keyframe; without
                // the flag, a fresh speed is drawn from the emitter's values.
                particle->FrameSpeed = (frame1.Frame + frame1.FrameVariance * variance01 - particle->Frame) * timeInverse;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance01;
            }

            return true;

        }

    }
}
