/*
 * Advances one particle layer by one frame. It ages, animates and moves each live particle, turns
 * finished ones into emitter contexts on a death layer, and spawns new particles from the layer's
 * emitter contexts. Particles are fixed-size structs packed at the front of the layer's byte
 * buffer, so a removal swaps the last particle into the freed slot. InitParticle sets a particle's
 * starting state, NextKeyFrame sets per-second rates that carry it to its next keyframe,
 * ProcessLifeTime tells when that keyframe is reached, and StepParticle applies the rates and
 * forces for a slice of time. InitParticle and NextKeyFrame draw their variances from the
 * generator that Update passes in, so the order of calls fixes the sequence of draws.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1064552446 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of Particle7585864, so this size is
        /// the stride of one particle in that buffer.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle7585864); } }
        /// <summary>
        /// Fills a fresh particle from the emitter description and one emitter context. Each random
        /// property uses variance = 1 - 2*NextFloat(). A draw of 0.25 gives 0.5, so LifeTime 2 with
        /// LifeTimeVariance 0.4 gives 2.2. KeyFrames[0] is read, so the emitter needs at least one
        /// keyframe.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle7585864* particle, float delta)
        {
            // LifeTime is fixed here, and ProcessLifeTime later measures keyframe start times as
            // fractions of it.
            var variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * variance);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;
            Vector2D fVariance, emitPosition;
            var blendPosition = emitterContext.PrevPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta, which places the
            // particle back along the emitter's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out blendPosition);
            // With delta 0 the particle starts at the current Position, and with delta 1 it starts
            // at PrevPosition.
            Vector2D.Multiply(in blendPosition, delta, out blendPosition);
            Vector2D.Add(in emitterContext.Position, in blendPosition, out (*particle).EmitPosition);
            // The emitter's Function writes the base spawn offset into emitPosition. Jitter and
            // the emitter's offset from origin are added to it after this call.
            emitter.Function.Function(random, emitter, out emitPosition);
            fVariance.X = random.NextFloat();
            // ((r*2)-1) spans -1..1 for r in 0..1, so a draw of 0.75 adds half of
            // PositionVariance.X.
            emitPosition.X += ((fVariance.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            // The offset is taken relative to origin before the 2x2 transform below is applied to
            // it. That matrix has no translation part, so the world placement comes only from
            // EmitPosition.
            emitPosition.X += (emitter.EmitterPosition.X - origin.X);
            fVariance.Y = random.NextFloat();
            emitPosition.Y += ((fVariance.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += (emitter.EmitterPosition.Y - origin.Y);
            (*particle).Position.X = (transform.A * emitPosition.X) +
                (transform.B * emitPosition.Y);
            (*particle).Position.Y = (transform.C * emitPosition.X) +
                (transform.D * emitPosition.Y);
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;

            // Position is the particle's local offset from EmitPosition, and RenderPosition is
            // their sum. StepParticle keeps the same split.
            float directionX, directionY;
            // Angle is in degrees. The resulting direction goes through the same transform as the
            // spawn offset, so a transformed emitter also fires in the transformed direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance *
                variance), out directionX, out directionY);
            (*particle).Direction.X = (transform.A * +directionX) +
                (transform.B * +directionY);
            (*particle).Direction.Y = (transform.C * +directionX) +
                (transform.D * +directionY);
            variance = 1.0f - random.NextFloat() * 2.0f;
            // After this scaling, Direction holds a velocity rather than a unit vector. For
            // example, Speed 100, SpeedVariance 20 and variance -0.5 give 90.
            var speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            // Radial and tangential accelerations are drawn once per particle. StepParticle then
            // applies them on every step, relative to the particle's offset from its emit point.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel =
                emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel =
                emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            (*particle).Direction.X += emitterContext.Direction.X *
                emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y *
                emitter.SpeedInheritance;
            // SpeedInheritance above adds a share of the context's velocity. Each color channel
            // here blends keyframe 0 with the context's color by ColorInheritance and is then
            // jittered. For R = 1.0, context R = 0.2 and inheritance 0.25, the result is 1.0*0.75
            // + 0.2*0.25 = 0.8 before variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f -
                emitter.ColorInheritance) +
                emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR +=
                emitter.KeyFrames[0].ColorVariance.R * variance;
            // Each channel takes its own random draw, so the channels jitter independently of one
            // another.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f -
                emitter.ColorInheritance) +
                emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG +=
                emitter.KeyFrames[0].ColorVariance.G * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f -
                emitter.ColorInheritance) +
                emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB +=
                emitter.KeyFrames[0].ColorVariance.B * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f -
                emitter.ColorInheritance) +
                emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA +=
                emitter.KeyFrames[0].ColorVariance.A * variance;
            // Size blends the same way using SizeInheritance. RenderSize starts equal to Size and
            // is the value that turbulence later adjusts.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f -
                emitter.SizeInheritance) +
                emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX +=
                emitter.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeY = emitter.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f -
                emitter.SizeInheritance) +
                emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY +=
                emitter.KeyFrames[0].SizeVariance.Y * variance;
            (*particle).RenderSizeY = (*particle).SizeY;
            // Frame and FrameSpeed are only starting values, since NextKeyFrame, which Update
            // calls right after InitParticle, may replace FrameSpeed.
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame =
                emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed =
                emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Runs one frame in three passes: update or retire live particles, spawn each context's
        /// pending burst, then spawn by rate. frameTime is in milliseconds; 16 gives 0.016 s and a
        /// frameDeltaTime of 62.5, which turns leftover emission time into the delta fraction
        /// passed to InitParticle.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            var timeInSeconds = (float)frameTime * 0.001f;
            var frameDeltaTime = 1.0f / timeInSeconds;
            // Pinning the buffer keeps the particle pointers valid for the whole update.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                var particles = (Particle7585864*)pParticlesData;
                var deathLayer = layer.DeathLayer;
                var description = layer.Emitter;
                // ParticlesCount is re-read on every pass because removals shrink it during the
                // loop.
                for (var index = 0; index < layer.ParticlesCount; index++)
                {
                    // While a particle has not reached the start time of its target keyframe, it
                    // is only stepped. Once it reaches that time, it either moves on to the next
                    // keyframe or dies.
                    if (ProcessLifeTime(&particles[index], description.KeyFrames, timeInSeconds))
                    {
                        StepParticle(description, &particles[index], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, description, &particles[index]))
                        {
                            // A dead particle becomes an emitter context on the death layer. The
                            // context carries the particle's render position, velocity, color,
                            // size and lifetime, so the death layer's particles can inherit them.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position =
                                particles[index].RenderPosition;
                            // PrevPosition equals Position here, so InitParticle's delta pull-back
                            // has no effect for this context until it moves.
                            emitterContext.PrevPosition =
                                emitterContext.Position;
                            emitterContext.Direction =
                                particles[index].Direction;
                            emitterContext.Color.R =
                                particles[index].ColorR;
                            emitterContext.Color.G =
                                particles[index].ColorG;
                            emitterContext.Color.B =
                                particles[index].ColorB;
                            emitterContext.Color.A =
                                particles[index].ColorA;
                            emitterContext.Size.X =
                                particles[index].SizeX;
                            emitterContext.Size.Y =
                                particles[index].SizeY;
                            // The context is queued with the death emitter's InitialParticleCount
                            // as its pending burst and with no leftover emission time.
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[index].LifeTime;
                            // When the probability draw fails, ElapsedTime starts at
                            // float.MinValue. Adding frame times leaves it far below any window
                            // start built from a non-negative percent and lifetime, so this
                            // method's rate pass never emits for that context. The burst pass does
                            // not check ElapsedTime.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ?
                                0.0f : float.MinValue;
                            // The last particle is swapped into this slot, and the index-- below
                            // makes the loop handle the moved particle at the same index. Particle
                            // order is not preserved.
                            layer.ParticlesCount--;
                            particles[index] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This frame's time is taken back because index-- re-runs
                            // ProcessLifeTime on the same particle, which adds the time again.
                            // Elapsed time is therefore unchanged while the new keyframe is
                            // checked, and after a loopback reset it ends at 0.
                            particles[index].ElapsedTime -= timeInSeconds;
                        }
                        index--;
                    }
                }
                var emitterContexts = layer.EmitterContexts;
                // New particles are written at index ParticlesCount, so emission stops at the
                // smaller of ParticleLimit and Capacity. A negative ParticleLimit becomes large
                // when cast to uint, which leaves Capacity as the limit.
                var particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (var index = 0; index < layer.EmittersCount; index++)
                {
                    ref var emitterContext = ref emitterContexts[index];
                    // Pending bursts spawn with delta 0 at the context's current position and are
                    // not stepped this frame. Any count left over when the limit is reached stays
                    // pending for later frames.
                    while (emitterContext.EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, ref emitterContext, origin, transform,
                            &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                // EmissionRate acts as the number of seconds between particles. EmitCount carries
                // the leftover time from one frame to the next.
                var emissionRate = description.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var index = 0; index < layer.EmittersCount; index++)
                    {
                        ref var emitterContext = ref emitterContexts[index];
                        // A context's age advances only here, so when EmissionRate is 0 or less,
                        // Update leaves its age unchanged.
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A Duration of -1 lets the context emit at any age. Any other value stops
                        // emission once the context is older than Duration.
                        if (description.Duration == -1.0f || (description.Duration != -1.0f && elapsedTime <= description.Duration))
                        {
                                // The emit window is a fraction of the context's lifetime.
                                // LifeTime 4 with percents 0.25 and 0.75 emits from age 1 s up to,
                                // but not including, 3 s.
                                var startTime = description.StartEmitTimePercent * emitterContext.LifeTime;
                                var endTime = description.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startTime && emitterContext.ElapsedTime < endTime)
                            {
                                // Example: leftover 0.01, frame 0.016 and rate 0.01 give 0.026,
                                // and the loop spawns particles with 0.016 and then 0.006
                                // remaining. Each remainder is how long ago in the frame that
                                // particle was born. A delta of 0.016*62.5 = 1 places the first
                                // particle at PrevPosition, and 0.375 places the second nearer
                                // Position.
                                var numToAdd = emitterContext.EmitCount + timeInSeconds;
                                while (numToAdd >= emissionRate &&
                                    layer.ParticlesCount < particleLimit)
                                {
                                    numToAdd -= emissionRate;
                                    InitParticle(random, description, ref emitterContext, origin, transform,
                                        &particles[layer.ParticlesCount], numToAdd * frameDeltaTime);
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                                    // The new particle is advanced by its share of the frame. If
                                    // that passes a keyframe, it moves on to its next keyframe as a
                                    // live particle does, and it is not counted only when
                                    // NextKeyFrame ends it.
                                    bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, numToAdd);
                                    while (!kept && NextKeyFrame(random, description, &particles[layer.ParticlesCount]))
                                        kept = ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, 0);
                                    if (kept)
                                    {
                                        // The particle is stepped by the time since its birth, so
                                        // particles born earlier in the frame have travelled
                                        // further.
                                        StepParticle(description, &particles[layer.ParticlesCount], numToAdd);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // This is reached only when the particle limit stopped the loop.
                                // Any backlog beyond one interval is dropped; for example, 0.035
                                // with rate 0.01 keeps only 0.005.
                                if (numToAdd >= emissionRate)
                                {
                                    numToAdd %= emissionRate;
                                }
                                emitterContext.EmitCount = numToAdd;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds time to the particle's age and returns true while that age is still before its
        /// current keyframe's start, StartTimePercent * LifeTime. KeyFrameIndex is the keyframe
        /// being moved toward, as set by NextKeyFrame. With LifeTime 2 and StartTimePercent 0.5,
        /// the boundary is at age 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }
        /// <summary>
        /// Applies NextKeyFrame's per-second rates, adds forces into the velocity and moves the
        /// local offset. It then rebuilds RenderPosition and RenderSize from Position and Size,
        /// applying blend and turbulence to the render values only. Because those values are
        /// rebuilt on every call, the blend and turbulence effects do not accumulate across frames.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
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
            Vector2D forceVector = Vector2D.Zero, forceTemp = default(Vector2D), forceTransform;
            // Radial and tangential forces need a direction away from the emit point. At a zero
            // offset there is no such direction, so only the other forces apply.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D.Normalize(in (*particle).Position, out forceTemp);
                // (Y, -X) is the offset turned a quarter turn, so TangentialAccel pushes the
                // particle around the emit point rather than away from it.
                Vector2D tangential = new Vector2D(forceTemp.Y, -forceTemp.X);
                forceTemp.X *= ((*particle).RadialAccel);
                forceTemp.Y *= ((*particle).RadialAccel);
                tangential.X *= ((*particle).TangentialAccel);
                tangential.Y *= ((*particle).TangentialAccel);
                forceVector.X = forceTemp.X + tangential.X;
                forceVector.Y = forceTemp.Y + tangential.Y;
            }
            forceVector.X += description.Gravity.X;
            forceVector.Y += description.Gravity.Y;
            // The magnetic pull grows with distance from MagneticPoint, measured from the
            // unblended position EmitPosition + Position.
            forceTransform.X = (description.MagneticPoint.X -
                ((*particle).EmitPosition.X + (*particle).Position.X)) * description.MagneticForce;
            forceTransform.Y = (description.MagneticPoint.Y -
                ((*particle).EmitPosition.Y + (*particle).Position.Y)) * description.MagneticForce;
            Vector2D.Add(in forceVector, in forceTransform, out forceVector);
            // Air resistance is a drag force proportional to the current velocity, pointing
            // against it.
            forceTransform.X = -(*particle).Direction.X * description.AirResistance;
            forceTransform.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in forceVector, in forceTransform, out forceVector);
            (*particle).Direction.X += forceVector.X * timeInSeconds;
            (*particle).Direction.Y += forceVector.Y * timeInSeconds;
            // MathHelper.Power receives the step length in whole milliseconds, truncated by the
            // cast. A 16.7 ms step passes 16, and a step under 1 ms passes 0.
            var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            (*particle).Direction.X *= viscosity;
            (*particle).Direction.Y *= viscosity;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // Wind, just above, moves the offset directly rather than changing the velocity.
            // blendAlpha grows with the particle's age fraction; for example, age 1 s of LifeTime
            // 2 with multiplier 0.5 gives 0.25 toward BlendPosition.
            var blendAlpha = ((*particle).ElapsedTime / (*particle).LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, blendAlpha,
                out (*particle).RenderPosition);

            // Maps the render position into TurbulenceArea coordinates, where 0..1 on both axes
            // counts as inside the area.
            forceVector = new Vector2D(((*particle).RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width,
                ((*particle).RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height);
            if (forceVector.X >= 0.0f && forceVector.Y >= 0.0f && forceVector.X < 1.0f && forceVector.Y < 1.0f)
            {
                // Turbulence fades in over TurbulenceFadeInTime of the particle's age and stays at
                // full strength after that.
                var alpha = (*particle).ElapsedTime / description.TurbulenceFadeInTime;
                if (alpha > 1.0f)
                    alpha = 1.0f;
                // TurbulenceMapImage is read as one byte per pixel, row-major, with
                // TurbulenceMapImageSize.Width bytes per row.
                var imageData = (byte*)((IntPtr)description.TurbulenceMapImage).ToPointer();
                var color = imageData[(int)(forceVector.X * description.TurbulenceMapImageSize.Width) +
                    (int)(forceVector.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // The second sample reads the map with the coordinates swapped, which gives a
                // separate value for the Y push.
                var color2 = imageData[(int)(forceVector.Y * description.TurbulenceMapImageSize.Width) +
                    (int)(forceVector.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // Multiplying by 0.003921569 takes a byte of 255 to about 1.0, and *2-1 then gives
                // roughly -1..1. A byte of 128 therefore gives almost no push.
                float colorR = color * 0.003921569f;
                float colorG = color2 * 0.003921569f;
                forceVector.X = colorR * 2.0f - 1.0f;
                forceVector.Y = colorG * 2.0f - 1.0f;
                Vector2D.Multiply(in forceVector, description.TurbulenceAffectPosition * alpha, out forceVector);
                Vector2D.Add(in (*particle).RenderPosition, in forceVector,
                    out (*particle).RenderPosition);

                // The same samples also change the render size, which is clamped at zero so
                // turbulence never produces a negative size.
                var size = description.TurbulenceAffectSize * alpha;
                colorR = (colorR * 2.0f - 1.0f) * size;
                (*particle).RenderSizeX += colorR;
                if ((*particle).RenderSizeX < 0.0f)
                    (*particle).RenderSizeX = 0.0f;
                colorG = (colorG * 2.0f - 1.0f) * size;
                (*particle).RenderSizeY += colorG;
                if ((*particle).RenderSizeY < 0.0f)
                    (*particle).RenderSizeY = 0.0f;
            }
        }
        /// <summary>
        /// Moves a particle from its current keyframe to the next one and sets per-second rates to
        /// reach that keyframe's jittered values by its start time. It returns false without
        /// changing the particle when there is no next keyframe, and Update treats that as the
        /// particle's death.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {
            // At the last keyframe: without Loopback, or with no lifetime, the particle is
            // finished, and with it the particle restarts from keyframe 0 and time 0.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }
            // The flags come from the keyframe being left and choose which channels animate toward
            // the next one. Channels that are not flagged get a zero rate and hold their value.
            ref var keyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            var updateFlags = keyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            float timeLeft, variance, fColor;
            ref var nextKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // timeLeft is the reciprocal of the seconds remaining until the next keyframe.
            // Example: ColorR 0.2, jittered target 1.0, next start 0.5 of LifeTime 2, age 0 gives
            // 1/(1-0) = 1. DeltaColorR is then 0.8 per second, and StepParticle reaches 1.0 at age
            // 1 s.
            timeLeft = 1.0f / ((nextKeyFrame.StartTimePercent * (*particle).LifeTime) - (*particle).ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                fColor = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = (fColor + nextKeyFrame.ColorVariance.R *
                    variance - (*particle).ColorR) * timeLeft;
            }
            else (*particle).DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                fColor = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = (fColor + nextKeyFrame.ColorVariance.G *
                    variance - (*particle).ColorG) * timeLeft;
            }
            else (*particle).DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                fColor = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = (fColor + nextKeyFrame.ColorVariance.B *
                    variance - (*particle).ColorB) * timeLeft;
            }
            else (*particle).DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                fColor = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = (fColor + nextKeyFrame.ColorVariance.A *
                    variance - (*particle).ColorA) * timeLeft;
            }
            else (*particle).DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X *
                    variance - (*particle).SizeX) * timeLeft;
            }
            else (*particle).DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeY = (nextKeyFrame.Size.Y +
                    nextKeyFrame.SizeVariance.Y * variance - (*particle).SizeY) * timeLeft;
            }
            else (*particle).DeltaSizeY = 0.0f;
            // This draw happens whether or not Frame is flagged, so the number of random draws per
            // call does not depend on that flag. Without the flag, FrameSpeed returns to the
            // emitter's base speed plus variance.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame +
                    nextKeyFrame.FrameVariance * variance - (*particle).Frame) * timeLeft;
            }
            else (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            // A true result tells Update to check the particle against the new keyframe, which
            // Update does by revisiting the same index.
            return true;
        }
    }
}
