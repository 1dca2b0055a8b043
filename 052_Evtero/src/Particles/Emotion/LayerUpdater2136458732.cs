/*
 * Advances one particle layer per frame: it ages live particles, moves them between keyframes,
 * integrates their motion and spawns new ones from each emitter context. Update drives the work.
 * It first steps or retires every live particle through ProcessLifeTime, NextKeyFrame and
 * StepParticle, then spawns the counts queued in each context, then emits by elapsed time against
 * the emission rate. InitParticle sets a particle's starting values from the emitter and the first
 * keyframe, and NextKeyFrame follows it to fill the per-second deltas that StepParticle applies.
 * Particles are raw structs in the layer's byte buffer, packed from index 0 up to ParticlesCount.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136458732 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; the layer's byte buffer is read as an array of
        /// these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a fresh particle at emission. delta is a fraction along the emitter's last move: 0
        /// places the particle at the emitter's current position, and larger values move it back
        /// toward the previous one. Each random term uses 1 - 2r, which lies between -1 and 1 when
        /// NextFloat returns 0 to 1, scaled by a variance.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D temp1 = new Vector2D();
            Vector2D temp2;
            ref Emitter emitter = ref layer.Emitter;
            float temp3 = 1 - (random.NextFloat() * 2f);
            // For example, LifeTime 2 with LifeTimeVariance 0.5 gives a lifetime between 1.5 and
            // 2.5.
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * temp3);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D temp5 = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta, so with delta 0.5 the
            // particle starts halfway between the emitter's current and previous positions.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp5);
            Vector2D.Multiply(in temp5, delta, out temp5);
            Vector2D.Add(in emitterContext.Position, in temp5, out particle->EmitPosition);
            // The emitter function gives a local offset. Jitter and the emitter's position
            // relative to origin are added to it before the transform matrix is applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out temp2);
            temp1.X = random.NextFloat();
            temp2.X += ((temp1.X * 2f) - 1) * emitter.PositionVariance.X;
            temp2.X += emitter.EmitterPosition.X - origin.X;
            temp1.Y = random.NextFloat();
            temp2.Y += ((temp1.Y * 2f) - 1) * emitter.PositionVariance.Y;
            temp2.Y += emitter.EmitterPosition.Y - origin.Y;
            // Position is the offset from EmitPosition in transformed space; RenderPosition is the
            // absolute point that is drawn.
            particle->Position.X = transform.A * temp2.X + transform.B * temp2.Y;
            particle->Position.Y = transform.C * temp2.X + transform.D * temp2.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The base direction runs from DirectionOrigin through the local offset, taken before
            // the transform. A zero vector is left as it is, so the particle then gets motion only
            // from inherited emitter movement.
            temp2.X = temp2.X + emitter.DirectionOrigin.X;
            temp2.Y = temp2.Y + emitter.DirectionOrigin.Y;
            if (temp2.X == 0f && temp2.Y == 0f)
            {
            }
            else
            {
                Vector2D.Normalize(in temp2, out temp2);
            }
            particle->Direction.X = transform.A * temp2.X + transform.B * temp2.Y;
            particle->Direction.Y = transform.C * temp2.X + transform.D * temp2.Y;
            temp3 = 1 - (random.NextFloat() * 2f);
            // Direction is a unit vector (or zero) scaled here to a velocity: speed 100 with
            // variance 20 gives a length from 80 to 120.
            float temp4 = emitter.Speed + (emitter.SpeedVariance * temp3);
            particle->Direction.X = particle->Direction.X * temp4;
            particle->Direction.Y = particle->Direction.Y * temp4;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * temp3);
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * temp3);
            // SpeedInheritance adds part of the emitter's own motion vector: 1 carries all of it
            // and 0 none.
            particle->Direction.X = particle->Direction.X + emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y = particle->Direction.Y + emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Each colour channel blends the first keyframe value with the context's value by
            // ColorInheritance, then adds jitter. With a key of 1, a context of 0 and an
            // inheritance of 0.25, the base is 0.75.
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR = particle->ColorR + layer.KeyFrames[0].ColorVariance.R * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG = particle->ColorG + layer.KeyFrames[0].ColorVariance.G * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB = particle->ColorB + layer.KeyFrames[0].ColorVariance.B * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA = particle->ColorA + layer.KeyFrames[0].ColorVariance.A * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            // Only the X size is kept. RenderSizeX starts equal to it, and StepParticle later adds
            // turbulence to this render copy only.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * temp3;
            particle->RenderSizeX = particle->SizeX;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp3;
            temp3 = 1 - (random.NextFloat() * 2f);
            // Unless the layer has a single keyframe, the frame speed set here is replaced by
            // NextKeyFrame, which Update calls right after every InitParticle.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp3;
        }

        /// <summary>
        /// frameTime is in milliseconds, so 16 gives 0.016 seconds. timeDiv, its reciprocal, turns
        /// leftover emission time into the delta fraction that InitParticle uses.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float timeDiv = (1f / timeInSeconds);
            layer.ElapsedTime += timeInSeconds;
            // The buffer stays pinned for the whole update because particles are read and written
            // through raw pointers.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesData;
                // Gravity and wind are scaled once per frame into a stack context that every
                // StepParticle call shares.
                PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironment);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime ages the particle and returns true while it is still before
                    // its target keyframe's start time; only then is the particle stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironment, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // A particle with no further keyframe is removed by moving the last live
                        // particle into its slot. This removal does not keep order but keeps the
                        // array packed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time is taken back off because the i-- below makes
                            // ProcessLifeTime run on this slot again and add it once more. The
                            // particle is then tested against its new keyframe and advances again
                            // if it is still past it.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Repeating index i covers both cases: a swapped-in particle, not yet
                        // processed this frame, is handled in its new slot, and an advanced
                        // particle is checked again.
                        i--;
                        continue;
                    }
                }
                // Prepare runs before any Emit call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The configured limit is capped by the layer capacity, so spawning stops at
                // whichever of the two is smaller.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];
                    // Queued bursts spawn at the context's current position with delta 0 until the
                    // queue or the limit runs out. Particles still queued when the limit is
                    // reached are left for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        // NextKeyFrame sets the deltas toward keyframe 1. Its result is not
                        // checked here, so the particle is counted either way.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // Time-based emission runs only with a positive rate, which is compared with
                // accumulated seconds as the interval between particles.
                if (emissionRate > 0f)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        float newElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (newElapsedTime < 0) continue;
                        // A Duration of -1 lets the context emit with no time limit; otherwise
                        // emission stops once its elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1f || newElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is checked only when either bound differs from 0 or 1.
                            // For example, 0.2 to 0.5 of a context LifeTime of 10 allows emission
                            // from second 2 to second 5.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            // EmitCount accumulates seconds. With a rate of 0.01 and 0.025 s in
                            // hand, two particles spawn: the first with 0.015 s left over, the
                            // second with 0.005 s, and 0.005 s carries to the next frame.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // emitCount * timeDiv is the leftover as a fraction of the frame.
                                // With 0.015 of 0.025 s, the particle starts 0.6 of the way back
                                // toward the previous emitter position and is aged more than later
                                // ones.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], (emitCount * timeDiv));
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept leaves ParticlesCount unchanged, so
                                // the next spawn overwrites its slot.
                                if (kept)
                                {
                                    // The kept particle is moved by its leftover time, so
                                    // particles emitted in one frame spread out along their paths.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironment, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the limit ends the loop early, the remainder is cut below one
                            // interval, so blocked emission does not build up into a burst later.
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
        /// Returns true while elapsed time is below the target keyframe's StartTimePercent times
        /// the lifetime. With a lifetime of 2 and a target at 0.5, it returns false from 1 second
        /// on.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are multiplied by the per-axis scale; the other physics values are
        /// read unscaled from the environment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Attributes move by their per-second deltas,
        /// velocity by the summed acceleration, then position by the new velocity plus wind.
        /// RenderPosition is then rebuilt from EmitPosition and Position plus blend, curve and
        /// turbulence offsets, so these offsets never feed back into the simulated Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR = particle->ColorR + particle->DeltaColorR * timeInSeconds;
            particle->ColorG = particle->ColorG + particle->DeltaColorG * timeInSeconds;
            particle->ColorB = particle->ColorB + particle->DeltaColorB * timeInSeconds;
            particle->ColorA = particle->ColorA + particle->DeltaColorA * timeInSeconds;
            particle->SizeX = particle->SizeX + particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate = particle->Rotate + particle->DeltaRotate * timeInSeconds;
            particle->Frame = particle->Frame + timeInSeconds * particle->FrameSpeed;
            Vector2D temp1 = Vector2D.Zero;
            Vector2D temp2;

            // Radial acceleration acts along the particle's offset from its emit point and
            // tangential acceleration at right angles to it. At the emit point itself there is no
            // offset direction, so both are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(particle->Position, out Vector2D temp);
                // (y, -x) is perpendicular to the normalized offset.
                temp2.X = temp.Y;
                temp2.Y = -temp.X;
                temp.X *= particle->RadialAccel;
                temp.Y *= particle->RadialAccel;
                temp2.X *= particle->TangentialAccel;
                temp2.Y *= particle->TangentialAccel;
                temp1.X = temp.X + temp2.X;
                temp1.Y = temp.Y + temp2.Y;
            }

            temp1.X = temp1.X + context->Gravity.X;
            temp1.Y = temp1.Y + context->Gravity.Y;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint.
            temp2.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            temp2.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(temp1, temp2, out temp1);
            // Air resistance is a drag proportional to velocity and opposed to it.
            temp2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            temp2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(temp1, temp2, out temp1);
            // Velocity is updated before position, so the position step uses this step's new
            // velocity.
            particle->Direction.X = particle->Direction.X + (temp1.X) * timeInSeconds;
            particle->Direction.Y = particle->Direction.Y + (temp1.Y) * timeInSeconds;
            particle->Position.X = particle->Position.X + particle->Direction.X * timeInSeconds;
            particle->Position.Y = particle->Position.Y + particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is never added to the velocity, so drag does
            // not act on it.
            particle->Position.X = particle->Position.X + context->Wind.X * timeInSeconds;
            particle->Position.Y = particle->Position.Y + context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Age fraction times BlendAlphaMultiplier is the mix factor toward BlendPosition. At
            // half life with a multiplier of 1, the factor is 0.5.
            float blendValue = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendValue, out particle->RenderPosition);
            float curveTime = particle->ElapsedTime / particle->LifeTime;
            // The Bezier curve is sampled at the age fraction and added as an offset.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, curveTime, out Vector2D curveOffset);
            Vector2D.Add(particle->RenderPosition, curveOffset, out particle->RenderPosition);
            // The turbulence map is sampled at the render position, shifted over time by
            // TurbulenceEvolution, and truncated to whole pixels. Negative coordinates are
            // reflected to positive.
            int tempX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int tempY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            tempX = tempX < 0 ? -tempX : tempX;
            tempY = tempY < 0 ? -tempY : tempY;
            // Coordinates beyond the map repeat it with every odd tile flipped. With width 100, x
            // 250 falls in tile 2 at 50 and stays 50; x 150 falls in tile 1 at 50 and becomes 100
            // - 1 - 50 = 49.
            int tempCounterX = tempX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tempCounterY = tempY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int tempMirrorX = tempX - tempCounterX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int tempMirrorY = tempY - tempCounterY * physicsEnvironment.TurbulenceMapImageSize.Height;
            tempMirrorX = tempMirrorX + ((physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tempMirrorX << 1)) * (tempCounterX & 1));
            tempMirrorY = tempMirrorY + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (tempMirrorY << 1)) * (tempCounterY & 1));
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // stays at full strength after that.
            float affectValue = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            affectValue = affectValue > 1f ? 1f : affectValue;
            byte* bytePtrImage = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D tempColor;
            // X reads the pixel at the reflected point and Y reads the same column on the
            // vertically flipped row, so one single-byte map yields two values.
            tempColor.X = bytePtrImage[tempMirrorY * physicsEnvironment.TurbulenceMapImageSize.Width + tempMirrorX];
            tempColor.Y = bytePtrImage[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tempMirrorY) * physicsEnvironment.TurbulenceMapImageSize.Width + tempMirrorX];
            // A byte of 0 gives -1 after the shift and larger bytes give larger values, so the
            // offset can point either way.
            Vector2D.Multiply(tempColor, 0.007843138f, out tempColor);
            Vector2D.Subtract(tempColor, 1f, out tempColor);
            Vector2D tempTurbulenceEffect;
            Vector2D.Multiply(tempColor, physicsEnvironment.TurbulenceAffectPosition * affectValue, out tempTurbulenceEffect);
            Vector2D.Add(particle->RenderPosition, tempTurbulenceEffect, out particle->RenderPosition);
            // Turbulence also changes only the render size, using the X value, and the result is
            // clamped at zero.
            float tempValue = physicsEnvironment.TurbulenceAffectSize * affectValue;
            particle->RenderSizeX += tempColor.X * tempValue;
            if (particle->RenderSizeX < 0f)
            {
                particle->RenderSizeX = 0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next target keyframe. It sets each attribute's per-second
        /// delta so that the attribute reaches the new keyframe value, with fresh jitter, just as
        /// that keyframe starts. Flags come from the keyframe being left, and an unflagged
        /// attribute gets delta 0 and holds its value. Returns false only when the particle should
        /// be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At the last keyframe, a non-looping particle, or one with no lifetime, reports
            // death. A looping one restarts from keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = lastKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float temp2;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // temp2 is one over the seconds left until the target keyframe. With a lifetime of 2,
            // a target at 0.75 and 1 second elapsed, 0.5 s remain, so temp2 is 2 and a colour gap
            // of 0.3 gives 0.6 per second.
            temp2 = 1f / ((nextKeyFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            float temp3;
            float temp1;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                temp1 = nextKeyFrame.Color.R;
                particle->DeltaColorR = (temp1 + nextKeyFrame.ColorVariance.R * temp3 - particle->ColorR) * temp2;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                temp1 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (temp1 + nextKeyFrame.ColorVariance.G * temp3 - particle->ColorG) * temp2;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                temp1 = nextKeyFrame.Color.B;
                particle->DeltaColorB = (temp1 + nextKeyFrame.ColorVariance.B * temp3 - particle->ColorB) * temp2;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                temp1 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (temp1 + nextKeyFrame.ColorVariance.A * temp3 - particle->ColorA) * temp2;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * temp3) - particle->SizeX) * temp2;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                temp3 = 1f - (random.NextFloat() * 2f);
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * temp3) - particle->Rotate) * temp2;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // This draw is made on every call, flagged or not. It feeds either the frame
            // interpolation or a new random frame speed.
            temp3 = 1f - (random.NextFloat() * 2f);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * temp3) - particle->Frame) * temp2;
            }
            else
            {
                // Without the Frame flag, the frame keeps advancing at a newly drawn emitter frame
                // speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp3;
            }
            return true;
        }
    }
}
