/*
 * Advances one particle layer by a frame time given in milliseconds: live particles are aged and
 * moved in place in the layer's byte buffer, ended ones are removed by swapping in the last, and
 * each emitter context then spawns new particles into the slots after the live ones. Between
 * keyframes a particle's B and A color channels, X size and frame move at linear rates that
 * NextKeyFrame sets and StepParticle applies. Besides velocity and scaled gravity, each particle
 * carries its own radial and tangential acceleration, measured from its emit point. All randomness
 * comes from the one XorshiftRandom passed in, so the draw order fixes results for a seed.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5439736 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one Particle5439560 record; Update reads ParticlesData as an array of
        /// these.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5439560); }
        }

        /// <summary>
        /// Builds a fresh particle from the emitter and keyframe 0. delta runs from 0, for a
        /// particle due right now, to 1, for one due at the start of this frame, and picks where
        /// along the emitter's last move it starts.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5439560* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2x turns a 0..1 draw into 1..-1, so every variance below is applied
            // symmetrically around its base value; the fixed order of these draws decides what a
            // given seed produces.
            float rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rand);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: Position
            // (0,8), PrevPosition (0,0) and delta 0.5 give (0,4), halfway along the emitter's
            // movement.
            var deltaPosition = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out (*particle).EmitPosition);
            // Offset = emitter shape point, plus a jitter of up to PositionVariance per axis, plus
            // the emitter position minus origin; it is rotated and scaled by the 2x2 part of the
            // transform with no translation, and RenderPosition is EmitPosition plus that offset.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D pos);
            var tmpVec = new Vector2D();
            tmpVec.X = random.NextFloat();
            pos.X += ((tmpVec.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            pos.X = pos.X + (emitter.EmitterPosition.X - origin.X);
            tmpVec.Y = random.NextFloat();
            pos.Y += ((tmpVec.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            pos.Y = pos.Y + (emitter.EmitterPosition.Y - origin.Y);
            (*particle).Position.X = transform.A * pos.X + transform.B * pos.Y;
            (*particle).Position.Y = transform.C * pos.X + transform.D * pos.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // A unit vector at Angle plus or minus AngleVariance degrees, sent through the same
            // transform and then multiplied by speed, so Direction is the velocity StepParticle
            // integrates.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float dcos,
                out float dsin);
            (*particle).Direction.X = transform.A * dcos + transform.B * dsin;
            (*particle).Direction.Y = transform.C * dcos + transform.D * dsin;

            rand = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * rand;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential accelerations are fixed per particle at spawn; StepParticle
            // applies them along and across the particle's offset from its emit point.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * rand);

            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * rand);

            // Start values are keyframe 0 plus variance; NextKeyFrame later sets the rates that
            // carry them toward keyframe 1.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB += (layer.KeyFrames[0].ColorVariance.B * rand);

            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA += (layer.KeyFrames[0].ColorVariance.A * rand);

            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rand;

            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * rand);

            // Holds only until NextKeyFrame sets the first segment's frame rate.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; everything below works in seconds.
            float deltaTimeInSecond = frameTime * 0.001f;
            // Converts leftover emission time into the 0..1 position fraction passed to
            // InitParticle.
            float invDeltaTimeInSecond = 1.0f / deltaTimeInSecond;
            layer.ElapsedTime += deltaTimeInSecond;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5439560*)particlesData;
                // One stack-allocated context holds layer time and scaled gravity for the whole
                // frame, shared by every StepParticle call here.
                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsEnvironmentContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Slots are retried: a particle that crosses a keyframe boundary ends with i-- so
                // the same slot is handled again.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still inside its current segment, so it only needs moving by the frame time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeInSecond))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i],
                            deltaTimeInSecond);
                        continue;
                    }

                    // Boundary crossed: the particle either ends here or gets rates toward the
                    // following keyframe.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Removal copies the last live particle into this slot, so particle order
                        // is not preserved; the i-- below makes sure the moved particle is still
                        // updated this frame.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Cancels the time just added, since the retry will add it again. Example:
                        // age 1.40 and delta 0.02 become 1.42, back to 1.40 here, then 1.42 on the
                        // retry against the new segment.
                        particles[i].ElapsedTime -= deltaTimeInSecond;
                    }

                    i--;
                }

                // Called once per frame, before any Emit call below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The spawn limit is the smaller of ParticleLimit and the layer's Capacity.
                uint particleCapacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleCapacity > layer.Capacity)
                {
                    particleCapacity = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Treated as seconds per emission: each spawned particle spends one of it from the
                // accumulated time. Zero or less disables emission for every context.
                float emissionInterval = emitterEnvironment.EmissionRate;
                if (emissionInterval > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Each context ages on its own clock.
                        emitterContext.ElapsedTime += deltaTimeInSecond;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // A Duration of -1 means endless; otherwise emission stops after Duration
                        // seconds of the context's own time.
                        if (emitterEnvironment.Duration == -1.0f ||
                            emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is only checked when it differs from the default 0..1;
                            // its bounds are fractions of the context LifeTime. Example: LifeTime
                            // 10 with 0.1 and 0.5 emits only from 1 to 5 seconds.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                                emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries unspent seconds from earlier frames. Example:
                            // interval 0.005, carry 0.002, delta 0.016 give 0.018, which spawns
                            // three particles aged 0.013, 0.008 and 0.003 and carries 0.003.
                            float emitTime = emitterContext.EmitCount + deltaTimeInSecond;
                            while (emitTime >= emissionInterval && layer.ParticlesCount < particleCapacity)
                            {
                                // What remains is how long ago in this frame this particle was
                                // due.
                                emitTime -= emissionInterval;
                                Particle5439560* particle = &particles[layer.ParticlesCount];
                                InitParticle(random, layer, ref emitterContext, origin, transform, particle,
                                    emitTime * invDeltaTimeInSecond);
                                // Sets the rates from keyframe 0 toward keyframe 1 and moves
                                // KeyFrameIndex on, which ProcessLifeTime relies on.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, emitTime);
                                // Retries pass 0 because the age already includes the leftover
                                // time.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                // A particle that ended during its first aging is never counted;
                                // its slot is simply reused by the next spawn.
                                if (kept)
                                {
                                    // Moved by its leftover time so it stands where an on-time
                                    // spawn would be.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particle,
                                        emitTime);
                                    layer.ParticlesCount++;
                                }
                            }

                            // True only when the particle limit stopped the loop: dropping whole
                            // intervals keeps the backlog from bursting out later.
                            if (emitTime >= emissionInterval)
                            {
                                emitTime %= emissionInterval;
                            }

                            // The remainder, always less than one interval, is carried into the
                            // next frame.
                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns true while the age is before the start
        /// of the keyframe at KeyFrameIndex, the end of the current segment. Example: LifeTime 3
        /// and StartTimePercent 0.4 give true while age is below 1.2.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5439560* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Gravity is multiplied by the layer scale once per frame.
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
        }

        /// <summary>
        /// Applies the keyframe rates, then updates velocity before position, so the position step
        /// uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5439560* particle, float timeInSeconds)
        {
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial acceleration points along the unit offset from EmitPosition; tangential is
            // that unit turned a quarter turn, (x,y) to (y,-x). Example: offset (3,4) gives unit
            // (0.6,0.8) and tangent (0.8,-0.6); RadialAccel 10 and TangentialAccel 5 give (6+4,
            // 8-3) = (10,5). Positive RadialAccel pushes away from the emit point.
            Vector2D globalAccel = Vector2D.Zero;
            Vector2D radialAccel = new Vector2D();
            // A zero offset has no direction to normalize, so only gravity acts, as for a particle
            // that starts with no offset from its emit point.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D.Normalize(in (*particle).Position, out radialAccel);
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= (*particle).RadialAccel;
                radialAccel.Y *= (*particle).RadialAccel;
                tangentialAccel.X *= (*particle).TangentialAccel;
                tangentialAccel.Y *= (*particle).TangentialAccel;
                globalAccel.X = radialAccel.X + tangentialAccel.X;
                globalAccel.Y = radialAccel.Y + tangentialAccel.Y;
            }

            globalAccel.X += (*context).Gravity.X;
            globalAccel.Y += (*context).Gravity.Y;

            (*particle).Direction.X += globalAccel.X * timeInSeconds;
            (*particle).Direction.Y += globalAccel.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        }

        /// <summary>
        /// Starts the next keyframe segment, or returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle5439560* particle)
        {
            // On loop the age is reset to 0, so the timing starts over from keyframe 0. With
            // fewer than two keyframes there is no next one to look up, so the particle ends. A
            // particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }
            ref KeyFrame2 kf = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the keyframe being left decide which values change over this segment;
            // an unflagged value gets a zero rate and holds still.
            ParticlesFlags flags = kf.UpdateFlags;
            (*particle).KeyFrameIndex++;

            float invTimeRest;
            float rand;
            float endValue;
            float endSize;
            ref KeyFrame2 nkf = ref keyframes[(*particle).KeyFrameIndex];
            // One over the seconds until the next keyframe starts, so each rate is (target -
            // current) / time left and the value lands on its target at the boundary. Example:
            // SizeX 10 toward 40, next start 0.75 * 2 = 1.5 s, age 0.5: rate 30 / 1.0 = 30 per
            // second.
            invTimeRest = 1.0f / (nkf.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                endValue = nkf.Color.B;
                (*particle).DeltaColorB = (endValue + (nkf.ColorVariance.B * rand) - (*particle).ColorB) * invTimeRest;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                endValue = nkf.Color.A;
                (*particle).DeltaColorA = (endValue + (nkf.ColorVariance.A * rand) - (*particle).ColorA) * invTimeRest;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                endSize = nkf.Size.X + (nkf.SizeVariance.X * rand);

                (*particle).DeltaSizeX = (endSize - (*particle).SizeX) * invTimeRest;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            // Drawn whether or not Frame is set; without Frame the frame speed is drawn anew from
            // the emitter instead of aiming at a keyframe frame.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nkf.Frame + (nkf.FrameVariance * rand) - (*particle).Frame) * invTimeRest);
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
