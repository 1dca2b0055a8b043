/*
 * Advances a particle layer by one frame and spawns new particles into the layer's raw byte
 * buffer, which it reads as an array of Particle16236616 structs. Update ages every live particle,
 * moving it to its next keyframe or removing it, and integrates the survivors with StepParticle.
 * It then emits pending burst particles for each emitter context, and then emits at the emitter's
 * rate. Each new particle is set up by InitParticle and given per-keyframe rates by NextKeyFrame.
 * ElapsedTime, LifeTime and KeyFrameIndex on each particle are the state these helpers share, and
 * every random draw happens in a fixed order per particle.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073203196 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle in the layer buffer, which Update reinterprets as
        /// Particle16236616 pointers.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, using only the keyframe 0 values.
        /// delta places the emit point between the context's current position (delta 0) and its
        /// previous position (delta 1). For example, Position (10,0), PrevPosition (0,0) and delta
        /// 0.25 give offset (-2.5,0) and EmitPosition (7.5,0).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D v;
            float r;

            // 1 - 2u turns a uniform draw u into a signed factor, so u = 0 gives +1 and u = 1
            // gives -1. Every "value + variance * r" below uses this pattern to spread a value
            // evenly on both sides of its base.
            r = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D offsetPosition = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offsetPosition);
            Vector2D.Multiply(in offsetPosition, delta, out offsetPosition);
            Vector2D.Add(in emitterContext.Position, in offsetPosition, out particle->EmitPosition);

            Vector2D position;
            // The shape function gives an offset that is then jittered per axis and shifted by the
            // emitter's position relative to origin. Position stays relative to EmitPosition, so
            // the rotation and scale below act around the emit point.
            emitter.Function.Function(random, emitter, out position);
            // v is kept after the jitter because the same draws later choose the colour mask
            // pixel, which ties a particle's mask colour to where it spawned.
            v.X = random.NextFloat();
            position.X += (v.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            v.Y = random.NextFloat();
            position.Y += (v.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of transform is applied: x' = A·x + B·y and y' = C·x + D·y.
            // There is no translation, because EmitPosition already supplies the placement.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            r = 1f - random.NextFloat() * 2f;

            float ca, sa;
            // The angle is in degrees. The unit direction goes through the same 2x2 transform, so
            // a rotated transform also rotates the emission angle.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out ca, out sa);

            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;

            r =  1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            r = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
            r = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

            // The emitter's own velocity is added after the speed scaling, so speed variance does
            // not change how much velocity is inherited.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The mask lookup is row-major over 32-bit ARGB pixels. For example, width 64 and v.X
            // 0.5 give column (int)(0.5·63) = 31. Because both draws are below 1 in practice, the
            // index stays within the last row and column.
            Size imgSize = emitter.ColorMaskImageSize;
            int x = (int)(v.X * (imgSize.Width - 1));
            int y = (int)(v.Y * (imgSize.Height - 1));
            uint* img = (uint*)emitter.ColorMaskImage;
            img += x + y * imgSize.Width;

            Color colorMaskX;
            colorMaskX.Argb = *img;
            ColorF colorMask;
            // Multiplying by 1/255 maps each 0–255 channel byte to 0..1.
            colorMask.R = colorMaskX.R * 0.003921569f;
            colorMask.G = colorMaskX.G * 0.003921569f;
            colorMask.B = colorMaskX.B * 0.003921569f;
            colorMask.A = colorMaskX.A * 0.003921569f;

            // Each channel is the keyframe 0 colour times the mask, blended toward the context
            // colour by ColorInheritance, plus variance. For example, R 1, mask 0.5, inheritance
            // 0.25 and context 0.8 give 0.5·0.75 + 0.8·0.25 = 0.575 ± variance. The mask is stored
            // because NextKeyFrame applies it to every later target colour.
            r = 1f - random.NextFloat() * 2f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * r;

            r = 1f - random.NextFloat() * 2f;
            // Size uses the same inherit-then-vary scheme, without a mask. RenderSize is seeded
            // here because StepParticle rebuilds it from Size every step and then adds turbulence
            // on top.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * r;
            particle->RenderSizeX = particle->SizeX;
            r = 1f - random.NextFloat() * 2f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * r;
            particle->RenderSizeY = particle->SizeY;

            r = 1f - random.NextFloat() * 2f;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * r;

            r = 1f - random.NextFloat() * 2f;
            // FrameSpeed set here is only provisional, because NextKeyFrame overwrites it as soon
            // as the particle starts heading to keyframe 1.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * r;

            r = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }

        /// <summary>
        /// Time comes in as frameTime and is scaled by 0.001, so every other value here is in
        /// seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // secondsInverseProper turns leftover emit time into a fraction of this frame, which
            // InitParticle uses to place the particle along the emitter's path.
            float timeInSeconds = frameTime * 0.001f;
            float secondsInverseProper = 1f / timeInSeconds;
            // Pinning the byte array keeps particlesData valid for every pointer use in this
            // method, including the emission loops.
            fixed (byte* pb = layer.ParticlesData)
            {
                Particle16236616* particlesData = (Particle16236616*)pb;
                Emitter description = layer.Emitter;
                long particlesCount;
                uint particlesLimit;

                // If a particle has reached its target keyframe time, NextKeyFrame either
                // retargets it or reports that it expired. An expired particle is replaced by the
                // last particle (swap-remove, so order is not kept). A retargeted particle has
                // this frame's time taken back out. Either way i-- revisits the slot, so the time
                // is applied again: the swapped-in particle gets its own step, and a retargeted
                // one can cross several keyframes in one frame. On loopback the age was reset to
                // 0, so subtracting and re-adding the time leaves it at 0.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    bool result = ProcessLifeTime(particlesData + i, description.KeyFrames, timeInSeconds);
                    if (!result)
                    {
                        result = NextKeyFrame(random, description, particlesData + i);
                        if (!result)
                        {
                            layer.ParticlesCount--;
                            particlesData[i] = particlesData[layer.ParticlesCount];
                        }
                        else
                        {
                            particlesData[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                    else
                    {
                        StepParticle(description, particlesData + i, timeInSeconds);
                    }
                }

                // Emission is capped at the smaller of ParticleLimit and Capacity. A negative
                // ParticleLimit wraps to a huge uint under the cast and so ends up at Capacity.
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                particlesLimit = (uint)description.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                // Burst emission spawns each context's queued EmitParticleCount particles with
                // delta 0: at the current position, unaged and unstepped. Any count left over when
                // the limit is hit stays queued for later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    particlesCount = layer.ParticlesCount;
                    while (emitterContext.EmitParticleCount > 0 && particlesCount < particlesLimit)
                    {
                        InitParticle(random, description, ref emitterContext, in origin, in transform, particlesData + particlesCount, 0f);

                        NextKeyFrame(random, description, particlesData + particlesCount);

                        layer.ParticlesCount++;
                        particlesCount++;

                        emitterContext.EmitParticleCount -= 1;
                    }
                }

                // At-rate emission treats EmissionRate as seconds between particles, and EmitCount
                // builds up time. For example, rate 0.02, stored 0.01 and a 0.05 s frame give
                // 0.06. That yields particles with leftovers 0.04, 0.02 and 0.00, so deltas 0.8,
                // 0.4 and 0. Earlier particles spawn nearer PrevPosition and are already aged by
                // their leftover.
                particlesCount = layer.ParticlesCount;
                float emissionRate = description.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += timeInSeconds;

                        // A Duration of -1 emits without end. Otherwise emission stops once the
                        // context has run for Duration seconds. Emission also needs the half-open
                        // window [StartEmitTimePercent, EndEmitTimePercent) of the context's
                        // LifeTime.
                        if (description.Duration == -1 || emitterContext.ElapsedTime <= description.Duration)
                        {

                            float timeFrom = (description.StartEmitTimePercent * emitterContext.LifeTime);
                            float timeTo = (description.EndEmitTimePercent * emitterContext.LifeTime);
                            if (emitterContext.ElapsedTime >= timeFrom && emitterContext.ElapsedTime < timeTo)
                            {
                                emitterContext.EmitCount += timeInSeconds;

                                while (emitterContext.EmitCount >= emissionRate && particlesCount < particlesLimit)
                                {
                                    emitterContext.EmitCount -= emissionRate;

                                    InitParticle(random, description, ref emitterContext, in origin, in transform, particlesData + particlesCount, emitterContext.EmitCount * secondsInverseProper);

                                    NextKeyFrame(random, description, particlesData + particlesCount);

                                    // The new particle is aged by its leftover time. If that
                                    // already puts it past its first target keyframe, the count is
                                    // not advanced, so the next spawn reuses the slot.
                                    bool result = ProcessLifeTime(particlesData + particlesCount, description.KeyFrames, emitterContext.EmitCount);
                                    if (result)
                                    {
                                        StepParticle(description, particlesData + particlesCount, emitterContext.EmitCount);
                                        layer.ParticlesCount++;
                                        particlesCount++;
                                    }
                                }

                                // When the limit stopped emission, whole pending intervals are
                                // dropped and only the fraction is kept, so freed slots later
                                // don't cause a catch-up burst.
                                if (emitterContext.EmitCount >= emissionRate)
                                {
                                    emitterContext.EmitCount %= emissionRate;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still short of its target keyframe,
        /// the one at KeyFrameIndex, which NextKeyFrame has already advanced. For example, LifeTime
        /// 2 and StartTimePercent 0.5 put that keyframe at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// One explicit Euler step. The per-second rates from NextKeyFrame move colour, size and
        /// rotation linearly, so they land on the keyframe targets when the keyframe's time
        /// arrives.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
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

            Vector2D newPosition = Vector2D.Zero;
            Vector2D magneticForce, airResistance;
            float viscosity, step;
            Vector2D turbulenceValue = new Vector2D();
            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped when Position is exactly zero and the normalization has no direction. A
            // positive RadialAccel pushes outward, and (y, -x) is the perpendicular used for the
            // tangential part.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D norm = new Vector2D(), norm2;

                Vector2D.Normalize(in particle->Position, out norm);
                norm2 = new Vector2D(norm.Y, -norm.X);
                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;
                norm2.X *= particle->TangentialAccel;
                norm2.Y *= particle->TangentialAccel;

                newPosition.X = norm.X + norm2.X;
                newPosition.Y = norm.Y + norm2.Y;
            }

            newPosition.X += description.Gravity.X;
            newPosition.Y += description.Gravity.Y;

            // The pull grows with the distance from the particle's absolute position (EmitPosition
            // + Position) to MagneticPoint, like a spring.
            magneticForce.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magneticForce.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in newPosition, in magneticForce, out newPosition);

            // Drag opposes the current velocity in proportion to its size.
            airResistance.X = -particle->Direction.X * description.AirResistance;
            airResistance.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in newPosition, in airResistance, out newPosition);

            particle->Direction.X += newPosition.X * timeInSeconds;
            particle->Direction.Y += newPosition.Y * timeInSeconds;

            // Viscosity is treated as a damping factor per millisecond, raised to the truncated
            // step in whole milliseconds. For example, a 16.7 ms step uses exponent 16.
            viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly, so drag and viscosity do not damp it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend toward BlendPosition uses the life fraction times BlendAlphaMultiplier.
            // For example, age 1, LifeTime 4 and multiplier 0.8 give 0.2. Only RenderPosition
            // changes, so the blend is recomputed fresh each step rather than accumulating.
            step = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, step, out particle->RenderPosition);
            // These are coordinates normalized to TurbulenceArea. Turbulence applies only while
            // both lie in [0,1).
            turbulenceValue.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulenceValue.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (turbulenceValue.X >= 0 && turbulenceValue.Y >= 0 && turbulenceValue.X < 1 && turbulenceValue.Y < 1)
            {
                // Turbulence fades in with age and is clamped at 1. For example, a fade time of
                // 0.5 and age 0.25 give 0.5.
                step = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (step > 1)
                {
                    step = 1;
                }

                // The map holds one byte per texel. x and y index two texels from the same
                // normalized point, the second with the axes swapped, giving separate X and Y
                // samples. For example, a 100×100 map and (0.3, 0.6) give 30 + 60·100 = 6030 and
                // 60 + 30·100 = 3060.
                byte* img = (byte*)description.TurbulenceMapImage;
                int clr;
                int x = (int)(turbulenceValue.X * description.TurbulenceMapImageSize.Width) + (int)(turbulenceValue.Y * description.TurbulenceMapImageSize.Height) * (description.TurbulenceMapImageSize.Width);
                int y = (int)(turbulenceValue.Y * description.TurbulenceMapImageSize.Width) + (int)(turbulenceValue.X * description.TurbulenceMapImageSize.Height) * (description.TurbulenceMapImageSize.Width);

                clr = img[x];
                turbulenceValue.X = clr;
                clr = img[y];
                turbulenceValue.Y = clr;
                turbulenceValue.X *= 0.003921569f;
                turbulenceValue.Y *= 0.003921569f;

                // This maps a byte to -1..1: 0 gives -1, 255 gives +1, and mid values give about
                // 0.
                turbulenceValue.X = turbulenceValue.X * 2f - 1f;
                turbulenceValue.Y = turbulenceValue.Y * 2f - 1f;
                Vector2D.Multiply(in turbulenceValue, description.TurbulenceAffectPosition * step, out turbulenceValue);
                Vector2D.Add(in particle->RenderPosition, in turbulenceValue, out particle->RenderPosition);

                // The same two texels also jitter the render size, scaled by TurbulenceAffectSize
                // and the fade. The size is clamped at zero, and SizeX/SizeY stay untouched, so
                // nothing accumulates.
                step *= description.TurbulenceAffectSize;
                clr = img[x];
                turbulenceValue.X = clr;
                turbulenceValue.X *= 0.003921569f;
                turbulenceValue.X = turbulenceValue.X * 2f - 1f;
                turbulenceValue.X *= step;
                particle->RenderSizeX += turbulenceValue.X;
                if (particle->RenderSizeX < 0)
                {
                    particle->RenderSizeX = 0;
                }
                clr = img[y];
                turbulenceValue.Y = clr;
                turbulenceValue.Y *= 0.003921569f;
                turbulenceValue.Y = turbulenceValue.Y * 2f - 1f;
                turbulenceValue.Y *= step;
                particle->RenderSizeY += turbulenceValue.Y;
                if (particle->RenderSizeY < 0)
                {
                    particle->RenderSizeY = 0;
                }
            }
        }

        /// <summary>
        /// Advances the particle to its next keyframe and sets per-second rates so that
        /// StepParticle reaches that keyframe's values at its start time. It returns false when the
        /// particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle)
        {
            // On the last keyframe the particle expires unless the emitter loops and it has a
            // lifetime, in which case it restarts at keyframe 0 with its age reset but keeps its
            // current colour, size and rotation as the starting values.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags are read from the keyframe being left before the index moves, so each
            // segment's flags belong to its starting keyframe. A cleared flag freezes that
            // property through a zero rate.
            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            KeyFrame2 nextKeyFrame;

            float dt;
            ParticlesFlags flags = keyFrame.UpdateFlags;
            float r;
            float colorValue;

            particle->KeyFrameIndex++;
            nextKeyFrame = emitter.KeyFrames[particle->KeyFrameIndex];

            // dt is the reciprocal of the seconds left until the next keyframe starts. For
            // example, LifeTime 2, StartTimePercent 0.5 and elapsed 0.2 give 1/0.8 = 1.25. Each
            // delta is (target - current)·dt per second.
            dt = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                // Target colours are scaled by the mask stored at spawn, so the mask tint lasts
                // through every keyframe.
                colorValue = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((colorValue + nextKeyFrame.ColorVariance.R * r) - particle->ColorR) * dt;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((colorValue + nextKeyFrame.ColorVariance.G * r) - particle->ColorG) * dt;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((colorValue + nextKeyFrame.ColorVariance.B * r) - particle->ColorB) * dt;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((colorValue + nextKeyFrame.ColorVariance.A * r) - particle->ColorA) * dt;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r) - particle->SizeX) * dt;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = ((nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r) - particle->SizeY) * dt;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                r = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * r) - particle->Rotate) * dt;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens whether or not the flag is set, so the random sequence stays the
            // same either way. With Frame set, the speed is chosen to reach the target frame.
            // Otherwise a new random emitter speed is drawn for each segment.
            r = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r) - particle->Frame) * dt;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
            }

            return true;
        }
    }
}
