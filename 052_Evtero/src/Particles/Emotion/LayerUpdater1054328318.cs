/*
 * Advances one particle layer by a frame and emits new particles into it, with each particle
 * stored as a fixed-size struct in the layer's byte buffer. Update first ages every live particle:
 * it steps the physics while a particle is inside its current keyframe segment, moves it to the
 * next keyframe when that segment ends, and removes it when no keyframe is left. A removed
 * particle becomes an emitter context on the death layer, which passes on its position, velocity,
 * color, size and lifetime. Each emitter context then gets its one-off initial burst and its
 * rate-based emission. InitParticle sets the start values, NextKeyFrame sets per-second deltas
 * toward the next keyframe, and StepParticle applies those deltas together with the forces.
 */
using System;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054328318 : LayerUpdater
    {
        /// <summary>
        /// The layer's byte buffer holds particles of this struct size back to back; Update reads
        /// it as a particle array.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Builds a new particle in place from the emitter settings, keyframe 0 and the emitter
        /// context. Each varied value is base plus variance times a fresh random in [-1, 1]. The
        /// particle's deltas are not set here, so callers run NextKeyFrame afterwards. delta is the
        /// fraction of the frame to move the emit point back toward the context's previous
        /// position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D originalPosition;
            Vector2D floatX;

            ref Emitter settings = ref layer.Emitter;
            float variance = 1.0f - random.NextFloat() * 2;

            particle->LifeTime = settings.LifeTime + settings.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D dPos = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
            // particle spawns at the current position, and with delta 0.5 it spawns halfway back
            // along the emitter's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out dPos);
            Vector2D.Multiply(in dPos, delta, out dPos);
            Vector2D.Add(in emitterContext.Position, in dPos, out particle->EmitPosition);

            // The emitter function gives the shape-based offset, and position variance and the
            // emitter offset relative to origin are added to it.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out originalPosition);

            // Both random draws in floatX are kept, because they also pick the color-mask pixel
            // below. That ties the sampled mask color to where the particle landed inside the
            // variance box.
            floatX.X = random.NextFloat();

            originalPosition.X += (floatX.X * 2 - 1) * settings.PositionVariance.X;
            originalPosition.X += settings.EmitterPosition.X - origin.X;

            floatX.Y = random.NextFloat();

            originalPosition.Y += (floatX.Y * 2 - 1) * settings.PositionVariance.Y;
            originalPosition.Y += settings.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied. Position stays an offset from
            // EmitPosition, and the render position is their sum.
            particle->Position.X = transform.A * originalPosition.X + transform.B * originalPosition.Y;
            particle->Position.Y = transform.C * originalPosition.X + transform.D * originalPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1.0f - random.NextFloat() * 2;
            // Angle is in degrees. The unit direction goes through the same transform as the
            // position, so rotation and mirroring affect both alike.
            MathHelper.CosSin(MathHelper.ToRadians(settings.Angle + settings.AngleVariance * variance), out float cosValue, out float sinValue);
            particle->Direction.X = transform.A * cosValue + transform.B * sinValue;
            particle->Direction.Y = transform.C * cosValue + transform.D * sinValue;

            variance = 1.0f - random.NextFloat() * 2;
            float speed = settings.Speed + settings.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1.0f - random.NextFloat() * 2;
            particle->RadialAccel = settings.RadialAccel + settings.RadialAccelVariance * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = settings.TangentialAccel + settings.TangentialAccelVariance * variance;

            // Adds the context's own velocity scaled by SpeedInheritance, for example the velocity
            // of a dying particle that spawned this context.
            particle->Direction.X += emitterContext.Direction.X * settings.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * settings.SpeedInheritance;

            // Maps the saved random draws to pixel coordinates. For example, a width of 64 and
            // floatX.X of 0.5 gives column 31.
            int currentX = (int)(floatX.X * (settings.ColorMaskImageSize.Width - 1));
            int currentY = (int)(floatX.Y * (settings.ColorMaskImageSize.Height - 1));

            // Pointer arithmetics, bleh.
            uint* imagePixelData = (uint*)(void*)(IntPtr)settings.ColorMaskImage;
            // Row-major lookup: the pixel index is x + y * width, read as one 32-bit ARGB value.
            imagePixelData += currentX + currentY * settings.ColorMaskImageSize.Width;
            Color colorData;
            colorData.Argb = *imagePixelData;

            ColorF colorScale;

            // Converts each 0-255 channel to a 0-1 scale. The scale is also kept on the particle,
            // so later keyframe colors are tinted the same way.
            colorScale.R = colorData.R * (1 / 255.0f);
            colorScale.G = colorData.G * (1 / 255.0f);
            colorScale.B = colorData.B * (1 / 255.0f);
            colorScale.A = colorData.A * (1 / 255.0f);


            variance = 1.0f - random.NextFloat() * 2;
            // Keyframe color times mask, blended with the context color by ColorInheritance, plus
            // variance. For example, key 1.0, mask 0.5, inheritance 0.25 and context 0.8 give 0.5
            // * 0.75 + 0.8 * 0.25 = 0.575.
            particle->ColorR = layer.KeyFrames[0].Color.R;

            particle->ColorMaskR = colorScale.R;
            particle->ColorR *= colorScale.R;
            particle->ColorR = particle->ColorR * (1.0f - settings.ColorInheritance) + emitterContext.Color.R * settings.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;

            particle->ColorMaskG = colorScale.G;
            particle->ColorG *= colorScale.G;
            particle->ColorG = particle->ColorG * (1.0f - settings.ColorInheritance) + emitterContext.Color.G * settings.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;

            particle->ColorMaskB = colorScale.B;
            particle->ColorB *= colorScale.B;
            particle->ColorB = particle->ColorB * (1.0f - settings.ColorInheritance) + emitterContext.Color.B * settings.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;

            particle->ColorMaskA = colorScale.A;
            particle->ColorA *= colorScale.A;
            particle->ColorA = particle->ColorA * (1.0f - settings.ColorInheritance) + emitterContext.Color.A * settings.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size mixes with the context size in the same way as color does, but without the
            // mask.
            particle->SizeX = particle->SizeX * (1.0f - settings.SizeInheritance) + emitterContext.Size.X * settings.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1.0f - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1.0f - random.NextFloat() * 2;
            particle->FrameSpeed = settings.FrameSpeed + settings.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. The pass order is: age and retire particles, prepare the
        /// emitter function, run the initial bursts, then run the timed emission.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaSeconds = frameTime * (1.0f / 1000);
            // Turns leftover seconds into a fraction of this frame for InitParticle's
            // spawn-position interpolation.
            float deltaInverse = 1.0f / deltaSeconds;

            layer.ElapsedTime += deltaSeconds;

            // The buffer is pinned for the whole pass because particles are read and written
            // through raw pointers.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesData;
                Layer deathLayer = layer.DeathLayer;

                // Stack-allocate for align 4
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;

                // Scale gravity and wind once for all particles
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);

                // The loop bound is read on every pass because removals inside the loop shrink
                // ParticlesCount.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not yet reached the start time of its current
                    // target keyframe, so it is only simulated.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, environmentContext, particles + i, deltaSeconds);
                    }
                    else
                    {
                        // The segment ended. NextKeyFrame either targets the next keyframe, loops
                        // back to keyframe 0, or reports that the particle is finished.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // No keyframes available, spawn particles to other layer and remove from current one
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so particles spawned from this context
                            // get no back-interpolation on their first emission.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;

                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;

                            // The death layer's initial burst count is queued here and spent
                            // during that layer's own Update.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue is the most negative float. Adding frame times never
                            // brings it to zero, so this context only ever gives its initial
                            // burst.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last particle fills slot i, which does not keep
                            // order. When i is already the last slot, it copies onto itself.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes off this frame's time, because the retry through i-- calls
                            // ProcessLifeTime again with the same deltaSeconds. After a loopback
                            // reset, this leaves exactly 0 once it is added back.
                            particles[i].ElapsedTime -= deltaSeconds;
                        }

                        // Retries slot i. It now holds either the swapped-in particle or the same
                        // particle with a new keyframe, which may also end within this frame.
                        i--;
                    }
                }

                // Prepare emitter function for per-frame use
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Cache emitter contexts
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Restrict particles to reach limits
                uint emitCountLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // ParticleLimit is cast to uint, so a negative limit becomes huge and is then
                // capped by Capacity. This keeps every write to particles[ParticlesCount] inside
                // the buffer.
                if (emitCountLimit > layer.Capacity)
                {
                    emitCountLimit = layer.Capacity;
                }

                // Initial particle emittering
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Spends the queued burst one particle at a time. If the limit stops the loop,
                    // the rest stays queued for the next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < emitCountLimit)
                    {
                        // A delta of 0 spawns the particle at the context's current position, and
                        // it has no aging here.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Timely particle emittering
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is compared with elapsed seconds, so it works as seconds per
                // particle, and zero or less turns timed emission off.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += deltaSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // If emitter is still within its duration
                        if (environment.Duration == -1 || elapsedTime <= environment.Duration)
                        {
                            // The emission window is a fraction of the context's LifeTime, which
                            // for death-layer contexts is the dead particle's lifetime. A window
                            // of 0 to 1 skips the check.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float minimum = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float maximum = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < minimum || emitterContext.ElapsedTime > maximum)
                                {
                                    continue;
                                }
                            }

                            // An accumulator of time owed. For example, a carry of 0.01, a frame
                            // of 0.016 and a rate of 0.005 give 0.026, which makes five particles
                            // with 0.021, 0.016, 0.011, 0.006 and 0.001 s left over.
                            float emitAvailable = emitterContext.EmitCount + deltaSeconds;
                            while (emitAvailable >= emissionRate && layer.ParticlesCount < emitCountLimit)
                            {
                                emitAvailable -= emissionRate;
                                // How far in this frame this particle should start simulation.  How? by shifting back trying to pull forth elapsed time since emit
                                // So, there will be 0 elapsed time if we just emitted, but we emitted in current frame and thus we have time remaining from this frame
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitAvailable * deltaInverse);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitAvailable);
                                // Keeps moving through keyframes while the aged particle
                                // overshoots them. If NextKeyFrame reports the end, the slot is
                                // not counted and the next iteration reuses it.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Step the particle position in case it did not expire
                                    StepParticle(in layer.PhysicsEnvironment, environmentContext, &particles[layer.ParticlesCount], emitAvailable);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the particle limit stopped the loop. The modulo drops
                            // the backlog to less than one particle, so a later burst cannot catch
                            // up. For example, 0.026 with a rate of 0.005 becomes 0.001.
                            if (emitAvailable >= emissionRate)
                            {
                                emitAvailable %= emissionRate;
                            }
                            emitterContext.EmitCount = emitAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and returns true while the particle is still before its target keyframe's
        /// start time. For example, a LifeTime of 2 and a StartTimePercent of 0.5 put the boundary
        /// at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the draw scale once per Update, and StepParticle reads the
        /// scaled copies from the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D wind = environment.Wind;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
            Vector2D.Multiply(in scaleValue, in wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. It applies the keyframe deltas, builds the
        /// force sum, updates velocity before position, adds wind straight to position, and then
        /// blends the render position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // Interpolate colors
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D totalForce = Vector2D.Zero;

            // Radial force points along the offset from the emit point, and tangential force is
            // perpendicular to it as (y, -x). Both are skipped at the emit point itself.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D calcPos = default;
                Vector2D.Normalize(in particle->Position, out calcPos);
                Vector2D calcTangVector = new Vector2D(calcPos.Y, -calcPos.X);

                calcPos.X *= particle->RadialAccel;
                calcPos.Y *= particle->RadialAccel;

                calcTangVector.X *= particle->TangentialAccel;
                calcTangVector.Y *= particle->TangentialAccel;

                // Prevent NaN
                totalForce.X = calcPos.X + calcTangVector.X;
                totalForce.Y = calcPos.Y + calcTangVector.Y;
            }

            totalForce.X += context->Gravity.X;
            totalForce.Y += context->Gravity.Y;

            Vector2D magnetForce;
            // Pull toward MagneticPoint grows linearly with distance from the particle's world
            // position.
            magnetForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in totalForce, in magnetForce, out totalForce);

            Vector2D airResistance;

            // Drag grows with velocity and points against it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in totalForce, in airResistance, out totalForce);

            // Velocity is updated first and the new velocity moves the position, so force takes
            // effect in the same step.
            particle->Direction.X += totalForce.X * timeInSeconds;
            particle->Direction.Y += totalForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend weight is the life fraction times the multiplier. For example, 0.5 s of a 2 s
            // life with a multiplier of 0.4 mixes by 0.1 toward BlendPosition.
            float BlendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D blendPosition = physicsEnvironment.BlendPosition;
            Vector2D.Mix(in particle->RenderPosition, in blendPosition, BlendAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Targets the following keyframe and sets per-second deltas so that each flagged value
        /// reaches that keyframe's value when the particle reaches its start time. The UpdateFlags
        /// of the keyframe being left decide which values change.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // At the last keyframe a looping emitter restarts from keyframe 0 with elapsed time
            // reset; otherwise false tells the caller the particle is finished. A particle with no
            // lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The flags come from the keyframe being left, not from the target one.
            ref KeyFrame2 old = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = old.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
            // Create per-frame deltas for interpolation
            float div = 1f / (frame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float variance, value;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                // Target colors are tinted by the mask picked at spawn, so the mask tint lasts
                // through every keyframe.
                value = frame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (value + (frame.ColorVariance.R * variance) - particle->ColorR) * div;
            }
            else
            {
                // Unflagged values are held constant until the next keyframe change.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                value = frame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (value + (frame.ColorVariance.G * variance) - particle->ColorG) * div;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                value = frame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (value + (frame.ColorVariance.B * variance) - particle->ColorB) * div;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                value = frame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (value + (frame.ColorVariance.A * variance) - particle->ColorA) * div;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (frame.Size.X + (frame.SizeVariance.X * variance) - particle->SizeX) * div;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2f;
                particle->DeltaRotate = (frame.Rotate + (frame.RotateVariance * variance) - particle->Rotate) * div;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // Drawn outside the branch, so this call uses the same number of random draws
            // whichever way the flag goes.
            variance = 1.0f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set to land on the keyframe's frame. Without
                // it, the emitter's base speed with variance is drawn again.
                particle->FrameSpeed = (frame.Frame + (frame.FrameVariance * variance) - particle->Frame) * div;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
