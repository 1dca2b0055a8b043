/*
 * Advances one particle layer per frame and spawns its new particles, storing all of them as
 * packed Particle7585864 structs in the layer's byte buffer. Update first moves each live
 * particle: ProcessLifeTime ages it, StepParticle applies the rates and physics, and NextKeyFrame
 * either retargets it at the next keyframe or ends it, in which case the last particle is swapped
 * into its slot. Burst emission and time-based emission follow, each running InitParticle and then
 * NextKeyFrame so a new particle starts with rates toward keyframe 1. State is shared through
 * layer.ParticlesCount, the emitter contexts' counters and the random generator, whose order of
 * draws decides every result.
 */
using System;

using Evtero.Components;
using Evtero.Utils;
using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// LayerUpdater #2138293756
    /// </summary>
    public class LayerUpdater2138293756 : LayerUpdater
    {
        /// <summary>
        /// Gets a value that contains a size of one particle in memory.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills every field of a fresh particle from the emitter and keyframe 0. It leaves the
        /// Delta rates and the keyframe target unset, which is why each caller runs NextKeyFrame
        /// right after it. delta picks where along the emitter's last movement the particle
        /// appears.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            float randomNr;
            // The pattern 1 - 2*NextFloat is used for every variance here: if NextFloat returns
            // values in [0, 1), randomNr lies in (-1, 1], so each value is its base plus or minus
            // up to its variance.
            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomNr;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterBuffer, prevPositionBuffer;
            
            // EmitPosition = Position + (PrevPosition - Position) * delta. So delta 0 puts the
            // particle at the current emitter position and 1 at the previous one, e.g. Position
            // (10,0), PrevPosition (0,0) and delta 0.25 give (7.5, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPositionBuffer);
            Vector2D.Multiply(in prevPositionBuffer, delta, out prevPositionBuffer);
            Vector2D.Add(in emitterContext.Position, in prevPositionBuffer, out particle->EmitPosition);

            Vector2D position;
            // The local offset combines the emitter function's shape sample, a per-axis jitter of
            // up to PositionVariance, and the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            emitterBuffer.X = random.NextFloat();
            position.X += (emitterBuffer.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            emitterBuffer.X = random.NextFloat();
            position.Y += (emitterBuffer.X * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A B / C D) is applied, so the offset is rotated
            // or scaled but not translated. Translation comes from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            float sin, cos;
            randomNr = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees. The unit vector they give is passed through
            // the same matrix as the position, so launch directions turn with the transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomNr), out cos, out sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            // The transformed unit direction is scaled by the randomized speed, so Direction holds
            // the velocity and not just a heading.
            float variance = emitter.Speed + emitter.SpeedVariance * randomNr;
            particle->Direction.X *= variance;
            particle->Direction.Y *= variance;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomNr;

            // Part of the emitter's own velocity is added after the transform and speed scaling,
            // so this inherited part is neither rotated nor scaled.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R; 
            // A blend by ColorInheritance between the keyframe color and the emitter context
            // color: 0 keeps the keyframe and 1 takes the context. For example keyframe R 1.0,
            // context R 0.2 and inheritance 0.25 give 0.8, then the variance offset is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G; 
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B; 
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A; 
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X; 
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomNr;
            // RenderSize starts equal to Size. StepParticle later recomputes it from Size each
            // step before adding turbulence.
            particle->RenderSizeX = particle->SizeX;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y; 
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomNr;
            particle->RenderSizeY = particle->SizeY;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed get initial values here, but NextKeyFrame overwrites FrameSpeed
            // right away.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomNr;

            randomNr = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomNr;
        }

        /// <summary>
        /// Runs once per frame for the layer. Live particles are stepped or retired first, so
        /// particles born in this call are not stepped twice. Then burst counts are drained, then
        /// rate-based particles are emitted.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;
            // The reciprocal of the frame length, e.g. 62.5 for 0.016 s. Multiplying a leftover
            // time by it gives the fraction of the frame that InitParticle uses to place the
            // particle along the emitter's path.
            float bufferDelta = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned so the raw pointers stay valid for the whole update, including
            // the emission loops that write at cache[ParticlesCount].
            fixed (byte* particles = layer.ParticlesData)
            {
                Particle7585864* cache = (Particle7585864*)particles;

                // One context on the stack per call, filled before any particle is stepped and
                // shared by every StepParticle call below, including those for new particles.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount shrinks inside the loop, so the bound is read again on each pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&cache[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &cache[i], timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe. It either gets new rates
                        // toward the next one or is reported expired.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &cache[i]))
                        {
                            // Removal by swapping in the last particle keeps the array dense and
                            // does not preserve order. If i is the last slot, the copy is onto
                            // itself and the loop ends.
                            layer.ParticlesCount--;
                            cache[i] = cache[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracted because the i-- below sends the same particle through
                            // ProcessLifeTime again, which adds timeInSeconds back. Its age is
                            // therefore unchanged while it is tested against the new keyframe.
                            cache[i].ElapsedTime -= timeInSeconds;
                        }
                        // Repeats this slot, which now holds either the retargeted particle or the
                        // swapped-in one that has not been processed yet.
                        i--;
                    }
                }
                
                // Called before any emission so that InitParticle's Emit calls see prepared
                // parameters.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                
                // The emission loops stop at this limit, so the configured limit can never push
                // ParticlesCount above Capacity.
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission: queued particles are created at the current emitter position
                    // (delta 0) until the queue or the limit runs out. What is left in the queue
                    // waits for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &cache[layer.ParticlesCount], 0.0f);
                        // The result is not checked here, so the particle is counted whatever
                        // NextKeyFrame returns.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &cache[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Treated as seconds between particles: the loop below emits one particle each
                // time the accumulated time passes this value. A value of 0 or less turns off
                // timed emission.
                float timePerParticle = emitterEnvironment.EmissionRate;
                if (timePerParticle > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float bElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (bElapsedTime < 0)
                            continue;
                        // A Duration of -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration != -1f && bElapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The emission window is given as fractions of the context's LifeTime. The
                        // check is skipped when the window is the full 0 to 1 range.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // The carry from earlier frames plus this frame. For example a carry of
                        // 0.09 s, a frame of 0.03 s and a rate of 0.1 s give 0.12, so one particle
                        // is emitted with 0.02 s left over.
                        float leftDelta = emitterContext.EmitCount + timeInSeconds;
                        while (leftDelta >= timePerParticle && layer.ParticlesCount < particleLimit)
                        {
                            leftDelta -= timePerParticle;
                            // The leftover time is how long ago within this frame the particle was
                            // born. In the example, 0.02 * (1/0.03) ≈ 0.67 places it two thirds of
                            // the way back toward PrevPosition.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &cache[layer.ParticlesCount], leftDelta * bufferDelta);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &cache[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&cache[layer.ParticlesCount], layer.KeyFrames, leftDelta);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &cache[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&cache[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &cache[layer.ParticlesCount], leftDelta);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only reached when the particle limit stopped the loop early. The whole
                        // periods are dropped so the backlog does not come out as a burst in a
                        // later frame.
                        if (leftDelta >= timePerParticle)
                            leftDelta %= timePerParticle;
                        // The remaining fraction of a period is carried over to the next frame.
                        emitterContext.EmitCount = leftDelta;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and returns true while the particle has not yet reached the start of the
        /// keyframe it is heading for. For example LifeTime 2 s and a target keyframe at 0.5 give
        /// true until ElapsedTime reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Stores gravity and wind multiplied by the layer scale in the per-frame context, so
        /// StepParticle reads scaled values for every particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Color, size and frame move by their
        /// per-keyframe rates, and velocity and position move under the forces. The render position
        /// and render size are then rebuilt from scratch with blending, a Bezier path offset and
        /// turbulence.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is rebuilt from Size each step, so turbulence offsets from earlier steps
            // do not pile up.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            // Radial and tangential forces follow the particle's offset from its emit point. They
            // are skipped at an offset of exactly zero, where that offset has no direction to
            // normalize.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normal;
                Vector2D.Normalize(in particle->Position, out normal);
                // The normal rotated by 90 degrees, so positive TangentialAccel turns the particle
                // around its emit point.
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);
            
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                
                force.X = normal.X + tangential.X;
                force.Y = normal.Y + tangential.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            {
                Vector2D magneticForce;
                // The pull grows with the distance between MagneticPoint and the particle's
                // absolute position (EmitPosition + Position).
                magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
                Vector2D.Add(in force, in magneticForce, out force);
            }
            
            {
                Vector2D airResistance;
                // A drag force opposite to the velocity and proportional to it.
                airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
                Vector2D.Add(in force, in airResistance, out force);
            }

            // Velocity is updated before position, so the position step already uses this step's
            // new velocity.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and never enters Direction, so air resistance does
            // not damp it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            float particleElapsedTimePercent;

            // Blends the render position toward BlendPosition by the fraction of life lived times
            // BlendAlphaMultiplier.
            particleElapsedTimePercent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, particleElapsedTimePercent, out particle->RenderPosition);

            Vector2D cBufferPosition;
            particleElapsedTimePercent = particle->ElapsedTime / particle->LifeTime;
            // An offset along a cubic Bezier curve, sampled at the fraction of life lived, is
            // added on top of the simulated position.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, 
                in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, particleElapsedTimePercent, out cBufferPosition);
            Vector2D.Add(in particle->RenderPosition, in cBufferPosition, out particle->RenderPosition);

            // The turbulence map is sampled at the render position, shifted by TurbulenceEvolution
            // over the layer's elapsed time so the pattern drifts.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int xMod = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yMod = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            x -= xMod * physicsEnvironment.TurbulenceMapImageSize.Width;
            y -= yMod * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are mirrored, so the map repeats without seams. For example, with width
            // 256 and x = 300: xMod = 1 and x becomes 44, then 44 + (255 - 88) = 211, which is 255
            // - 44.
            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (xMod & 1);
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (yMod & 1);
            
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
            // life and is capped at full strength.
            float turbulenceMultiplier = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceMultiplier > 1.0f)
                turbulenceMultiplier = 1.0f;

            byte* pixels = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D colorBuffer;
            
            // The map is read as one byte per pixel with rows of Width bytes. X comes from row y
            // and Y from the vertically mirrored row, so the two axes get different values.
            colorBuffer.X = (pixels + x)[y * physicsEnvironment.TurbulenceMapImageSize.Width];
            colorBuffer.Y = (pixels + x)[
                (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * 
                physicsEnvironment.TurbulenceMapImageSize.Width];
            
            // Maps each byte from 0–255 onto -1 to 1: 0 gives -1, 255 gives 1, and 127.5 would
            // give 0.
            Vector2D.Multiply(in colorBuffer, 1.0f / 127.5f, out colorBuffer);
            Vector2D.Subtract(in colorBuffer, 1.0f, out colorBuffer);

            
            Vector2D positionBuffer;
            Vector2D.Multiply(in colorBuffer, physicsEnvironment.TurbulenceAffectPosition * turbulenceMultiplier, out positionBuffer);
            Vector2D.Add(in particle->RenderPosition, in positionBuffer, out particle->RenderPosition);

            float sizeBuffer;
            sizeBuffer = physicsEnvironment.TurbulenceAffectSize * turbulenceMultiplier;
            particle->RenderSizeX += colorBuffer.X * sizeBuffer;
            // Negative turbulence can shrink a particle but not below zero size.
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
            particle->RenderSizeY += colorBuffer.Y * sizeBuffer;
            if (particle->RenderSizeY < 0)
                particle->RenderSizeY = 0;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // On the last key frame a looping emitter restarts the particle's timeline, while a
            // non-looping one reports that the particle has expired. A particle with no lifetime
            // expires even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }

            // The update flags come from the keyframe being left, so they decide which values
            // change on the way to the next keyframe.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float timeBuffer, randomBuffer, colorBuffer, nextKeyFrameColorr, nextKeyFrameColorg, nextKeyFrameColorb, nextKeyFrameColora, nextKeyFrameSizeXr, nextKeyFrameSizeYr;

            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the time left until the next keyframe. Each rate then reaches its
            // target exactly when that keyframe starts. For example ColorA 1 → 0 with the keyframe
            // at 1.0 s and ElapsedTime 0.2 s gives a rate of -1.25 per second.
            timeBuffer = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // The target gets its own variance draw each time, so every particle and every
                // loop aims at a slightly different value. A disabled channel keeps its current
                // value with a rate of 0.
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                colorBuffer = nextKeyframe.Color.R;
                particle->DeltaColorR = (
                    colorBuffer + 
                    nextKeyframe.ColorVariance.R * randomBuffer - 
                    particle->ColorR) * timeBuffer;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                colorBuffer = nextKeyframe.Color.G;
                particle->DeltaColorG = (
                    colorBuffer + 
                    nextKeyframe.ColorVariance.G * randomBuffer - 
                    particle->ColorG) * timeBuffer;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                colorBuffer = nextKeyframe.Color.B;
                particle->DeltaColorB = (
                    colorBuffer + 
                    nextKeyframe.ColorVariance.B * randomBuffer - 
                    particle->ColorB) * timeBuffer;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                colorBuffer = nextKeyframe.Color.A;
                particle->DeltaColorA = (
                    colorBuffer + 
                    nextKeyframe.ColorVariance.A * randomBuffer - 
                    particle->ColorA) * timeBuffer;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (
                    nextKeyframe.Size.X + 
                    nextKeyframe.SizeVariance.X * randomBuffer - 
                    particle->SizeX) * timeBuffer;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomBuffer = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (
                    nextKeyframe.Size.Y + 
                    nextKeyframe.SizeVariance.Y * randomBuffer - 
                    particle->SizeY) * timeBuffer;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // Drawn before the branch, so exactly one frame-related value is taken from the
            // generator whichever branch runs.
            randomBuffer = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (
                    nextKeyframe.Frame + 
                    nextKeyframe.FrameVariance * randomBuffer - 
                    particle->Frame) * timeBuffer;
            }
            else
            {
                // Without a Frame target, the animation runs at the emitter's randomized frame
                // speed instead of being steered toward a keyframe frame.
                particle->FrameSpeed = 
                    emitter.FrameSpeed + 
                    emitter.FrameSpeedVariance * randomBuffer;
            }
            return true;
        }
    }
}
