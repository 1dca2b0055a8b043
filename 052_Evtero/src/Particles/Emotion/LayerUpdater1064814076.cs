/*
 * Simulates one layer of particles each frame inside a pinned byte buffer of Particle7848008
 * records. Update first ages every live particle. ProcessLifeTime adds the frame time, and when a
 * particle passes its target keyframe, NextKeyFrame either sets new per-second deltas toward the
 * following keyframe or reports expiry; on expiry the last record is moved into the freed slot.
 * Surviving particles are moved by StepParticle, using gravity and wind that
 * TransformPhysicsParameters scales once per frame. New particles are then added from each emitter
 * context's burst count and from its rate accumulator; each is built by InitParticle and given
 * deltas by NextKeyFrame before it counts as live.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The class keeps no fields of its own: all state lives in the Layer, its emitter contexts and
    /// the particle records.
    /// </summary>
    public class LayerUpdater1064814076 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reads ParticlesData as an array of this struct,
        /// so the buffer has to fit Capacity records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh record for one emitted particle. delta picks the spawn point on the
        /// segment from the context's current position (0) to its previous position (1). Each
        /// variance uses a factor 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives -0.5. The draw
        /// order fixes which values a given seed yields, so reordering draws changes the output.
        /// The method reads KeyFrames[0], so the layer needs at least one keyframe.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
                                Layer layer,
                                ref EmitterContext emitterContext,
                                in Vector2D origin,
                                in Matrix2D transform,
                                Particle7848008* particle,
                                float delta)
        {
            Vector2D diff, basePosition;
            ref Emitter emitter = ref layer.Emitter;
            float randomFactor = 1f - random.NextFloat() * 2f;
            // Example: LifeTime 2, LifeTimeVariance 0.5 and a factor of -0.5 give 1.75.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;
            // Index 0 is the starting keyframe. Callers then run NextKeyFrame, which advances to
            // index 1 and sets the deltas toward it.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D diffPosition = Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position);
            // Example: delta 0.5 with Position (10,0) and PrevPosition (0,0) gives (5,0).
            diffPosition.Multiply(delta).Add(emitterContext.Position, out particle->EmitPosition);
            // The emitter function supplies the shape-based offset. Update calls Prepare on it
            // once per frame, before any emission.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out basePosition);
            diff.X = random.NextFloat();
            // Jitter within plus or minus PositionVariance, then shift by the emitter position
            // measured from origin.
            basePosition.X += (diff.X * 2 - 1) * emitter.PositionVariance.X;
            basePosition.X += emitter.EmitterPosition.X - origin.X;
            diff.Y = random.NextFloat();
            basePosition.Y += (diff.Y * 2 - 1) * emitter.PositionVariance.Y;
            basePosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied. Position is an offset from EmitPosition,
            // and RenderPosition is their sum.
            particle->Position.X = transform.A * basePosition.X + transform.B * basePosition.Y;
            particle->Position.Y = transform.C * basePosition.X + transform.D * basePosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            randomFactor = 1f - random.NextFloat() * 2f;
            // Angle is in degrees. The unit direction is turned by the same matrix as the
            // position, then multiplied by speed to give the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomFactor), out float cosValue, out float sinValue);
            particle->Direction.X = transform.A * cosValue + transform.B * sinValue;
            particle->Direction.Y = transform.C * cosValue + transform.D * sinValue;
            randomFactor = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomFactor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            randomFactor = 1f - random.NextFloat() * 2f;
            // Radial and tangential accelerations are fixed for the life of the particle.
            // StepParticle applies them along and across the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;
            // The share of the emitter's own motion is added after the speed scaling, so speed
            // does not multiply it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Each channel starts as keyframe 0's value blended with the context color by
            // ColorInheritance, then jittered. Example: Color.R 1, context R 0, inheritance 0.25
            // and no variance give 0.75.
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR = particle->ColorR + layer.KeyFrames[0].ColorVariance.R * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG = particle->ColorG + layer.KeyFrames[0].ColorVariance.G * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB = particle->ColorB + layer.KeyFrames[0].ColorVariance.B * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA = particle->ColorA + layer.KeyFrames[0].ColorVariance.A * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * randomFactor;
            // RenderSize starts equal to Size. StepParticle rebuilds it from Size on every step
            // before adding turbulence.
            particle->RenderSizeX = particle->SizeX;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY = particle->SizeY + layer.KeyFrames[0].SizeVariance.Y * randomFactor;
            particle->RenderSizeY = particle->SizeY;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomFactor;
            randomFactor = 1f - random.NextFloat() * 2f;
            // NextKeyFrame may replace FrameSpeed when the keyframe being left has the Frame flag.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }
        /// <summary>
        /// frameTime is in milliseconds. The method ages and removes particles, emits bursts, then
        /// emits at the configured rate, all in one pinned pass over ParticlesData. ParticlesCount
        /// is updated in place as it goes.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // frequency turns a time inside this frame into a fraction of the frame for
            // InitParticle. Example: frameTime 16 gives 62.5.
            float frequency = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* ptr0 = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)ptr0;
                // Holds the layer time and the scaled gravity and wind, which every StepParticle
                // call this frame shares.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A false result means the particle has reached its target keyframe's start
                    // time.
                    if (false == ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        if (false == NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Expired: the last live record overwrites this slot, so particle
                            // order is not preserved. The i-- below makes the moved record get
                            // processed in this same pass.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is removed so that running ProcessLifeTime again on
                            // this slot after i-- does not count it twice. The loop repeats until
                            // the particle sits inside a keyframe span or expires, which also
                            // skips spans shorter than one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                        continue;
                    }
                    // Only particles still inside a span are stepped.
                    StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                }
                Particle7848008* emitParticle;
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emittersContext = layer.EmitterContexts;
                // The cap is the smaller of the environment limit and Capacity, so ParticlesCount
                // never exceeds Capacity.
                uint emitterParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitterParticleLimit > layer.Capacity)
                {
                    emitterParticleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emittersContext[i];
                    // Burst emission spends pending EmitParticleCount one particle at a time.
                    // Whatever the cap blocks stays in the context for later frames. These
                    // particles spawn at the current position (delta 0) and are not stepped this
                    // frame.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < emitterParticleLimit)
                    {
                        emitParticle = particles + layer.ParticlesCount;
                        InitParticle(random, layer, ref context, origin, transform, emitParticle, 0);
                        // Sets the deltas toward keyframe 1 before the particle counts as live.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, emitParticle);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the period, in seconds, between emitted particles. A
                // value of zero or less turns rate emission off.
                float emissionTimePeriod = environment.EmissionRate;
                if (emissionTimePeriod > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext context = ref emittersContext[i];
                        float elapsedTimeOfEmitter = context.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeOfEmitter < 0) continue;
                        // Duration -1 means emission has no end. Otherwise emission stops once the
                        // context's elapsed time passes Duration.
                        if (environment.Duration == -1 || elapsedTimeOfEmitter <= environment.Duration)
                        {
                            // The window check is skipped only for the default 0..1 range.
                            // Otherwise the window is a fraction of the context's LifeTime:
                            // 0.2..0.8 of 5 s allows emission from 1 s to 4 s.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTimePercent = environment.StartEmitTimePercent * context.LifeTime;
                                float endEmitTimePercent = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < startEmitTimePercent || context.ElapsedTime > endEmitTimePercent)
                                {
                                    continue;
                                }
                            }
                            // emitCount collects time not yet spent on particles. Example: period
                            // 0.005, a carried 0.002 and a frame of 0.016 give 0.018. Three
                            // particles are emitted, leaving 0.013, 0.008 and 0.003 (their ages in
                            // seconds), and 0.003 is carried over.
                            float emitCount = context.EmitCount + timeInSeconds;
                            while (emitCount >= emissionTimePeriod && layer.ParticlesCount < emitterParticleLimit)
                            {
                                emitCount -= emissionTimePeriod;
                                emitParticle = particles + layer.ParticlesCount;
                                // The leftover emitCount is the particle's age within this frame.
                                // Multiplying by frequency turns it into a frame fraction: 0.008
                                // of 0.016 gives 0.5, the midpoint of the emitter's path.
                                InitParticle(random, layer, ref context, origin, transform, emitParticle, emitCount * frequency);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, emitParticle);
                                // The new particle is aged and stepped by its own age. If that age
                                // already passes its first keyframe span, the count is not raised
                                // and the next particle reuses the slot.
                                if (ProcessLifeTime(emitParticle, layer.KeyFrames, emitCount))
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, emitParticle, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the cap stopped the loop. The modulo drops the
                            // backlog instead of bursting later: 0.35 with period 0.1 becomes
                            // about 0.05.
                            if (emitCount >= emissionTimePeriod)
                            {
                                emitCount = emitCount % emissionTimePeriod;
                            }
                            context.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of its current
        /// keyframe, which is the one it is moving toward. Example: LifeTime 2 and StartTimePercent
        /// 0.5 give true until ElapsedTime reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle,
                                              KeyFrame2[] keyFrames,
                                              float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale once per frame, and StepParticle then reads the
        /// scaled copies from the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            scale.Multiply(environment.Gravity, out context->Gravity);
            scale.Multiply(environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Attributes move linearly by the deltas from
        /// NextKeyFrame, then velocity and position are integrated. The render position and size
        /// get blend and turbulence offsets that are rebuilt every step rather than stored in
        /// Position or Size.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
                                           PhysicsEnvironmentContext* context,
                                           Particle7848008* particle,
                                           float timeInSeconds)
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
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D tmpAccel = Vector2D.Zero;
            Vector2D tmpVec;
            // The radial direction is the unit offset from EmitPosition, and the tangent is that
            // direction turned a quarter turn, (y, -x). A particle exactly at EmitPosition has no
            // direction, so both accelerations are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                particle->Position.Normalize(out Vector2D radialDirection);
                Vector2D tmpDir = new Vector2D(radialDirection.Y, -radialDirection.X);
                radialDirection.X *= particle->RadialAccel;
                radialDirection.Y *= particle->RadialAccel;
                tmpDir.X *= particle->TangentialAccel;
                tmpDir.Y *= particle->TangentialAccel;
                tmpAccel.X = radialDirection.X + tmpDir.X;
                tmpAccel.Y = radialDirection.Y + tmpDir.Y;
            }

            tmpAccel.X += context->Gravity.X;
            tmpAccel.Y += context->Gravity.Y;
            // The magnetic force pulls toward MagneticPoint in proportion to distance, while air
            // resistance opposes the current velocity.
            tmpVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmpVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            tmpAccel.X += tmpVec.X;
            tmpAccel.Y += tmpVec.Y;
            tmpVec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tmpVec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            tmpAccel.X += tmpVec.X;
            tmpAccel.Y += tmpVec.Y;
            // Velocity is updated before position, so the position uses the new velocity. Wind
            // moves the position directly and does not change velocity.
            particle->Direction.X += tmpAccel.X * timeInSeconds;
            particle->Direction.Y += tmpAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows linearly with age, from 0 at birth to BlendAlphaMultiplier at
            // the end of LifeTime.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            particle->RenderPosition.Mix(physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // Turbulence sample coordinates come from the render position shifted by
            // TurbulenceEvolution times the layer's elapsed time, truncated to integers and made
            // non-negative.
            int evolvedPositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime),
                evolvedPositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            evolvedPositionX = evolvedPositionX < 0 ? -evolvedPositionX : evolvedPositionX;
            evolvedPositionY = evolvedPositionY < 0 ? -evolvedPositionY : evolvedPositionY;

            int evolvedIndexX = evolvedPositionX / physicsEnvironment.TurbulenceMapImageSize.Width,
                evolvedIndexY = evolvedPositionY / physicsEnvironment.TurbulenceMapImageSize.Height;

            evolvedPositionX -= evolvedIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
            evolvedPositionY -= evolvedIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Mirror tiling: odd tiles are read in reverse. With width 64, 70 gives tile 1 and
            // offset 6, mirrored to 57; 130 gives tile 2 and stays at 2.
            evolvedPositionX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (evolvedPositionX << 1)) * (evolvedIndexX & 1);
            evolvedPositionY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (evolvedPositionY << 1)) * (evolvedIndexY & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age, then
            // stays at full strength.
            float fadeInRatio = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (fadeInRatio > 1f)
            {
                fadeInRatio = 1f;
            }

            // The map is read as one byte per pixel, row by row, and must hold Width*Height bytes.
            // Width and height must be non-zero for the divisions above.
            byte* turbulenceMapImage = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;

            // X reads pixel (x, y) and Y reads the same column on the vertically mirrored row, so
            // one map supplies both components.
            Vector2D sampleVector = new Vector2D(turbulenceMapImage[evolvedPositionX + evolvedPositionY * physicsEnvironment.TurbulenceMapImageSize.Width],
                                                 turbulenceMapImage[evolvedPositionX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - evolvedPositionY) * physicsEnvironment.TurbulenceMapImageSize.Width]);
            // Maps bytes 0..255 to the range -1..1: 0 gives -1 and 255 gives 1.
            sampleVector.Multiply(1 / 127.5f).Sub(1, out sampleVector);

            Vector2D.Multiply(sampleVector, physicsEnvironment.TurbulenceAffectPosition * fadeInRatio, out Vector2D diffMove);
            // The offset is added to RenderPosition only, so it does not build up across steps.
            Vector2D.Add(particle->RenderPosition, diffMove, out particle->RenderPosition);

            float affectSizeFastValue = physicsEnvironment.TurbulenceAffectSize * fadeInRatio;

            // The render size wobbles with the same sample and is held at zero or above. Size
            // itself is untouched.
            particle->RenderSizeX += sampleVector.X * affectSizeFastValue;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }

            particle->RenderSizeY += sampleVector.Y * affectSizeFastValue;

            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }
        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged
        /// attribute reaches that keyframe's value, plus variance, exactly at its start time.
        /// Returns false only when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // This branch is taken when the particle is on the last keyframe. Without Loopback, or
            // with no lifetime, the particle expires.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (false == emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Looping restarts from keyframe 0 with the age reset, so the next span runs from
                // 0 toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which attributes change
            // during the coming span. Unflagged attributes get a zero delta and hold their value.
            var flags = lastKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float randomFactor, value1, value2;
            ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
            // Despite its name, this is one over the time left until the new keyframe starts.
            // Example: ColorA 1, target 0, a start at 1.5 s and an elapsed 1 s give a delta of -2
            // per second.
            randomFactor = 1f / (currentFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // Random values are drawn only for set flags, so the flags change which draws
                // later attributes and later particles receive.
                value2 = 1f - random.NextFloat() * 2f;
                value1 = currentFrame.Color.R;
                particle->DeltaColorR = ((value1 + currentFrame.ColorVariance.R * value2) - particle->ColorR) * randomFactor;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                value1 = currentFrame.Color.G;
                particle->DeltaColorG = ((value1 + currentFrame.ColorVariance.G * value2) - particle->ColorG) * randomFactor;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                value1 = currentFrame.Color.B;
                particle->DeltaColorB = ((value1 + currentFrame.ColorVariance.B * value2) - particle->ColorB) * randomFactor;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                value1 = currentFrame.Color.A;
                particle->DeltaColorA = ((value1 + currentFrame.ColorVariance.A * value2) - particle->ColorA) * randomFactor;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if((flags & ParticlesFlags.SizeX) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ((currentFrame.Size.X + currentFrame.SizeVariance.X * value2) - particle->SizeX) * randomFactor;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = ((currentFrame.Size.Y + currentFrame.SizeVariance.Y * value2) - particle->SizeY) * randomFactor;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                value2 = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = ((currentFrame.Rotate + currentFrame.RotateVariance * value2) - particle->Rotate) * randomFactor;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // This draw happens whether or not Frame is set. With the flag, FrameSpeed is set to
            // reach the target frame at the keyframe start; without it, FrameSpeed is redrawn from
            // the emitter's base speed and variance.
            value2 = 1f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((currentFrame.Frame + currentFrame.FrameVariance * value2) - particle->Frame) * randomFactor;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value2;
            }
            return true;
        }
    }
}
