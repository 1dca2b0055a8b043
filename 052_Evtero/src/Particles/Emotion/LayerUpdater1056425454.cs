/*
 * Advances one particle layer by one frame and fills it with new particles, all stored as
 * fixed-size structs in the layer's byte buffer. Update first ages each live particle, moving it
 * along its keyframes and its physics, and removes particles whose last keyframe has passed; each
 * removed particle becomes an emitter context on the death layer. It then emits particles from the
 * layer's emitter contexts, first a pending burst count and then a time-based stream. Every new
 * particle goes through InitParticle and then NextKeyFrame, which sets the per-second deltas that
 * StepParticle applies until ProcessLifeTime reports that the next keyframe's time has been
 * reached.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056425454 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle. Update casts the layer's byte buffer to this struct type, so the
        /// buffer layout must match this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particle16236616);
        }

        /// <summary>
        /// Fills a new particle from keyframe 0 and the emitter settings, blended with the emitting
        /// context. The delta argument is the fraction of the frame by which the particle is older
        /// than now. It moves the emit point back toward PrevPosition; for example, with a leftover
        /// of 0.04 s in a 0.05 s frame, delta is 0.8 and the particle starts 80% of the way back.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D                   random2;
            Vector2D                   position;
            ref Emitter                emitter = ref layer.Emitter;
            // Each "1 - NextFloat * 2" draw gives a symmetric factor that scales a variance around
            // its base value.
            float                      arg = 1f - random.NextFloat() * 2f;
            particle->LifeTime       = emitter.LifeTime + emitter.LifeTimeVariance * arg;
            particle->KeyFrameIndex  = 0;
            particle->ElapsedTime    = 0f;
            Vector2D vsrc = default(Vector2D);
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vsrc);
            Vector2D.Multiply(in vsrc, delta, out vsrc);
            Vector2D.Add(in emitterContext.Position, in vsrc, out particle->EmitPosition);
            // The shape function gives an offset from the emit point. Jitter and the emitter
            // offset are then added in local space, and only the 2×2 part of the transform is
            // applied, with no translation.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            // These two jitter draws are kept in random2 and reused further down to pick the
            // colour-mask pixel, so the pixel follows the position jitter.
            random2.X  = random.NextFloat();
            position.X += (random2.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            random2.Y  = random.NextFloat();
            position.Y += (random2.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X   = (transform.A * position.X + transform.B * position.Y);
            particle->Position.Y   = (transform.C * position.X + transform.D * position.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Direction is the local offset shifted by DirectionOrigin and then normalized. A zero
            // vector is left as it is, so such a particle moves only by inherited speed.
            position.X             += emitter.DirectionOrigin.X;
            position.Y             += emitter.DirectionOrigin.Y;
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }

            // Speed is applied after the transform, so any scale in the matrix also scales the
            // speed.
            particle->Direction.X = (transform.A * position.X + transform.B * position.Y);
            particle->Direction.Y = (transform.C * position.X + transform.D * position.Y);
            arg               = 1f - random.NextFloat() * 2f;
            float num = emitter.Speed + emitter.SpeedVariance * arg;
            particle->Direction.X *= num;
            particle->Direction.Y *= num;
            arg                   = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * arg;
            arg                   = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * arg;
            particle->Direction.X     += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y     += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Maps the two jitter values to a pixel of the mask image, read row by row as one
            // 32-bit ARGB value per pixel.
            int      x          = (int) (random2.X * (emitter.ColorMaskImageSize.Width - 1));
            int      y          = (int) (random2.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint*    colorImage = (uint*) (IntPtr) emitter.ColorMaskImage;
            colorImage += x + y * emitter.ColorMaskImageSize.Width;
            Color tmp = default(Color);
            tmp.Argb = *colorImage;
            var tmp2 = default(ColorF);
            // The factor is 1/255, so a channel of 255 becomes 1.
            tmp2.R = tmp.R * 0.003921569f;
            tmp2.G = tmp.G * 0.003921569f;
            tmp2.B = tmp.B * 0.003921569f;
            tmp2.A = tmp.A * 0.003921569f;
            arg    = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored on the particle so that NextKeyFrame can apply it to later
            // keyframe colours too.
            particle->ColorMaskR = tmp2.R;
            particle->ColorR *= tmp2.R;
            // ColorInheritance 0 keeps the keyframe colour and 1 takes the context's colour;
            // variance is added after the blend.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * arg;
            arg    = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = tmp2.G;
            particle->ColorG *= tmp2.G;
            particle->ColorG =  particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * arg;
            arg    = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = tmp2.B;
            particle->ColorB *= tmp2.B;
            particle->ColorB =  particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * arg;
            arg    = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = tmp2.A;
            particle->ColorA *= tmp2.A;
            particle->ColorA =  particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * arg;
            arg              = 1f - random.NextFloat() * 2f;
            particle->SizeX    = layer.KeyFrames[0].Size.X;
            // Size follows the same inheritance rule as colour, and RenderSize starts equal to it.
            particle->SizeX    = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX    += layer.KeyFrames[0].SizeVariance.X * arg;
            particle->RenderSizeX = particle->SizeX;
            arg              = 1f - random.NextFloat() * 2f;
            particle->SizeY    = layer.KeyFrames[0].Size.Y;
            particle->SizeY    =  particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY    += layer.KeyFrames[0].SizeVariance.Y * arg;
            particle->RenderSizeY = particle->SizeY;
            arg              = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * arg;
            arg              = 1f - random.NextFloat() * 2f;
            particle->Frame  = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * arg;
            arg              = 1f - random.NextFloat() * 2f;
            // This FrameSpeed holds until NextKeyFrame either recomputes it from keyframe frames
            // or draws it again.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * arg;
        }

        /// <summary>
        /// frameTime is in milliseconds. The buffer is pinned for the whole method because
        /// particles are read, swapped and written through raw pointers.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length, used to turn a leftover emit time into a fraction of
            // the frame for InitParticle.
            float frames         = 1f / deltaInSeconds;
            layer.ElapsedTime += deltaInSeconds;
            fixed (byte* particlesData_ = layer.ParticlesData)
            {
                var particles = (Particle16236616*) particlesData_;
                var deathLayer = layer.DeathLayer;
                // Scaled gravity and wind are computed once per Update here and shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle is still short of its current keyframe's time, only
                    // physics runs. Otherwise it moves to the next keyframe or dies.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, deltaInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // A dead particle hands its final render position, velocity, colour
                            // and render size to a new context on the death layer, which can then
                            // emit from where the particle ended.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position          = particles[i].RenderPosition;
                            emitterContext.PrevPosition      = emitterContext.Position;
                            emitterContext.Direction         = particles[i].Direction;
                            emitterContext.Color.R           = particles[i].ColorR;
                            emitterContext.Color.G           = particles[i].ColorG;
                            emitterContext.Color.B           = particles[i].ColorB;
                            emitterContext.Color.A           = particles[i].ColorA;
                            emitterContext.Size.X            = particles[i].RenderSizeX;
                            emitterContext.Size.Y            = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount         = 0f;
                            emitterContext.LifeTime          = particles[i].LifeTime;
                            // float.MinValue keeps the context's elapsed time below zero for good,
                            // so the rate phase skips it. Its burst count is still emitted,
                            // because the burst loop does not check elapsed time.
                            emitterContext.ElapsedTime       = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;
                            // Swap-remove: the last particle fills slot i and the count shrinks,
                            // so particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging, because the i-- below runs
                            // ProcessLifeTime again on this particle with the full delta. That
                            // repeat lets one frame pass through several keyframes.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }

                        // Re-examines slot i, which now holds either the swapped-in particle or
                        // this particle at its new keyframe.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var             emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit wraps to a large uint here and is then capped by
                // Capacity, so writes never go past the buffer.
                uint            particleLimit   = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                for (int i_0 = 0; i_0 < layer.EmittersCount; i_0++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i_0];
                    // Pending burst particles are emitted at the context's current position. Any
                    // left over after the limit is reached stay in EmitParticleCount for a later
                    // Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0f);
                        // The result is not checked, so a particle that NextKeyFrame reports as
                        // dead is still counted and is left to the next Update's life-time pass.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle. With rate 0.02, a stored 0.01 and
                // a 0.05 s frame, the accumulator is 0.06 and three particles are emitted with
                // leftovers 0.04, 0.02 and 0.00.
                float   emitRate      = emitterEnvironment.EmissionRate;
                if (emitRate > 0f)
                {
                    for (int i_0 = 0; i_0 < layer.EmittersCount; i_0++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i_0];
                        var                elapsedTime    = (emitterContext.ElapsedTime += deltaInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration != -1f && elapsedTime > emitterEnvironment.Duration) continue;
                        // The start and end percents limit emission to a window of the context's
                        // LifeTime. The check is skipped for the full window of 0 to 1.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float end   = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end) continue;
                        }

                        float currentEmitCount = emitterContext.EmitCount + deltaInSeconds;
                        while (currentEmitCount >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            currentEmitCount -= emitRate;
                            // The leftover time is the age of this particle within the frame, so
                            // the earliest particle of the frame is the oldest and sits closest to
                            // PrevPosition.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, currentEmitCount * frames);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by its leftover time at once. If that time
                            // passes a keyframe, the particle moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, currentEmitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, currentEmitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the particle limit stopped the loop, whole unused intervals are
                        // dropped so that they do not come out as a burst later. For example, 0.07
                        // with rate 0.02 becomes 0.01.
                        if (currentEmitCount >= emitRate) currentEmitCount %= emitRate;
                        emitterContext.EmitCount = currentEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before its current keyframe.
        /// StartTimePercent is a fraction of LifeTime: with LifeTime 2 s and a start of 0.5, this
        /// returns true until 1 s has passed.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are combined with the layer scale through Vector2D.Multiply and written
        /// to the shared context, which StepParticle reads instead of the raw environment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Keyframe deltas change colour, size,
        /// rotation and frame linearly. Velocity is updated from the summed accelerations before
        /// position, so position uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX  += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY  += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame  += timeInSeconds * particle->FrameSpeed;
            Vector2D accel = Vector2D.Zero;
            // Radial acceleration points along the offset from the emit point, and tangential
            // acceleration is perpendicular to it. At a zero offset there is no direction, so both
            // are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out var direction);
                var atangent = new Vector2D(direction.Y, -direction.X);
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;
                atangent.X  *= particle->TangentialAccel;
                atangent.Y  *= particle->TangentialAccel;
                accel.X     =  direction.X + atangent.X;
                accel.Y     =  direction.Y + atangent.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            // Magnetic pull grows with the distance from the particle's simulated position to
            // MagneticPoint. It uses EmitPosition plus Position, not the blended render position.
            var magneticDir = new Vector2D
            {
                X = physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X,
                Y = physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y
            };
            magneticDir.X *= physicsEnvironment.MagneticForce;
            magneticDir.Y *= physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticDir, out accel);
            // Air resistance works against the current velocity in proportion to it.
            var airDir = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(in accel, in airDir, out accel);
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is never added to the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The render position is pulled toward BlendPosition by the fraction of life used.
            // With multiplier 1, a particle halfway through its life gets a factor of 0.5.
            var blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so that each flagged
        /// property reaches the new keyframe's value exactly when that keyframe's start time
        /// arrives. Returns false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last key frame, Loopback restarts at frame 0 with elapsed time reset.
            // Otherwise false marks the particle as dead. A particle with no lifetime dies even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime   = 0f;
            }

            ref var previousFrame  = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which properties animate
            // toward the next one. Random values are drawn only for flagged properties, so the
            // flags also change the random sequence.
            var   previousUpdate = previousFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float    cur_time, arg, r, g, b, a;
            ref var  curFrame    = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the new keyframe. For example, 0.5 s left with
            // ColorA going from 1 to 0 gives cur_time 2 and DeltaColorA -2 per second.
            cur_time = 1f / (curFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((previousUpdate & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                arg                  = 1f - random.NextFloat() * 2f;
                // The target colour is scaled by the particle's mask, but the variance is added
                // unmasked.
                r                    = curFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (r + curFrame.ColorVariance.R * arg - particle->ColorR) * cur_time;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((previousUpdate & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
            {
                arg                  = 1f - random.NextFloat() * 2f;
                g                    = curFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (g + curFrame.ColorVariance.G * arg - particle->ColorG) * cur_time;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((previousUpdate & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                arg                  = 1f - random.NextFloat() * 2f;
                b                    = curFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (b + curFrame.ColorVariance.B * arg - particle->ColorB) * cur_time;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((previousUpdate & ParticlesFlags.ColorA) == ParticlesFlags.ColorA)
            {
                arg                  = 1f - random.NextFloat() * 2f;
                a                    = curFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (a + curFrame.ColorVariance.A * arg - particle->ColorA) * cur_time;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((previousUpdate & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
            {
                arg                 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (curFrame.Size.X + curFrame.SizeVariance.X * arg - particle->SizeX) * cur_time;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((previousUpdate & ParticlesFlags.SizeY) == ParticlesFlags.SizeY)
            {
                arg                 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (curFrame.Size.Y + curFrame.SizeVariance.Y * arg - particle->SizeY) * cur_time;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            if ((previousUpdate & ParticlesFlags.Rotate) == ParticlesFlags.Rotate)
            {
                arg                   = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (curFrame.Rotate + curFrame.RotateVariance * arg - particle->Rotate) * cur_time;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This draw is taken whether or not the frame flag is set. It feeds either the frame
            // target or a new FrameSpeed from the emitter.
            arg = 1f - random.NextFloat() * 2f;
            if ((previousUpdate & ParticlesFlags.Frame) == ParticlesFlags.Frame)
            {
                particle->FrameSpeed = (curFrame.Frame + curFrame.FrameVariance * arg - particle->Frame) * cur_time;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * arg;
            }

            return true;
        }
    }
}
