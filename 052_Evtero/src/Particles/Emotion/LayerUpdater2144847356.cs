/*
 * Runs one particle layer per frame: it ages and moves the existing particles, removes those past
 * their last keyframe, then creates new ones from queued bursts and from a timed emission rate.
 * All of this happens inside the layer's raw ParticlesData buffer, read as Particle14139464
 * records. Update drives the flow. InitParticle seeds a particle from the emitter and keyframe 0,
 * and NextKeyFrame turns the gap to the next keyframe into per-second rates. ProcessLifeTime tells
 * whether the current keyframe span is still running, and StepParticle applies those rates plus
 * physics and builds the render-only position and size. Live particles stay packed in slots
 * 0..ParticlesCount-1, and layer.ParticlesCount is rewritten on every add or removal.
 */
using System;
using Evtero.Particles.Emotion;

using System.Drawing;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2144847356
        : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record; Update casts layer.ParticlesData to a packed
        /// Particle14139464 array and indexes it in units of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particle14139464);
        }

        /// <summary>
        /// Fills a fresh slot from the emitter settings, the emitter context and keyframe 0. Here
        /// delta is a fraction of the frame, not a time: 0 puts EmitPosition at the context's
        /// current Position and 1 at PrevPosition, so particles born earlier in the frame trail
        /// back along the emitter's path. It writes no Delta rates and leaves KeyFrameIndex at 0,
        /// so NextKeyFrame must follow.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D randomVector;       
            ref var emitter = ref layer.Emitter;
            float random0to1;

            // Signed factor 1 - 2r from one random draw: r = 0 gives +1 and r = 0.5 gives 0. Every
            // variance below uses this pattern. For example, LifeTime 2, variance 0.5 and r = 0.25
            // give 2 + 0.5 * 0.5 = 2.25.
            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random0to1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Computes Position + (PrevPosition - Position) * delta. With delta 0.25 the emit
            // point sits a quarter of the way back toward the previous emitter position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var oldEmitterPosition);
            Vector2D.Multiply(in oldEmitterPosition, delta, out oldEmitterPosition);
            Vector2D.Add(in emitterContext.Position, in oldEmitterPosition, out particle->EmitPosition);

            // Emit yields a shape-local offset. Per-axis jitter and the emitter offset relative to
            // origin are added to it before the matrix is applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var position);

            // The raw draw is kept in randomVector and reused below to pick the color-mask pixel,
            // so jitter and mask column are tied: r = 0 gives the largest negative X offset and
            // column 0.
            randomVector.X = random.NextFloat();
            position.X += (randomVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomVector.Y = random.NextFloat();
            position.Y += (randomVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, with no translation. Position stays an
            // offset from EmitPosition, which physics steps from, while RenderPosition is the
            // drawn point.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            float angleSin, angleCos;
            // The angle is converted from degrees to radians. The two outputs become the X and Y
            // of the launch vector before the transform rotates it.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random0to1),
                out angleSin, out angleCos);

            // Direction holds the velocity: the transformed launch vector is scaled by the
            // randomized speed, and then the emitter's own motion is added, weighted by
            // SpeedInheritance.
            particle->Direction.X = transform.A * angleSin + transform.B * angleCos;
            particle->Direction.Y = transform.C * angleSin + transform.D * angleCos;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * random0to1;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random0to1;
            
            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random0to1;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the saved draws onto the mask. With Width 64 and r = 0.5, the column is
            // (int)(0.5 * 63) = 31. The mask is read as row-major 32-bit pixels, with Width pixels
            // per row.
            var tempX = (int)(randomVector.X * (emitter.ColorMaskImageSize.Width - 1));
            var tempY = (int)(randomVector.Y * (emitter.ColorMaskImageSize.Height - 1));
            var colorPtr =
                (uint*)emitter.ColorMaskImage;
            colorPtr += tempX + tempY * emitter.ColorMaskImageSize.Width;
            
            var tempColor = default(Color);
            tempColor.Argb = *colorPtr;
            ColorF color;
            // Mask channels are scaled to 0..1 so they can multiply the keyframe colors.
            color.R = tempColor.R * (1.0f / 255.0f);
            color.G = tempColor.G * (1.0f / 255.0f);
            color.B = tempColor.B * (1.0f / 255.0f);
            color.A = tempColor.A * (1.0f / 255.0f);

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            // For each channel, the keyframe 0 color is multiplied by the mask and blended with
            // the context color by ColorInheritance (0 keeps the particle's own, 1 takes the
            // emitter's), then variance is added. For example, key 1.0, mask 0.5, inheritance 0.25
            // and context 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575. The mask channel is stored so
            // NextKeyFrame scales later targets by it too.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = color.R;
            particle->ColorR *= color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) +
                emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random0to1;
            
            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = color.G;
            particle->ColorG *= color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) +
                emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random0to1;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = color.B;
            particle->ColorB *= color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) +
                emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random0to1;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = color.A;
            particle->ColorA *= color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) +
                emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random0to1;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;            
            
            // Size follows the color recipe without the mask. RenderSizeX starts equal to it and
            // is later offset by turbulence in StepParticle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) +
                emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0to1;
            particle->RenderSizeX = particle->SizeX;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate +
                layer.KeyFrames[0].RotateVariance * random0to1;
            
            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed seed the sprite animation; NextKeyFrame replaces FrameSpeed
            // whenever it advances the particle.
            particle->Frame = layer.KeyFrames[0].Frame +
                layer.KeyFrames[0].FrameVariance * random0to1;

            random0to1 = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed +
                emitter.FrameSpeedVariance * random0to1;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds (16 becomes 0.016 s) in three passes over
        /// the pinned buffer: update live particles, emit queued bursts, then emit by rate. The
        /// count is kept in a local and copied into layer.ParticlesCount after each change.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            var delta = frameTime * 0.001f;
            var inverseDelta = 1.0f / delta;
            layer.ElapsedTime += delta;

            // Pinning stops the managed array from moving while raw pointers index it; every
            // particle access in this method sits inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesData;

                // Update context
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                // The context carries the layer time for turbulence evolution, plus gravity and
                // wind already scaled. It is built once per frame and shared by every StepParticle
                // call, including those for particles emitted later in this frame.
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update particles
                uint i, particlesCount = (uint)layer.ParticlesCount;
                for (i = 0; i < particlesCount; i++)
                {
                    // True means the particle is still inside its keyframe span after aging by
                    // delta; false means it has reached the next keyframe's start time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], delta);
                    }
                    else
                    {
                        // Removal moves the last live particle into slot i. The order is lost but
                        // the array stays packed, and the moved particle has not yet been updated
                        // this frame.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            particlesCount--;
                            layer.ParticlesCount = (int)particlesCount;
                            particles[i] = particles[particlesCount];
                        }
                        else
                        {
                            // The particle has moved to its next keyframe. Its age increase is
                            // undone so the retry at the same slot adds delta exactly once.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Revisits slot i. At i = 0 the unsigned decrement wraps to uint.MaxValue
                        // and the loop's i++ wraps back to 0, which relies on unchecked
                        // arithmetic.
                        i--;
                    }
                }

                // Emit particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContextsSpan = layer.EmitterContexts;

                // The cap is the smaller of the environment limit and Capacity, so emission never
                // writes past Capacity slots.
                var emitMaxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitMaxParticles > layer.Capacity)
                    emitMaxParticles = layer.Capacity;

                uint emittersCount = (uint)layer.EmittersCount;
                for (i = 0; i < emittersCount; i++)
                {
                    ref var emitterContext = ref emitterContextsSpan[(int)i];
                    // Queued burst particles are placed at the emitter's current position
                    // (fraction 0) with no aging. If the cap is hit, the rest of EmitParticleCount
                    // stays queued for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && particlesCount < emitMaxParticles)
                    {
                        InitParticle(
                            random, layer, ref emitterContext,
                            origin, transform,
                            &particles[particlesCount],
                            0);

                        // Set the current keyFrame index.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particlesCount]);

                        layer.ParticlesCount = (int)++particlesCount;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit new particles from emitters
                var emitterEnv = layer.EmitterEnvironment;
                // EmissionRate acts as an interval in seconds, not a count: each context collects
                // time in EmitCount and emits one particle per full interval.
                var emitCountMax = emitterEnv.EmissionRate;
                if (emitCountMax > 0)
                {
                    for (i = 0; i < emittersCount; i++)
                    {
                        ref var emitterContext2 = ref emitterContextsSpan[(int)i];
                        emitterContext2.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext2.ElapsedTime < 0) continue;
                        // Duration -1 means the context emits for as long as it lives; otherwise
                        // emission stops once its age passes Duration.
                        if (emitterEnv.Duration == -1 || emitterContext2.ElapsedTime <= emitterEnv.Duration)
                        {
                            // An optional emit window, given as fractions of the context's
                            // LifeTime, is checked only when it differs from the full 0..1 range.
                            // A window of 0.2..0.5 on a 10 s life emits only between 2 s and 5 s.
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                            {
                                var startEmitTime = emitterEnv.StartEmitTimePercent * emitterContext2.LifeTime;
                                var endEmitTime = emitterEnv.EndEmitTimePercent * emitterContext2.LifeTime;
                                // Skipping here leaves EmitCount untouched, so time outside the
                                // window or past Duration never builds up into a later burst.
                                if (emitterContext2.ElapsedTime < startEmitTime || emitterContext2.ElapsedTime > endEmitTime)
                                    continue;
                            }
                            
                            // Example: interval 0.05, stored time 0.03 and delta 0.04 give 0.07.
                            // One particle is emitted and 0.02 remains, which is how long ago in
                            // this frame that particle was born.
                            var newDelta = emitterContext2.EmitCount + delta;
                            while (newDelta >= emitCountMax && particlesCount < emitMaxParticles)
                            {
                                newDelta -= emitCountMax;
                                // The fraction 0.02 / 0.04 = 0.5 puts the emit point halfway back
                                // toward PrevPosition, matching the moment of birth; the particle
                                // is then aged and stepped by that 0.02.
                                InitParticle(random, layer, ref emitterContext2, origin, transform,
                                    &particles[particlesCount], newDelta * inverseDelta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
                                    &particles[particlesCount]);
                                // The new particle is aged by the time since it was emitted inside
                                // this frame. If that time passes a keyframe, the particle moves on
                                // to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[particlesCount], layer.KeyFrames, newDelta);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particlesCount]))
                                    kept = ProcessLifeTime(&particles[particlesCount], layer.KeyFrames, 0);
                                // If a particle runs out of keyframes while catching up, it is not
                                // counted, and the next emission overwrites its slot.
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
                                        &particles[particlesCount], newDelta);
                                    particlesCount++;
                                    layer.ParticlesCount = (int)particlesCount;
                                }
                            }
                            
                            // This holds only when the cap stopped emission. The modulo cuts the
                            // backlog to under one interval so it cannot flood out once room frees
                            // up; for example, 0.17 with interval 0.05 becomes 0.02.
                            if (newDelta >= emitCountMax)
                                newDelta %= emitCountMax;
                            emitterContext2.EmitCount = newDelta;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of the keyframe at
        /// KeyFrameIndex, the one it is heading toward. That start is StartTimePercent times
        /// LifeTime, so 0.5 of a 2 s life ends the span at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale into the shared context once per frame, so
        /// StepParticle does not redo this for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Steps one particle by timeInSeconds: keyframe rates first, then forces into velocity,
        /// then velocity and wind into Position, and finally the render-only outputs.
        /// RenderPosition and RenderSizeX are rebuilt from Position and SizeX on every call, so
        /// blend, curve and turbulence offsets never build up in the simulation.
        /// </summary>
        protected unsafe void StepParticle(PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            
            Vector2D resultantAccel = Vector2D.Zero;

            // Radial acceleration points along the offset from EmitPosition and tangential
            // acceleration along its perpendicular. A zero offset has no direction, so both are
            // skipped rather than normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(particle->Position, out var tempAccel);

                Vector2D tempAccel2 = new Vector2D(
                    tempAccel.Y, -tempAccel.X);

                tempAccel.X *= particle->RadialAccel;
                tempAccel.Y *= particle->RadialAccel;

                tempAccel2.X *= particle->TangentialAccel;
                tempAccel2.Y *= particle->TangentialAccel;

                resultantAccel.X = tempAccel.X + tempAccel2.X;
                resultantAccel.Y = tempAccel.Y + tempAccel2.Y;
            }

            resultantAccel.X += context->Gravity.X;
            resultantAccel.Y += context->Gravity.Y;

            Vector2D newAccel;

            // Pulls toward MagneticPoint in proportion to the distance from the simulated position
            // (EmitPosition plus Position), not from the render position.
            newAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
                physicsEnvironment.MagneticForce;
            newAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
                physicsEnvironment.MagneticForce;
            Vector2D.Add(in resultantAccel, in newAccel, out resultantAccel);

            Vector2D dragResistance;
            // Drag opposes velocity in proportion to it, so with no other force the speed decays
            // each step.
            dragResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            dragResistance.Y = -particle->Direction.Y *
                physicsEnvironment.AirResistance;
            Vector2D.Add(in resultantAccel, in dragResistance, out resultantAccel);

            // Velocity is updated before position, so the position step uses the new velocity.
            // Wind moves position directly, giving a steady drift rather than an acceleration.
            particle->Direction.X += resultantAccel.X * timeInSeconds;
            particle->Direction.Y += resultantAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blends the render point toward BlendPosition by the life fraction times
            // BlendAlphaMultiplier; at half life with a multiplier of 0.4 the factor is 0.2.
            var tempLerp = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, tempLerp, out particle->RenderPosition);

            var tempLerp2 = particle->ElapsedTime / particle->LifeTime;

            // Adds an offset taken from a cubic Bezier curve at the life fraction, running from
            // StartPoint at birth to EndPoint at the end of LifeTime.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, tempLerp2, out var resultTemp);
            Vector2D.Add(in particle->RenderPosition, in resultTemp, out particle->RenderPosition);

            // Texture sampling.
            int tempIX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime),
                tempIY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are folded by absolute value, mirroring the map around zero.
            tempIX = tempIX >= 0 ? tempIX : -tempIX;
            tempIY = tempIY >= 0 ? tempIY : -tempIY;

            // Mirrored tiling: the tile index and remainder are found, and odd tiles are flipped.
            // With Width 100, x = 250 is tile 2 with remainder 50 and reads column 50; x = 150 is
            // tile 1, and its remainder 50 flips to 99 - 50 = 49. The index stays within
            // 0..Width-1 and leaves no seam at tile edges.
            var scaleX = tempIX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var scaleY = tempIY / physicsEnvironment.TurbulenceMapImageSize.Height;

            tempIX -= scaleX * physicsEnvironment.TurbulenceMapImageSize.Width;
            tempIY -= scaleY * physicsEnvironment.TurbulenceMapImageSize.Height;

            tempIX += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (tempIX << 1)) * (scaleX & 1);
            tempIY += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (tempIY << 1)) * (scaleY & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age and
            // holds at full strength after that.
            var turbulenceFadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFadeIn > 1)
                turbulenceFadeIn = 1;

            var tempmapPtr =
                (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulenceAccel;
            // The map has one byte per pixel, row-major. X is read at row tempIY and Y at the
            // vertically mirrored row of the same column, so a single channel gives two different
            // samples.
            turbulenceAccel.X =
                (tempmapPtr + tempIX)[
                    tempIY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulenceAccel.Y =
                (tempmapPtr + tempIX)[
                    ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - tempIY) *
                    physicsEnvironment.TurbulenceMapImageSize.Width];

            // Bytes map onto roughly -1..1: 0 becomes -1 and 255 becomes 1.
            Vector2D.Multiply(turbulenceAccel, 2.0f / 255.0f, out turbulenceAccel);
            Vector2D.Subtract(turbulenceAccel, 1.0f, out turbulenceAccel);
            Vector2D.Multiply(turbulenceAccel,
                physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out var resultant1);
            // Turbulence shifts only the render position. The X sample also offsets the render
            // size, which is clamped so it never drops below zero.
            Vector2D.Add(in particle->RenderPosition, in resultant1, out particle->RenderPosition);

            var resultant2 = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;
            particle->RenderSizeX += turbulenceAccel.X * resultant2;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and turns the gap into per-second rates, so
        /// StepParticle lands each value on its target when that keyframe starts. Returns false
        /// with nothing changed when the particle is on its last keyframe and cannot loop; the
        /// caller then removes the particle or leaves it uncounted.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
            KeyFrame2[] keyframes, Particle14139464* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime. It
                // resets the age and heads again for keyframe 1.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var currentKeyframe = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left, not the one being entered, decide which values
            // change.
            var flags = currentKeyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float timeDelta;
            float random0to1;

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the seconds left until the target keyframe starts. For
            // example, 0.5 of a 2 s life is 1 s; at age 0.4 that leaves 0.6 s, so timeDelta is
            // about 1.667. A color going from 0.2 to 0.8 then changes at 0.6 * 1.667 = 1.0 per
            // second.
            timeDelta =
                1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // Color targets are scaled by the mask stored at emission, which keeps the sampled
            // tint through every keyframe. A channel without its flag gets rate 0 and holds its
            // value.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaColorR =
                    (keyframe.Color.R * particle->ColorMaskR + keyframe.ColorVariance.R * random0to1) -
                    particle->ColorR;
                particle->DeltaColorR = deltaColorR * timeDelta;
            }
            else
                particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaColorG =
                    (keyframe.Color.G * particle->ColorMaskG + keyframe.ColorVariance.G * random0to1) -
                    particle->ColorG;
                particle->DeltaColorG = deltaColorG * timeDelta;
            }
            else
                particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaColorB =
                    (keyframe.Color.B * particle->ColorMaskB + keyframe.ColorVariance.B * random0to1) -
                    particle->ColorB;
                particle->DeltaColorB = deltaColorB * timeDelta;
            }
            else
                particle->DeltaColorB = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaColorA =
                    (keyframe.Color.A * particle->ColorMaskA + keyframe.ColorVariance.A * random0to1) -
                    particle->ColorA;
                particle->DeltaColorA = deltaColorA * timeDelta;
            }
            else
                particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * random0to1) -
                    particle->SizeX;
                particle->DeltaSizeX = deltaSizeX * timeDelta;
            }
            else
                particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random0to1 = 1.0f - random.NextFloat() * 2.0f;
                var deltaRotate =
                    (keyframe.Rotate + keyframe.RotateVariance * random0to1) - particle->Rotate;
                particle->DeltaRotate = deltaRotate * timeDelta;
            }
            else
                particle->DeltaRotate = 0;

            // This draw happens whether or not Frame is flagged, while the draws above happen only
            // for flagged values, so the flags decide how much of the random sequence each call
            // uses.
            random0to1 = 1.0f - random.NextFloat() * 2.0f;

            // With Frame flagged, FrameSpeed is set so the target frame is reached on time;
            // otherwise a fresh speed is rolled from the emitter, replacing the old one.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                var deltaFrame = (keyframe.Frame + keyframe.FrameVariance * random0to1) - particle->Frame;
                particle->FrameSpeed = deltaFrame * timeDelta;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0to1;

            return true;
        }
    }
}
