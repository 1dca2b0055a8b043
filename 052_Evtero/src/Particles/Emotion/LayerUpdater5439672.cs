/*
 * Advances one particle layer by a frame time given in milliseconds. It first ages and moves the
 * live particles held in the layer's byte buffer, then lets each emitter context spawn new ones
 * into the free slots after them. Each particle moves linearly from one keyframe to the next in
 * its B and A color channels, its X size and its frame: NextKeyFrame sets per-second rates, and
 * ProcessLifeTime and StepParticle apply them. Motion is the particle's own velocity plus gravity
 * scaled by the layer scale. Every random value comes from the one XorshiftRandom passed in, so
 * for a given seed the order of draws fixes the outcome.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5439672 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record, matching the cast of ParticlesData to
        /// Particle5439496 in Update.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5439496); }
        }

        /// <summary>
        /// Fills a new particle from the emitter and keyframe 0. delta is the share of this frame
        /// that has passed since the particle was due: 0 means it is due now, 1 means it was due at
        /// the start of the frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5439496* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2x maps a draw from 0..1 onto 1..-1, so each variance spreads a value evenly on
            // both sides of its base; every randomized field below uses this pattern, and changing
            // the order of draws changes results for the same seed.
            float rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rand);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // EmitPosition is Position + (PrevPosition - Position) * delta, so particles due
            // earlier in the frame start nearer where the emitter was last frame. Example:
            // Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0).
            var deltaPosition = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out (*particle).EmitPosition);
            // The emitter function gives the shape offset; a jitter of up to PositionVariance per
            // axis and the emitter position relative to origin are added; the sum goes through the
            // 2x2 part of the transform only, and RenderPosition is that result placed at
            // EmitPosition.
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

            // Direction starts as a unit vector at Angle plus or minus AngleVariance degrees, goes
            // through the same transform, and is then scaled by speed, so it holds the velocity
            // StepParticle integrates.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float dcos,
                out float dsin);
            (*particle).Direction.X = transform.A * dcos + transform.B * dsin;
            (*particle).Direction.Y = transform.C * dcos + transform.D * dsin;

            rand = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * rand;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Start values come from keyframe 0 plus its variances; the rates toward keyframe 1
            // are set afterwards by NextKeyFrame.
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

            // This emitter FrameSpeed holds only until NextKeyFrame sets the first segment's frame
            // rate.
            rand = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds; every particle time below is in seconds.
            float deltaTimeInSecond = frameTime * 0.001f;
            // Turns an emission's leftover time into the 0..1 fraction InitParticle interpolates
            // with.
            float invDeltaTimeInSecond = 1.0f / deltaTimeInSecond;
            layer.ElapsedTime += deltaTimeInSecond;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5439496*)particlesData;
                // A single scratch context on the stack holds the layer time and the scaled
                // gravity, computed once and shared by every StepParticle call in this Update.
                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsEnvironmentContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // A retry loop: a particle that leaves its segment ends with i-- so the same slot
                // runs again in this pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not reached the start of the keyframe it is
                    // heading to; only then is it moved for this frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeInSecond))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i],
                            deltaTimeInSecond);
                        continue;
                    }

                    // The segment is over: either the particle ends or it gets new rates toward
                    // the following keyframe.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Swap-remove: the last live particle is copied into this slot, so order
                        // is not kept, and the i-- below gives the copied particle its own update.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back the time ProcessLifeTime just added, because the retry adds
                        // it again. Example: age 0.90 and delta 0.02 give 0.92, back to 0.90 here,
                        // and 0.92 on the retry against the new keyframe.
                        particles[i].ElapsedTime -= deltaTimeInSecond;
                    }

                    i--;
                }

                // Called once per frame before any Emit call below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The spawn cap is the smaller of ParticleLimit and the layer capacity.
                uint particleCapacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleCapacity > layer.Capacity)
                {
                    particleCapacity = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Used as the seconds between two emissions: the loop below spends one of it per
                // particle. Zero or less turns emission off for all contexts.
                float emissionInterval = emitterEnvironment.EmissionRate;
                if (emissionInterval > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Each context keeps its own clock, so contexts can start and stop
                        // emitting at different times.
                        emitterContext.ElapsedTime += deltaTimeInSecond;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits without end; otherwise it stops
                        // after Duration seconds.
                        if (emitterEnvironment.Duration == -1.0f ||
                            emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped for the default 0..1; its bounds are
                            // fractions of the context LifeTime. Example: LifeTime 4 with 0.25 and
                            // 0.75 emits only between 1 and 3 seconds.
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

                            // EmitCount holds seconds left over from earlier frames. Example:
                            // interval 0.01, leftover 0.004 and delta 0.016 give 0.02, which
                            // spawns two particles aged 0.01 and 0, leaving 0.
                            float emitTime = emitterContext.EmitCount + deltaTimeInSecond;
                            while (emitTime >= emissionInterval && layer.ParticlesCount < particleCapacity)
                            {
                                // After the subtraction emitTime is how long ago in this frame the
                                // particle was due, used both for the position fraction and for
                                // aging.
                                emitTime -= emissionInterval;
                                Particle5439496* particle = &particles[layer.ParticlesCount];
                                InitParticle(random, layer, ref emitterContext, origin, transform, particle,
                                    emitTime * invDeltaTimeInSecond);
                                // Sets the rates from keyframe 0 toward keyframe 1 and advances
                                // KeyFrameIndex, as ProcessLifeTime expects.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle);
                                // The leftover time may already pass one or more keyframes; the
                                // retries pass 0 because the age already includes that time.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, emitTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                // Only a kept particle is counted; otherwise its slot stays
                                // outside the live range and the next spawn overwrites it.
                                if (kept)
                                {
                                    // Moves the particle by the same leftover time, so it is where
                                    // it would be had it spawned on time.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particle,
                                        emitTime);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the cap stopped the loop: whole intervals are
                            // dropped so the backlog is not spawned in one burst later.
                            if (emitTime >= emissionInterval)
                            {
                                emitTime %= emissionInterval;
                            }

                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and compares it with the start of the keyframe at
        /// KeyFrameIndex, which after NextKeyFrame is the one the particle is heading to. Example:
        /// LifeTime 2 and StartTimePercent 0.5 give true while age is below 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5439496* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Gravity is multiplied by the layer scale once per Update, not per particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
        }

        /// <summary>
        /// Applies the keyframe rates, then integrates velocity before position, so the position
        /// step already uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5439496* particle, float timeInSeconds)
        {
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D globalAccel = Vector2D.Zero;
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
        /// Starts the next segment and returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle5439496* particle)
        {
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
            // The flags of the keyframe being left choose what changes in this segment; an
            // unflagged value gets a zero rate and is held.
            ParticlesFlags flags = kf.UpdateFlags;
            (*particle).KeyFrameIndex++;

            float invTimeRest;
            float rand;
            float endValue;
            float endSize;
            ref KeyFrame2 nkf = ref keyframes[(*particle).KeyFrameIndex];
            // One over the seconds left until the next keyframe starts, so each rate is (target -
            // current) / time left and the value reaches its target at the boundary. Example:
            // ColorA 0.2 toward 1.0, next start 0.5 * 2 = 1.0 s, age 0.6: rate 0.8 / 0.4 = 2 per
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

            // Drawn whether or not Frame is set; without Frame the frame speed is drawn again from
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
