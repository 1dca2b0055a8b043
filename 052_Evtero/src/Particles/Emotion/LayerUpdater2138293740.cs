/*
 * Advances one particle layer by one frame and emits new particles into the same raw particle
 * buffer. Update first ages every live particle: ProcessLifeTime adds time and checks it against
 * the next keyframe, StepParticle integrates physics and builds the render values, and
 * NextKeyFrame retargets or ends particles that reach a keyframe. Update then fills free slots up
 * to min(ParticleLimit, Capacity), first from each emitter context's pending burst count and then
 * from its emission rate. InitParticle sets each new particle's starting state from the emitter
 * and keyframe 0. NextKeyFrame must run after InitParticle, because it sets the per-second deltas
 * and the KeyFrameIndex that later steps rely on.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2138293740 : LayerUpdater
    {
        /// <summary>
        /// The layer's ParticlesData byte buffer is read as an array of Particle7585864, so slot i
        /// starts at byte i times this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Sets a fresh particle from the emitter, emitter context and keyframe 0. The delta
        /// argument is the fraction of the frame by which the particle was born early. It is 0 for
        /// burst particles, and frameEmitTime * delta for rate-based particles.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, 
            in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D irandom, position;

            ref var emitter = ref layer.Emitter;

            // Calculate Life Time
            // ---------------------

            var vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * vrandom;

            // Set default keyframe index and elapsed time
            // ----------------------------------------------

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // Calculate Position
            // ------------------

            Vector2D emitterDelta = default;
            // Puts the emit point back along the emitter's motion this frame by the early-birth
            // fraction. With delta 0.5, EmitPosition lies halfway from Position toward
            // PrevPosition. With delta 0, it is Position itself.
            Evtero.Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
            Evtero.Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);

            Evtero.Vector2D.Add(in emitterContext.Position, in emitterDelta, out (*particle).EmitPosition);

            // The emitter function samples a local offset. Uniform jitter within PositionVariance
            // and the emitter offset relative to origin are added next. The 2x2 transform is then
            // applied, and the result is stored as Position relative to EmitPosition.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            irandom.X = random.NextFloat();
            // (irandom*2 - 1) gives a jitter in -1..1 times the variance. For PositionVariance.X
            // 10 and a draw of 0.75, this adds 5.
            position.X += (irandom.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            
            irandom.Y = random.NextFloat();
            position.Y += (irandom.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Calculate Direction
            // -------------------

            position.X += emitter.DirectionOrigin.X;
            // The direction starts from the untransformed offset, shifted by DirectionOrigin. The
            // particle therefore flies away from that point, not away from the emit point.
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector cannot be normalized, so it stays zero and the particle starts with no
            // velocity from speed. Speed inheritance can still give it velocity.
            if (position.X != 0.0f || position.Y != 0.0f)
            {
                Evtero.Vector2D.Normalize(in position, out position);
            }

            (*particle).Direction.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Direction.Y = transform.C * position.X + transform.D * position.Y;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            // Speed is the base value plus or minus up to SpeedVariance. With Speed 100,
            // SpeedVariance 20 and a draw of -0.5, the speed is 90.
            var speed = emitter.Speed + emitter.SpeedVariance * vrandom;

            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * vrandom;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * vrandom;

            // Speed inheritance
            // -----------------

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * vrandom;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * vrandom;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * vrandom;
            
            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * vrandom;

            // Size uses SizeInheritance and the context size. The render size starts equal to the
            // logical size, and turbulence changes it later in StepParticle.
            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * vrandom;
            (*particle).RenderSizeX = (*particle).SizeX;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * vrandom;
            (*particle).RenderSizeY = (*particle).SizeY;

            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * vrandom;

            // This FrameSpeed is only the starting value. NextKeyFrame overwrites it right after,
            // either with a rate that moves toward the next keyframe's frame or with a fresh
            // emitter value.
            vrandom = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vrandom;
        }

        /// <summary>
        /// frameTime is in milliseconds. delta is the reciprocal of the frame length in seconds and
        /// turns leftover emission time into the fraction used by InitParticle. For example, 16 ms
        /// gives 0.016 s and a delta of 62.5.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, 
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            var delta = 1.0f / timeInSeconds;

            // The layer clock keeps running for the layer's whole life. StepParticle uses it to
            // scroll the turbulence map.
            layer.ElapsedTime += timeInSeconds;

            fixed(byte* particlesData = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesData;

                // A one-element scratch context holds the layer time and the gravity and wind
                // scaled by the current scale, so every particle reuses them this frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                (*context).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // The loop body may rerun the same index. Removal swaps the last particle into
                // slot i, and a keyframe change means slot i must be aged again. In both cases i--
                // repeats slot i.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still between keyframes and only needs a physics
                    // step.
                    if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // False means the particle has passed its last keyframe and has no
                        // loopback. It is removed by moving the last live particle into its slot,
                        // so the buffer stays packed from index 0. When i is already the last
                        // slot, it copies onto itself and the loop ends.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime will add this frame's time again on the retry.
                            // Taking it off first keeps the particle from being aged twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                // The emitter function gets one Prepare call per frame, before any Emit calls from
                // InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emittersContexts = layer.EmitterContexts;

                // The cast to uint makes a negative ParticleLimit very large, so it falls back to
                // Capacity. The cap keeps writes inside the buffer.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                // Pending burst particles are emitted at the current emitter position with no
                // early-birth offset. Any count left over because the limit was reached stays
                // pending for a later frame.
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref var emitterContext = ref emittersContexts[e];

                    while (emitterContext.EmitParticleCount > 0 &&
                        layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Moves the new particle to keyframe index 1 and sets its rates toward
                        // that keyframe.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emitter duration                     ================
                // ================================================================
                // StartEmitTimePercent  EndEmitTimePercent

                ref var emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as the seconds between emissions. A value of zero or less
                // turns off time-based emission completely.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitterContext = ref emittersContexts[e];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context keeps emitting for its whole time.
                        // Otherwise emission stops once its elapsed time passes Duration.
                        if (emitterEnvironment.Duration != -1f &&
                            emitterContext.ElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check runs only when the percents differ from the full 0..1
                        // range. With LifeTime 4 and percents 0.25..0.5, emission happens only
                        // between 1 and 2 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0f ||
                            emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount holds the unspent time carried over from the last frame, so
                        // emission keeps steady spacing across frames.
                        var frameEmitTime = emitterContext.EmitCount + timeInSeconds;

                        // Each pass spends one interval, and what remains is how long ago that
                        // particle was born. With a rate of 0.01, a carried 0.004 and a 0.016
                        // frame, the total is 0.020. The first particle is 0.010 s old and sits
                        // 0.625 of the way back toward PrevPosition. The second is 0 s old, and 0
                        // is carried over.
                        while (frameEmitTime >= emissionRate &&
                            layer.ParticlesCount < limit)
                        {
                            frameEmitTime -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, 
                                &particles[layer.ParticlesCount], frameEmitTime * delta);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, 
                                &particles[layer.ParticlesCount]);

                            // The new particle is aged by the time left after its emission. If that
                            // time passes a keyframe, the particle moves on to its next keyframe as
                            // a live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, frameEmitTime);
                            // If NextKeyFrame ends the particle, the count is not raised, so the
                            // slot is simply reused by the next pass.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The physics step runs once for the particle's age, so particles
                                // born earlier in the frame are already moved along.
                                StepParticle(layer.PhysicsEnvironment, context, 
                                    &particles[layer.ParticlesCount], frameEmitTime);

                                layer.ParticlesCount++;
                            }
                        }

                        // The loop only exits with this much time left when the particle limit
                        // stopped it. The backlog is cut to less than one interval so it cannot
                        // turn into a large burst later.
                        if (frameEmitTime >= emissionRate)
                        {
                            frameEmitTime %= emissionRate;
                        }

                        emitterContext.EmitCount = frameEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// The current KeyFrameIndex points at the keyframe the particle is moving toward. The
        /// result is true while its elapsed time is still before that keyframe's start, which is
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied component-wise by the scale, so the forces follow how
        /// the layer is scaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, 
            in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Evtero.Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Evtero.Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Applies one explicit step over timeInSeconds. The colour, size and frame rates set by
        /// NextKeyFrame come first. Acceleration updates velocity, and velocity then updates
        /// position. Render position and size are rebuilt from scratch, with blend, trajectory and
        /// turbulence added on top.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, 
            Particle7585864* particle, float timeInSeconds)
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

            // Radial and Tangential Combine

            Vector2D accel = Vector2D.Zero;

            // Radial acceleration points along the particle's offset from its emit point.
            // Tangential acceleration is the same unit vector turned a quarter turn. Both are
            // skipped at the emit point itself, where no direction exists.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D radial;
                Vector2D.Normalize(in (*particle).Position, out radial);

                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += (*context).Gravity.X;
            accel.Y += (*context).Gravity.Y;

            // The magnetic pull grows with the distance between the particle's absolute position
            // and MagneticPoint, so it acts like a spring toward that point.
            Vector2D magneticAcceleration;
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - 
                (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - 
                (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticAcceleration, out accel);

            Vector2D resistanceAcceleration;
            // Air resistance is opposite to the velocity and proportional to it, so it slows fast
            // particles more.
            resistanceAcceleration.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            resistanceAcceleration.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in resistanceAcceleration, out accel);

            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            
            // Moves the render position toward BlendPosition over the particle's life. The blend
            // factor is life progress times BlendAlphaMultiplier, so a multiplier of 2 reaches the
            // target at half life.
            var blendProgress = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, 
                blendProgress, out (*particle).RenderPosition);

            // ElapsedTime only resets on loopback, so this progress runs across all keyframes. The
            // Bezier curve adds an offset that follows the four control points.
            var trajectoryProgress = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, 
                in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, trajectoryProgress, out var traj);
            Vector2D.Add(in (*particle).RenderPosition, in traj, out (*particle).RenderPosition);

            // The turbulence lookup point is the render position shifted by the layer time, so the
            // field drifts over time. Negative coordinates are reflected to positive ones.
            int x = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            int y = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;
            var tilex = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            var tiley = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            // The map is tiled with every odd tile mirrored, so there are no seams. With Width 256
            // and x 300, tilex is 1 and imagex is 44, and the mirror turns it into 255 - 44 = 211.
            var imagex = x - tilex * physicsEnvironment.TurbulenceMapImageSize.Width;
            var imagey = y - tiley * physicsEnvironment.TurbulenceMapImageSize.Height;
            imagex += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (imagex << 1)) * (tilex & 1);
            imagey += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (imagey << 1)) * (tiley & 1);

            // Turbulence fades in over TurbulenceFadeInTime seconds of the particle's elapsed time
            // and then stays at full strength.
            float mapAlpha = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (mapAlpha > 1f)
            {
                mapAlpha = 1f;
            }

            var mapImage = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D mapPosition;
            // The map is read as one byte per pixel at row times Width plus column. X comes from
            // row imagey, and Y comes from the vertically mirrored row.
            mapPosition.X = (mapImage + imagex)[imagey * physicsEnvironment.TurbulenceMapImageSize.Width];
            mapPosition.Y = (mapImage + imagex)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - imagey) * 
                physicsEnvironment.TurbulenceMapImageSize.Width];

            const float TURBULENCE_MULTIPLIER = 2f / 255f;

            // Byte values 0..255 are mapped to -1..1, so a value of 255 gives 1 and a value of 0
            // gives -1.
            Vector2D.Multiply(in mapPosition, TURBULENCE_MULTIPLIER, out mapPosition);
            Vector2D.Subtract(in mapPosition, 1f, out mapPosition);
            Vector2D.Multiply(in mapPosition, physicsEnvironment.TurbulenceAffectPosition * mapAlpha, out var deltaPosition);
            Vector2D.Add(in (*particle).RenderPosition, in deltaPosition, out (*particle).RenderPosition);

            var turbulenceAffectSizeNorm = physicsEnvironment.TurbulenceAffectSize * mapAlpha;
            (*particle).RenderSizeX += mapPosition.X * turbulenceAffectSizeNorm;
            // Negative turbulence can push the render size below zero, so each axis is clamped at
            // 0.
            if((*particle).RenderSizeX < 0)
            {
                (*particle).RenderSizeX = 0;
            }

            (*particle).RenderSizeY += mapPosition.Y * turbulenceAffectSizeNorm;
            if ((*particle).RenderSizeY < 0)
            {
                (*particle).RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Moves a particle to its next keyframe and sets per-second rates so its values reach the
        /// keyframe's targets on time. It returns false only when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, 
            KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // Check Last Keyframe
            // -------------------

            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Without loopback or with no lifetime, a particle past its last keyframe reports
                // false and is removed by Update.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    // Update and the emission loop both treat false as the end of the particle.
                    return false;
                }

                // Reset Keyframe
                // --------------

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            // The update flags come from the keyframe being left. They say which values change
            // during the coming span, and values left unflagged get a rate of zero.
            ref var lastKeyframe = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = lastKeyframe.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float timeInSeconds, vrandom, value, valueVariance;

            ref var keyframe = ref keyframes[(*particle).KeyFrameIndex];
            // This is the reciprocal of the time left until the next keyframe starts, so each
            // delta is the remaining change divided by that time. With LifeTime 2,
            // StartTimePercent 0.5 and elapsed time 0.2, the time left is 0.8 and the reciprocal
            // is 1.25.
            timeInSeconds = 1.0f / (keyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                // The target gets its own variance, and the delta covers the gap from the current
                // value. Going from R 0 to a target of 1 in 0.8 s gives a DeltaColorR of 1.25 per
                // second.
                value = keyframe.Color.R;
                (*particle).DeltaColorR = (value + keyframe.ColorVariance.R * vrandom - 
                    (*particle).ColorR) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }
            
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe.Color.G;
                (*particle).DeltaColorG = (value + keyframe.ColorVariance.G * vrandom - 
                    (*particle).ColorG) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }
            
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe.Color.B;
                (*particle).DeltaColorB = (value + keyframe.ColorVariance.B * vrandom - 
                    (*particle).ColorB) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }
            
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe.Color.A;
                (*particle).DeltaColorA = (value + keyframe.ColorVariance.A * vrandom - 
                    (*particle).ColorA) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * vrandom - 
                    (*particle).SizeX) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }
            
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                vrandom = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeY = (keyframe.Size.Y + keyframe.SizeVariance.Y * vrandom - 
                    (*particle).SizeY) * timeInSeconds;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            // One random draw is always made here, whichever branch runs, and both branches use
            // it.
            vrandom = 1.0f - random.NextFloat() * 2.0f;

            // With the Frame flag, FrameSpeed is set so the frame reaches the keyframe's frame on
            // time. Without it, a new emitter frame speed is chosen.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * vrandom - 
                    (*particle).Frame) * timeInSeconds;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vrandom;
            }

            // Finished
            return true;
        }
    }
}
