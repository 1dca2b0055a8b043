/*
 * Advances one particle layer per frame and spawns new particles into it, while each live particle
 * also serves as an emitter context for the birth layer. Update first ages and steps existing
 * particles, swaps dead ones out of the packed buffer, and copies each survivor's position,
 * velocity, color and size into the birth layer's context at the same index. It then emits each of
 * this layer's emitter contexts' burst count and rate-based count, capped by the smaller of
 * ParticleLimit and Capacity. InitParticle sets a particle's starting state from keyframe 0,
 * NextKeyFrame turns the next keyframe into per-second rates, ProcessLifeTime advances time and
 * detects keyframe boundaries, and StepParticle integrates the forces. NextKeyFrame must follow
 * InitParticle before any stepping, because it sets the keyframe index and rates the other two
 * read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    #pragma warning disable CS0660, CS0661, CS1066, CS1591

    /// <summary>
    /// Works directly on raw Particle15974472 records inside the layer's byte buffer through
    /// pointers, so every index used here must stay below the layer's particle capacity.
    /// </summary>
    public class LayerUpdater1056163837 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record; Update reinterprets ParticlesData as an array of
        /// this struct, so the buffer length must be a multiple of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the parent context;
        /// delta is the fraction of the frame to interpolate the spawn point back along the
        /// parent's last move, 0 for bursts.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D vector;
            // Keeps the two position-jitter draws so the color mask pixel is picked from the same
            // random values, tying mask color to spawn offset.
            Vector2D prng = default;
            
            // For a NextFloat in 0..1 this maps to 1..-1, so each variance is applied
            // symmetrically around its base value; the same pattern recurs below.
            float prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * prngValue;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D emitOffset = default;
            // Interpolates between the parent's current and previous positions: Position (10,0),
            // PrevPosition (0,0), delta 0.25 gives offset (-2.5,0) and EmitPosition (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
            Vector2D.Multiply(in emitOffset, delta, out emitOffset);
            Vector2D.Add(in emitterContext.Position, in emitOffset, out (*particle).EmitPosition);

            // The emitter's shape function supplies the base offset, which then gets per-axis
            // jitter and the emitter's position relative to origin before the transform is
            // applied.
            emitter.Function.Function(random, emitter, out vector);
            prng.X = random.NextFloat();
            vector.X += ((prng.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            vector.X += emitter.EmitterPosition.X - origin.X;
            prng.Y = random.NextFloat();
            vector.Y += ((prng.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            vector.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * vector.X + transform.B * vector.Y;
            (*particle).Position.Y = transform.C * vector.X + transform.D * vector.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            // Angle and AngleVariance are in degrees; the unit direction is transformed the same
            // way as the position offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * prngValue), out var cosAngle, out var sinAngle);
            (*particle).Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            (*particle).Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            // Speed scales the unit direction into a velocity, to which the parent's velocity
            // times SpeedInheritance is added below.
            var speedRandom = emitter.Speed + emitter.SpeedVariance * prngValue;
            (*particle).Direction.X *= speedRandom;
            (*particle).Direction.Y *= speedRandom;

            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * prngValue;
            
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scaling by size minus one keeps a 0..1 draw inside the image bounds, for example
            // width 64 and draw 0.5 give column 31.
            var colorMaskX = (int)(prng.X * (emitter.ColorMaskImageSize.Width - 1));
            var colorMaskY = (int)(prng.Y * (emitter.ColorMaskImageSize.Height - 1));
            var colorMaskImage = (uint*)emitter.ColorMaskImage;
            // Row-major addressing of 32-bit pixels: column plus row times width.
            colorMaskImage += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;
            Color colorMaskPixel;
            colorMaskPixel.Argb = *colorMaskImage;
            ColorF colorMask;
            // Each 8-bit channel is scaled by 1/255 into the 0..1 range that keyframe colors use.
            colorMask.R = colorMaskPixel.R * (1.0f / 255);
            colorMask.G = colorMaskPixel.G * (1.0f / 255);
            colorMask.B = colorMaskPixel.B * (1.0f / 255);
            colorMask.A = colorMaskPixel.A * (1.0f / 255);

            // Each channel is keyframe 0 color times mask, blended with the parent's color by
            // ColorInheritance, plus variance: color 1, mask 0.5, inheritance 0.25, parent 0 gives
            // 0.375 before variance. The mask is stored so NextKeyFrame can apply it to later
            // targets.
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * prngValue;
            // Size follows the color recipe without a mask, blending with the parent's size by
            // SizeInheritance.
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeY = emitter.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * prngValue;
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * prngValue;
            // This FrameSpeed holds only until NextKeyFrame, which either recomputes it to reach
            // the next keyframe's frame or re-randomizes it.
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * prngValue;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are updated first, then burst emission,
        /// then rate emission, so new particles are not stepped twice in one frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            var timeInSeconds = frameTime * .001f;
            // Used to turn leftover emission time into a frame fraction; a zero frameTime makes
            // this infinite.
            var inverseTimeInSeconds = 1.0f / timeInSeconds;
            // Pins the managed buffer so the pointer arithmetic stays valid for the whole update.
            fixed(byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle15974472*)particlesData;

                // The birth layer holds one emitter context per particle of this layer, kept at
                // the same index as the particle.
                var emitterContexts = layer.BirthLayer;
                var particleEmitter = layer.Emitter;
                for(int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still before its target keyframe's start time;
                    // only then is it integrated.
                    if (ProcessLifeTime(&particles[i], particleEmitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(particleEmitter, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // The boundary was reached: either advance to the next keyframe or, if
                        // none remains, remove the particle.
                        if (!NextKeyFrame(random, particleEmitter, &particles[i]))
                        {
                            // Removal swaps the last particle into slot i, and the birth layer's
                            // context is removed at the same index so the two arrays stay aligned.
                            emitterContexts.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time so the re-run of slot i through
                            // ProcessLifeTime adds it once, not twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Reprocesses slot i: either the particle moved in from the end, not yet
                        // updated this frame, or the same particle under its new keyframe.
                        i--;
                        continue;
                    }

                    // Records the particle's state so the birth layer can emit from it;
                    // PrevPosition keeps last frame's spot for spawn interpolation.
                    ref var emitterContext = ref emitterContexts.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].SizeX;
                    emitterContext.Size.Y = particles[i].SizeY;
                }

                var emitterContextBuffer = layer.EmitterContexts;
                // The effective cap is the smaller of the emitter limit and the buffer capacity.
                var maxParticles = (uint)particleEmitter.ParticleLimit;
                if (maxParticles > layer.Capacity)
                    maxParticles = layer.Capacity;
                for(int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContextBuffer[i];
                    // Burst emission: any EmitParticleCount left when the cap is hit stays in the
                    // context and is retried on later frames.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, particleEmitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        // Sets keyframe index 1 and the per-second rates; its result is ignored,
                        // so a new particle is kept even with a single keyframe.
                        NextKeyFrame(random, particleEmitter, &particles[layer.ParticlesCount]);

                        ref var birthEmitterContext = ref emitterContexts.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the child's first emissions get no
                        // interpolation offset.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
                        birthEmitterContext.EmitParticleCount = emitterContexts.Emitter.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A context that fails the probability gets float.MinValue, which keeps
                        // its elapsed time below any non-negative start time, so the rate branch
                        // never emits for it; its burst count is still set.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= emitterContexts.Emitter.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds per particle, since leftover time is consumed in
                // steps of it; zero or negative disables timed emission.
                var emitRate = particleEmitter.EmissionRate;
                if (emitRate > 0.0f)
                {
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContextBuffer[i];
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A Duration of -1 means the context emits without time limit.
                        if (particleEmitter.Duration == -1.0f || emitterContext.ElapsedTime <= particleEmitter.Duration)
                        {
                            // The emission window is a fraction of the context's lifetime,
                            // inclusive at start and exclusive at end.
                            var startEmitTime = particleEmitter.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = particleEmitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime)
                            {
                                // EmitCount carries unspent time between frames. Example: carry 0,
                                // frame 0.1 s, rate 0.03 gives emissions with 0.07, 0.04 and 0.01
                                // s left, and a carry of 0.01.
                                var leftEmitTime = emitterContext.EmitCount + timeInSeconds;
                                while(leftEmitTime >= emitRate && layer.ParticlesCount < maxParticles)
                                {
                                    leftEmitTime -= emitRate;
                                    // The fraction of the frame still left after this emission
                                    // places earlier emissions further back along the parent's
                                    // path: 0.07 of 0.1 gives 0.7.
                                    InitParticle(random, particleEmitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], leftEmitTime * inverseTimeInSeconds);
                                    NextKeyFrame(random, particleEmitter, &particles[layer.ParticlesCount]);

                                    // Ages the new particle by the time left in the frame; if that
                                    // already reaches its next keyframe, the particle is not
                                    // counted and its slot is reused by the next emission.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], particleEmitter.KeyFrames, leftEmitTime))
                                    {                      
                                        ref var birthEmitterContext = ref emitterContexts.AddEmitter();
                                        // Taken before stepping, so the child context sees the
                                        // particle's spawn point as its previous position.
                                        birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                
                                        StepParticle(particleEmitter, &particles[layer.ParticlesCount], leftEmitTime);
                                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
                                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
                                        birthEmitterContext.EmitParticleCount = emitterContexts.Emitter.InitialParticleCount;
                                        // Stores a negative offset in the range -frame..0, for
                                        // example 0.07 - 0.1 = -0.03, as the child's starting
                                        // carry.
                                        birthEmitterContext.EmitCount = leftEmitTime - timeInSeconds;
                                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        birthEmitterContext.ElapsedTime = random.NextFloat() <= emitterContexts.Emitter.EmitProbability ? 0 : float.MinValue;

                                        // Only accepted particles advance the count.
                                        layer.ParticlesCount++;                                
                                    }
                                }
                                // When the cap stopped emission, whole intervals are dropped so
                                // the backlog does not burst later: 0.1 % 0.03 leaves 0.01.
                                if (leftEmitTime >= emitRate)
                                    leftEmitTime %= emitRate;
                                emitterContext.EmitCount = leftEmitTime;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before its target keyframe,
        /// which NextKeyFrame has already advanced the index to; KeyFrameIndex must be a valid
        /// keyframe index.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Applies one explicit Euler step of length timeInSeconds: linear color and size rates,
        /// frame advance, forces on velocity, then position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D vector, drag;
            float powerViscosity;
            Vector2D directionNormal = default;
            // Radial and tangential acceleration follow the offset from EmitPosition; they are
            // skipped at zero offset, where there is no direction to normalize.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize(in (*particle).Position, out directionNormal);
                // (y, -x) is the normalized offset rotated by -90 degrees, giving the tangential
                // direction.
                Vector2D tangAcc = new Vector2D(directionNormal.Y, -directionNormal.X);
                directionNormal.X *= (*particle).RadialAccel;
                directionNormal.Y *= (*particle).RadialAccel;
                tangAcc.X *= (*particle).TangentialAccel;
                tangAcc.Y *= (*particle).TangentialAccel;              
                acceleration.X = directionNormal.X + tangAcc.X;
                acceleration.Y = directionNormal.Y + tangAcc.Y;
            }

            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;
            // The magnetic pull grows with the distance between the magnetic point and the
            // absolute particle position, like a spring.
            vector.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            vector.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            Vector2D.Add(in acceleration, in vector, out acceleration);
            // Drag opposes the current velocity in proportion to AirResistance.
            drag.X = -(*particle).Direction.X * description.AirResistance;
            drag.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in acceleration, in drag, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity is applied once per whole millisecond of the step: 0.99 over 0.016 s gives
            // 0.99 to the power 16; fractions of a millisecond are truncated.
            powerViscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            (*particle).Direction.X *= powerViscosity;
            (*particle).Direction.Y *= powerViscosity;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Weight toward BlendPosition grows with age: elapsed 1 s, lifetime 2 s, multiplier
            // 0.5 give 0.25. Only RenderPosition is blended, and it is rebuilt from Position each
            // step, so the blend does not accumulate.
            var remainTime = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, remainTime, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each flagged value
        /// reaches the new keyframe's randomized target at that keyframe's start time; returns
        /// false when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle15974472* particle)
        {
            // The last keyframe has no successor. Looping restarts the particle at keyframe 0 with
            // its elapsed time reset. A particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            ref var keyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // Which values change is decided by the flags of the keyframe being left, not the one
            // being approached.
            var updateFlags = keyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float inv, span;
            float prngValue;

            ref var nextKeyframe = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // inv is one over the seconds until the next keyframe: start 0.5 of lifetime 2 s with
            // 0.25 s elapsed gives 1/0.75. A zero gap makes it infinite under float division.
            inv = 1.0f / (nextKeyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                // The target color is masked the same way the starting color was in InitParticle;
                // ColorR 0.2 toward target 0.8 over 0.75 s gives a rate of 0.8 per second.
                span = nextKeyframe.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (span + nextKeyframe.ColorVariance.R * prngValue - (*particle).ColorR) * inv;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                span = nextKeyframe.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (span + nextKeyframe.ColorVariance.G * prngValue - (*particle).ColorG) * inv;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                span = nextKeyframe.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (span + nextKeyframe.ColorVariance.B * prngValue - (*particle).ColorB) * inv;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                span = nextKeyframe.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (span + nextKeyframe.ColorVariance.A * prngValue - (*particle).ColorA) * inv;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            // Size targets use no mask; an unflagged channel keeps a zero rate and holds its
            // value.
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * prngValue - (*particle).SizeX) * inv;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                prngValue = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * prngValue - (*particle).SizeY) * inv;
            }
            else
            {
                (*particle).DeltaSizeY = 0;
            }

            // Drawn before the flag test, so the frame step always uses one random value while the
            // color and size branches draw only when flagged.
            prngValue = 1.0f - (random.NextFloat() * 2.0f);
            // With the flag, FrameSpeed becomes the rate to reach the target frame; otherwise it
            // is re-randomized from the emitter's base speed and variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * prngValue - (*particle).Frame) * inv;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * prngValue;
            }

            return true;
        }
    }
}
