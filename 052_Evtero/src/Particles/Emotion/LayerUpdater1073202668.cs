/*
 * Advances and spawns the particles of one layer on each frame. Update ages every live particle,
 * moves it to its next keyframe or removes it, and steps its physics; it then spawns the particles
 * the emitter contexts still owe and those due from the emission interval. Particles live as
 * fixed-size records in the layer's byte buffer, read through a pointer, and a removed particle is
 * replaced by the last record. InitParticle fills a new particle from the emitter, its context and
 * keyframe 0, and NextKeyFrame sets per-second rates that carry each property to the next
 * keyframe, which StepParticle then applies with forces, wind, blending and a turbulence map.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073202668 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as a packed
        /// array of these records, so the buffer must hold ParticlesCount of them.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills a fresh particle. delta is the fraction of the frame between the particle's birth
        /// and the frame's end: 0 places it at the context's current position, and larger values
        /// move it toward PrevPosition. Each randomised property uses variance = 1 - 2r, which maps
        /// a draw r of 0 to +1 and a draw of 1 to -1, so the spread is symmetric around the base
        /// value.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D tmp, particlePosition;
            ref Emitter emitter = ref layer.Emitter;
            float variance;

            // Init particle
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            // Delta
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);
            // Position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePosition);

            // tmp.X and tmp.Y keep their draws, because the colour-mask sampling below reuses them
            // to choose a pixel, which ties the sampled mask colour to the position jitter.
            tmp.X = random.NextFloat();
            particlePosition.X += (tmp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            particlePosition.X += emitter.EmitterPosition.X - origin.X;

            tmp.Y = random.NextFloat();
            particlePosition.Y += (tmp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            particlePosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, with no translation, so Position stays
            // relative to EmitPosition; RenderPosition is their sum.
            particle->Position.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            particle->Position.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            // Direction
            particlePosition.X += emitter.DirectionOrigin.X;
            particlePosition.Y += emitter.DirectionOrigin.Y;
            if (particlePosition.X != 0.0f || particlePosition.Y != 0.0f)
                Vector2D.Normalize(in particlePosition, out particlePosition);

            // Normalising happens before the transform, so any scale in transform also scales the
            // speed applied next.
            particle->Direction.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            particle->Direction.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;

            variance = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;

            // From here on Direction holds a velocity (unit direction times speed), and
            // StepParticle integrates it as one.
            Vector2D.Multiply(in particle->Direction, speed, out particle->Direction);

            // Radial And Tangential Acceleration
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Velocity
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // ColorMask Sampling
            int x = (int)(tmp.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(tmp.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskImage = (uint*)emitter.ColorMaskImage;
            colorMaskImage += x + y * emitter.ColorMaskImageSize.Width;
            Color colorMask;
            colorMask.Argb = *colorMaskImage;
            ColorF colorMaskF;
            // Multiplying by 0.003921569 maps each byte channel from 0..255 onto 0..1.
            colorMaskF.R = colorMask.R * 0.003921569f;
            colorMaskF.G = colorMask.G * 0.003921569f;
            colorMaskF.B = colorMask.B * 0.003921569f;
            colorMaskF.A = colorMask.A * 0.003921569f;

            //R
            variance = 1.0f - random.NextFloat() * 2.0f;

            // The keyframe-0 colour is multiplied by the mask and then mixed with the context
            // colour by ColorInheritance before variance is added. With R 1.0, mask 0.5,
            // inheritance 0.25 and context R 0.2, this gives 0.5 * 0.75 + 0.05 = 0.425. The mask
            // is stored so NextKeyFrame can apply it to later keyframe targets as well.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            // G
            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            // B
            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            // A
            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Size
            variance = 1.0f - random.NextFloat() * 2.0f;

            // Size is mixed with the context size by SizeInheritance but is not masked. RenderSize
            // starts equal to Size because StepParticle rebuilds it from Size on each step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            // Rotate
            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            // Frame
            variance = 1.0f - random.NextFloat() * 2.0f;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // FrameSpeed comes from the emitter at birth, and NextKeyFrame may replace it at each
            // keyframe change.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is scaled by 0.001 to give seconds. The order of work matters: existing
        /// particles are processed first, then pending context emissions, then interval emission,
        /// so newly spawned particles are not aged twice in one frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float inverseTimeInSeconds = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)particlesData;

                // Context
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // The turbulence lookup reads the layer's total elapsed time from this context,
                // which lives on the stack for this call only.
                physicsContext->ElapsedTime = layer.ElapsedTime;

                // Transform physics parameters
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Update particles
                for (int x = 0; x < layer.ParticlesCount; x++)
                {
                    // ProcessLifeTime adds the frame time. While the particle is still short of
                    // its current keyframe's start time it is stepped; otherwise it either
                    // advances a keyframe or is removed.
                    if (ProcessLifeTime(particles + x, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + x, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + x))
                        {
                            // Removal copies the last record into slot x. When x is the last slot,
                            // the record copies onto itself and the loop then ends.
                            layer.ParticlesCount--;
                            particles[x] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time is subtracted because the x-- below makes the same slot run
                            // again and ProcessLifeTime adds the time back. Without this, a
                            // particle that changed keyframe would age twice in the frame.
                            particles[x].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot x, which now holds either the moved-in last particle, not
                        // yet processed this frame, or the same particle aimed at its new
                        // keyframe.
                        x--;
                    }
                }

                // New emitted particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emissionContexts = layer.EmitterContexts;

                // Casting to uint turns a negative limit into a very large value, which the
                // Capacity check below then bounds.
                uint particlesMax = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesMax > layer.Capacity)
                    particlesMax = layer.Capacity;

                for (int x = 0; x < layer.EmittersCount; x++)
                {
                    ref EmitterContext emitCtx = ref emissionContexts[x];

                    while (emitCtx.EmitParticleCount > 0 && layer.ParticlesCount < particlesMax)
                    {
                        // Particles owed by a context are spawned at its current position with
                        // delta 0, and NextKeyFrame sets their rates toward keyframe 1. Spawning
                        // stops at the particle limit, and what a context still owes stays in
                        // EmitParticleCount for a later frame.
                        InitParticle(random, layer, ref emitCtx, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;

                        emitCtx.EmitParticleCount--;
                    }
                }

                // emission
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: the loop below spends it from
                // accumulated time, so a larger value gives fewer particles. A value of 0 or less
                // turns interval emission off.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int x = 0; x < layer.EmittersCount; x++)
                    {
                        ref EmitterContext emitCtx = ref emissionContexts[x];
                        float elapsedTime = emitCtx.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for an unlimited time;
                        // otherwise it emits only while its elapsed time is at most Duration.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is a fraction of the context's LifeTime and is checked
                            // only when it differs from the full 0..1 range. With LifeTime 2,
                            // start 0.25 and end 0.5, the context emits only between 0.5 s and 1.0
                            // s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitCtx.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitCtx.LifeTime;

                                if (emitCtx.ElapsedTime < startEmitTime || emitCtx.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount carries unused time from the last frame. With rate 0.01,
                            // carry 0.005 and a 0.016 s frame, 0.021 s is available: two particles
                            // are spawned, with leftovers 0.011 and 0.001, and 0.001 is carried
                            // forward.
                            float timeToEmit = emitCtx.EmitCount + timeInSeconds;

                            while (timeToEmit >= emissionRate && layer.ParticlesCount < particlesMax)
                            {
                                timeToEmit -= emissionRate;

                                // The leftover after subtraction is how long before the frame's
                                // end the particle was born. Dividing it by the frame time gives
                                // InitParticle its interpolation fraction; 0.011 / 0.016 = 0.6875
                                // places the particle most of the way back toward the previous
                                // position.
                                InitParticle(random, layer, ref emitCtx, in origin, in transform, particles + layer.ParticlesCount, timeToEmit * inverseTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeToEmit);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // If the particle is not kept, ParticlesCount stays the same, so
                                // the next spawn reuses and overwrites the same slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, timeToEmit);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached when the particle limit stopped the loop. The modulo
                            // drops whole intervals so the backlog cannot grow: with rate 0.01 and
                            // 0.035 left, only 0.005 is carried.
                            if (timeToEmit >= emissionRate)
                                timeToEmit %= emissionRate;

                            emitCtx.EmitCount = timeToEmit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still short of the start time of its current
        /// target keyframe. With LifeTime 2 and StartTimePercent 0.5, it returns true until
        /// ElapsedTime reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by scale once per frame, and StepParticle reads them
            // from the context for every particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Keyframe rates change colour, size, rotation and
        /// frame linearly, and forces are then summed into an acceleration that updates velocity
        /// before position. RenderPosition and RenderSize are rebuilt from Position and Size on
        /// each call, so blending and turbulence offsets do not build up across steps.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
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

            Vector2D reference = Vector2D.Zero;
            Vector2D magneticForceDirection, drag, temp;

            // Radial accel
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // r points away from the emit position, because Position is relative to
                // EmitPosition, and t is r turned a quarter turn. At the emit position itself,
                // radial and tangential acceleration are skipped, since the direction is undefined
                // there.
                Vector2D.Normalize(in particle->Position, out Vector2D r);

                Vector2D t = new Vector2D(r.Y, -r.X);

                r.X *= particle->RadialAccel;
                r.Y *= particle->RadialAccel;

                t.X *= particle->TangentialAccel;
                t.Y *= particle->TangentialAccel;

                reference.X = r.X + t.X;
                reference.Y = r.Y + t.Y;
            }

            // (gravity + radial + tangential) * delta
            reference.X += context->Gravity.X;
            reference.Y += context->Gravity.Y;


            // Magnetic Force
            // difference between point and aim
            magneticForceDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForceDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in reference, in magneticForceDirection, out reference);

            // Drag is proportional to the current velocity and opposes it.
            drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in reference, in drag, out reference);

            Vector2D.Multiply(in reference, timeInSeconds, out reference);

            //v = u + at
            Vector2D.Add(in particle->Direction, in reference, out particle->Direction);

            // Position uses the velocity already updated this step.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            // For liner transitions
            float blendPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);

            // Special For Turbulence
            float turbulenceX = particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime;
            float turbulenceY = particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime;

            // Taking absolute values mirrors negative coordinates onto positive ones, so the map
            // lookup below never sees a negative offset.
            turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
            turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;

            // xx and yy count whole map tiles, and mx and my are offsets inside a tile. On odd
            // tiles the offset is flipped to size - 1 - offset, so neighbouring tiles meet
            // mirror-wise. With Width 64 and x 70: xx is 1 and mx is 6, which becomes 57.
            int xx = (int)turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yy = (int)turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int mx = (int)turbulenceX - xx * physicsEnvironment.TurbulenceMapImageSize.Width;
            int my = (int)turbulenceY - yy * physicsEnvironment.TurbulenceMapImageSize.Height;
            mx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mx << 1)) * (xx & 1);
            my += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (my << 1)) * (yy & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime and is capped at full
            // strength; with a fade time of 0.5 s, a particle aged 0.25 s gets half.
            float blendAlpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (blendAlpha > 1.0f)
                blendAlpha = 1.0f;

            byte* pixels = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulence;
            // The map has one byte per pixel. The X component reads pixel (mx, my) and the Y
            // component reads the vertically mirrored pixel (mx, H-1-my), so one map yields two
            // different values.
            turbulence.X = pixels[my * physicsEnvironment.TurbulenceMapImageSize.Width + mx];// left-right
            turbulence.Y = pixels[((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - my) * physicsEnvironment.TurbulenceMapImageSize.Width) + mx];// up-down
            // Scaling by 0.007843138 and subtracting 1 maps a byte of 0 to -1 and 255 to +1.
            Vector2D.Multiply(in turbulence, 0.007843138f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);

            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * blendAlpha, out temp);

            Vector2D.Add(in particle->RenderPosition, in temp, out particle->RenderPosition);

            // Turbulence also changes the render size, which is clamped at zero so a strong
            // negative sample cannot give a negative size.
            float turbulenceSizeInfluence = physicsEnvironment.TurbulenceAffectSize * blendAlpha;
            particle->RenderSizeX += turbulence.X * turbulenceSizeInfluence;

            if (particle->RenderSizeX < 0.0f)
                particle->RenderSizeX = 0.0f;

            particle->RenderSizeY += turbulence.Y * turbulenceSizeInfluence;

            if (particle->RenderSizeY < 0.0f)
                particle->RenderSizeY = 0.0f;
        }

        /// <summary>
        /// Moves the particle to the following keyframe and recomputes per-second deltas so each
        /// property reaches that keyframe's value (plus fresh variance) exactly at its start time.
        /// Returns false only when the particle is on the last keyframe and the emitter does not
        /// loop back, or keyframes has fewer than two entries for the increment to stay in range.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // last keyframe?
            int i = particle->KeyFrameIndex;

            // A particle with LifeTime of zero or less never loops back. On loopback the index and
            // age restart at zero, so the particle moves from keyframe 0 to keyframe 1 again.
            if (i >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 curKey = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which properties animate toward the next
            // one; a property whose flag is off keeps a rate of 0 and holds its value.
            ParticlesFlags updateFlags = curKey.UpdateFlags;

            particle->KeyFrameIndex++;

            float rcpDelta, variance, nextColor;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            float lifeTimePercent = next.StartTimePercent * particle->LifeTime;
            // The rate divisor is the time still left until the next keyframe starts. With
            // LifeTime 2, next start 0.5 and age 0.2, rcpDelta is 1.25, so a colour moving from
            // 0.2 to 0.6 changes by 0.5 per second and arrives after 0.8 s.
            rcpDelta = 1.0f / (lifeTimePercent - particle->ElapsedTime);

            // R
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                // The colour target is multiplied by the mask stored at birth, so the sampled mask
                // tints every keyframe, not only the first.
                nextColor = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (nextColor + next.ColorVariance.R * variance - particle->ColorR) * rcpDelta;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            // G
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                nextColor = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (nextColor + next.ColorVariance.G * variance - particle->ColorG) * rcpDelta;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            // B
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                nextColor = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (nextColor + next.ColorVariance.B * variance - particle->ColorB) * rcpDelta;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            // A
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                nextColor = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (nextColor + next.ColorVariance.A * variance - particle->ColorA) * rcpDelta;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * rcpDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * variance - particle->SizeY) * rcpDelta;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // Rotate
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1 - random.NextFloat() * 2;

                particle->DeltaRotate = (next.Rotate + next.RotateVariance * variance - particle->Rotate) * rcpDelta;
            }
            else
            {
                particle->DeltaRotate = 0;
            }


            // Frame Speed
            variance = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * variance - particle->Frame) * rcpDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
