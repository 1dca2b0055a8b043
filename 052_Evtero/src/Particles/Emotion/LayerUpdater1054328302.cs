/*
 * Runs one frame of a particle layer whose particles are fixed-size structs packed into the
 * layer's byte buffer. Update converts the frame time to seconds and ages each live particle with
 * ProcessLifeTime. A particle still between keyframes is moved by StepParticle. One that reaches a
 * keyframe gets new per-second deltas from NextKeyFrame, or, when none is left, seeds an emitter
 * in the death layer and is removed. Each emitter context then spends its pending burst count and
 * emits by rate, with every new particle filled by InitParticle and given its first deltas by
 * NextKeyFrame.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    unsafe public class LayerUpdater1054328302 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reads layer.ParticlesData as a packed array of
        /// these records, so particle i starts at i times this size.
        /// </summary>
        public override int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills a new particle from the emitter settings, keyframe 0 and the spawning emitter
        /// context. delta places the spawn point between the context's current and previous
        /// positions: 0 gives Position and 1 gives PrevPosition. Update passes 0 for bursts and,
        /// for rate emission, the share of the frame left after the spawn moment. Deltas toward the
        /// next keyframe are not set here, so callers run NextKeyFrame right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D localPosition, emitterVariance;
            ref Emitter emitter = ref layer.Emitter;

            float t;
            // Each t = 1 - 2*draw turns a draw of 0 into 1 and a draw of 1 into -1, so a value
            // with a variance is its base plus up to that variance either way. Example: LifeTime
            // 2, variance 0.5 and draw 0.25 give t 0.5 and a lifetime of 2.25.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;

            // Index 0 with zero elapsed time makes the following NextKeyFrame call target keyframe
            // 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D v;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: (0,0) now,
            // (10,0) before and delta 0.25 give (2.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
            Vector2D.Multiply(in v, delta, out v);
            Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out localPosition);

            // The two draws kept in emitterVariance are reused below as coordinates into the color
            // mask image, which ties the position jitter to the chosen mask pixel.
            emitterVariance.X = random.NextFloat();
            localPosition.X += ((emitterVariance.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            emitterVariance.Y = random.NextFloat();
            localPosition.Y += ((emitterVariance.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied here. Translation comes from
            // EmitPosition, which RenderPosition adds back.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            Vector2D.Add(in particle->EmitPosition, in particle->Position, out particle->RenderPosition);

            localPosition.X += emitter.DirectionOrigin.X;
            localPosition.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized, so Direction stays zero before speed is applied and
            // only the inherited context velocity below gives it motion.
            if (localPosition.X != 0.0f || localPosition.Y != 0.0f)
                Vector2D.Normalize(in localPosition, out localPosition);

            particle->Direction.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Direction.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            t = 1.0f - random.NextFloat() * 2.0f;
            float speed;

            speed = emitter.Speed + emitter.SpeedVariance * t;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            // The context's velocity is added after speed scaling, so the inherited part is not
            // multiplied by speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scaling by size - 1 keeps indices inside the image for draws below 1. Example: width
            // 64 and draw 0.5 give column (int)31.5 = 31. The pixel offset is column + row *
            // Width.
            int xi = (int)(emitterVariance.X * (emitter.ColorMaskImageSize.Width - 1));
            int yi = (int)(emitterVariance.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* it = (uint*)emitter.ColorMaskImage;
            it += xi + yi * emitter.ColorMaskImageSize.Width;

            Color c;
            // The pixel is read as a packed ARGB value, and each channel is scaled by 1/255 into a
            // 0 to 1 multiplier.
            c.Argb = *it;

            ColorF colorMask;
            colorMask.R = c.R * (1.0f / 255.0f);
            colorMask.G = c.G * (1.0f / 255.0f);
            colorMask.B = c.B * (1.0f / 255.0f);
            colorMask.A = c.A * (1.0f / 255.0f);

            t = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;

            // The mask is stored per particle because NextKeyFrame multiplies every later keyframe
            // color by it.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;

            // Each channel is the keyframe-0 color times the mask, blended with the context color
            // by ColorInheritance, then jittered. Example: color 1, mask 0.5, context 0.2 and
            // inheritance 0.25 give 0.5*0.75 + 0.05 = 0.425 before variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;

            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;

            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;

            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;

            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;

            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;

            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size is tracked. It follows the same inherit-then-jitter pattern as the
            // colors, and RenderSizeX starts equal to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            particle->RenderSizeX = particle->SizeX;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are processed first, then bursts, then rate
        /// emission, so particles spawned this frame are not aged a second time by the first loop.
        /// </summary>
        public override void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;
            fixed (byte* ptr = layer.ParticlesData)
            {
                EmitterContext[] emittersContext;
                uint i, limit;
                float accumulatedTime, emitRate;
                float emitCount;
                Particle14139464* particles = (Particle14139464*)ptr, particle;
                Layer deathLayer = layer.DeathLayer;
                // One stack context holding the scaled gravity and wind is built per frame and
                // shared by every StepParticle call in both loops.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                for (i = 0; i < layer.ParticlesCount; ++i)
                {
                    particle = particles + i;
                    // True means the particle has not yet reached the start time of the keyframe
                    // it is heading to, so it only moves.
                    if (ProcessLifeTime(particle, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particle, timeInSeconds);
                    }
                    else
                    {
                        // When NextKeyFrame finds no next keyframe and no looping, the particle
                        // dies and seeds an emitter in the death layer.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                        {
                            // The death emitter takes the particle's rendered position, velocity,
                            // color, size and lifetime, and gets the death layer's initial burst
                            // count.
                            ref EmitterContext context = ref deathLayer.AddEmitter();
                            context.Position = particle->RenderPosition;
                            context.PrevPosition = context.Position;
                            context.Direction = particle->Direction;
                            context.Color.R = particle->ColorR;
                            context.Color.G = particle->ColorG;
                            context.Color.B = particle->ColorB;
                            context.Color.A = particle->ColorA;
                            context.Size.X = particle->RenderSizeX;
                            context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            context.EmitCount = 0.0f;
                            context.LifeTime = particle->LifeTime;
                            // The emit decision is made once per death emitter. float.MinValue
                            // stays there as frame times are added, and the rate loop skips that
                            // value, so a rejected emitter never emits by rate.
                            context.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot i, so particle order
                            // is not kept and slot i must be checked again.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The repeated pass over this slot adds timeInSeconds again, so it is
                            // taken off here first. A looped particle reset to 0 therefore returns
                            // to 0.
                            particle->ElapsedTime -= timeInSeconds;
                        }

                        // Both branches revisit slot i. At i = 0 the unsigned --i wraps to
                        // uint.MaxValue, and the loop's ++i brings it back to 0.
                        --i;
                    }
                }

                // Prepare runs before any InitParticle call of this frame, because InitParticle
                // calls Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                emittersContext = layer.EmitterContexts;
                // New particles are only added while ParticlesCount is below the smaller of
                // ParticleLimit and Capacity.
                limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity) limit = layer.Capacity;

                for (i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emittersContext[i];
                    // Burst particles spawn at the context's current position. Any count the limit
                    // blocks stays in EmitParticleCount for later frames. The NextKeyFrame result
                    // is ignored here.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(
                            random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                            particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the number of seconds between two particles, not particles per
                // second: one particle is made each time the banked time reaches it. A value of 0
                // or below turns rate emission off.
                emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0.0f)
                {
                    for (i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emittersContext[i];
                        accumulatedTime = (emitter.ElapsedTime += timeInSeconds);
                        // A death emitter rejected by EmitProbability stays at float.MinValue.
                        if (accumulatedTime == float.MinValue)
                            continue;
                        // A Duration of -1 lets the emitter emit without end. Otherwise it stops
                        // once its elapsed time passes Duration.
                        if (emitterEnvironment.Duration != -1.0f &&
                            accumulatedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The start/end window, given as shares of the context's LifeTime, applies
                        // only when it differs from the full 0 to 1 range. Example: 0.2 and 0.8 of
                        // LifeTime 5 allow emission from 1 s to 4 s. Skipped emitters bank no
                        // time, since EmitCount is only stored below.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < startTime || emitter.ElapsedTime > endTime)
                                continue;
                        }

                        // Example: rate 0.01, a stored 0.003 and a frame of 0.016 give 0.019. One
                        // particle is made with 0.009 left, which is both its age and, divided by
                        // the frame, a delta of 0.5625 toward the previous position.
                        emitCount = emitter.EmitCount + timeInSeconds;
                        while (emitCount >= emitRate && layer.ParticlesCount < limit)
                        {
                            emitCount -= emitRate;
                            InitParticle(
                                random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, emitCount * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                particles + layer.ParticlesCount);
                            // Ages the new particle by the time that has passed since its spawn
                            // moment. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The kept particle is moved by its age so it starts where a
                                // mid-frame spawn would be. A particle that is not kept stays
                                // unused past ParticlesCount and is overwritten later.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, 
                                    particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit cut the loop short, whole intervals are dropped so the
                        // backlog does not burst out later. Example: 0.035 with rate 0.01 keeps
                        // 0.005.
                        if (emitCount >= emitRate) emitCount %= emitRate;
                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before the start of keyframe
        /// KeyFrameIndex, the one it is heading to. StartTimePercent is a share of the particle's
        /// own LifeTime. Example: lifetime 2, start 0.5 and elapsed 0.9 give true.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by one time step. Color, size, rotation and frame change linearly
        /// by the per-second deltas that NextKeyFrame set, and then velocity and position follow
        /// from the forces.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle14139464* particle,
            float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D ac = Vector2D.Zero, magneticF, airResistanceF;
            float t;
            // Radial and tangential acceleration use Position, the offset from the emit point, as
            // their direction. At the emit point there is no direction, so both are skipped. The
            // tangent (y, -x) is the radial direction turned a quarter turn.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalizeDir;
                Vector2D radial, tangent;
                Vector2D.Normalize(in particle->Position, out normalizeDir);
                tangent = new Vector2D(normalizeDir.Y, -normalizeDir.X);
                radial.X = normalizeDir.X * particle->RadialAccel;
                radial.Y = normalizeDir.Y * particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                ac.X = radial.X + tangent.X;
                ac.Y = radial.Y + tangent.Y;
            }

            ac.X += context->Gravity.X;
            ac.Y += context->Gravity.Y;

            // The magnetic pull grows with the distance from the particle's world point,
            // EmitPosition + Position, to MagneticPoint.
            magneticF.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticF.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in ac, in magneticF, out ac);

            airResistanceF.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceF.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in ac, in airResistanceF, out ac);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += ac.X * timeInSeconds;
            particle->Direction.Y += ac.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and never enters the velocity, so air resistance
            // does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            Vector2D.Add(in particle->EmitPosition, in particle->Position, out particle->RenderPosition);

            // t is the life fraction times BlendAlphaMultiplier. Example: elapsed 1 of lifetime 4
            // with multiplier 2 gives 0.5. Only RenderPosition is mixed toward BlendPosition, so
            // the pull does not build up across frames.
            t = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged
        /// property reaches that keyframe's value at its start time. At the last keyframe it
        /// returns false unless Loopback is set, there are two or more keyframes and LifeTime is
        /// positive. In that case it restarts from keyframe 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // With fewer than two keyframes this check always holds and the Length < 2 test
            // returns false, so such particles never advance.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change during the
            // coming interval. Unflagged properties get a delta of 0 and hold their value.
            ParticlesFlags updatedBits = current.UpdateFlags;

            particle->KeyFrameIndex++;

            float dt, variance, dc, xc, yc, zc;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // dt is 1 over the seconds left until the next keyframe starts. Example: ColorR 0.2, a
            // target of 0.8 and 0.5 s left give DeltaColorR 1.2 per second.
            dt = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updatedBits & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                // Target colors are multiplied by the mask picked at spawn, so that mask tints
                // every keyframe.
                dc = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((dc + next.ColorVariance.R * variance) - particle->ColorR) * (dt);
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updatedBits & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                xc = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((xc + next.ColorVariance.G * variance) - particle->ColorG) * (dt);
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updatedBits & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                yc = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((yc + next.ColorVariance.B * variance) - particle->ColorB) * (dt);
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updatedBits & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                zc = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((zc + next.ColorVariance.A * variance) - particle->ColorA) * (dt);
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updatedBits & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * (dt);
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updatedBits & ParticlesFlags.Rotate) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaRotate = (next.Rotate + next.RotateVariance * variance - particle->Rotate) * (dt);
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw happens whether or not Frame is flagged, which keeps the number of draws
            // per call the same.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((updatedBits & ParticlesFlags.Frame) != 0)
            {
                // With Frame flagged, FrameSpeed is set so Frame reaches the target at the next
                // keyframe. Otherwise a fresh speed is drawn from the emitter settings.
                particle->FrameSpeed = (next.Frame + next.FrameVariance * variance - particle->Frame) * dt;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            return true;
        }
    }
}
