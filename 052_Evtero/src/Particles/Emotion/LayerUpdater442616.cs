/*
 * Advances one particle layer per frame for particles that carry red, green and alpha color
 * channels and a rotation, and that are pushed by radial, tangential and gravity acceleration.
 * Update ages each live particle and then steps it, advances its keyframe or swap-removes it.
 * After that, each emitter context spawns new particles from banked time. InitParticle rolls the
 * starting state and NextKeyFrame converts the next keyframe into per-second rates.
 * ProcessLifeTime tests whether the current segment is still running, and StepParticle integrates
 * the rates and motion. TransformPhysicsParameters must fill the shared stack context before any
 * StepParticle call, and all randomness comes from one XorshiftRandom in a fixed draw order.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Live particles occupy slots 0 to ParticlesCount−1 of the layer's byte buffer as packed
    /// Particle442440 records. The slots after them are free for emission.
    /// </summary>
    public unsafe class LayerUpdater442616 : LayerUpdater
    {
        /// <summary>
        /// Update casts ParticlesData to this record type, so the buffer must hold at least
        /// Capacity records of this many bytes.
        /// </summary>
        public override int ParticleSize => sizeof(Particle442440);

        /// <summary>
        /// Writes a new particle's starting state into a free slot. delta is the fraction of the
        /// frame that was left when the particle was born, and it shifts the emit point back along
        /// the emitter's path. The caller must run NextKeyFrame afterwards, because the rates are
        /// left unset here.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle442440* particle,
            float delta
        )
        {
            Vector2D offset;

            ref Emitter emitter = ref layer.Emitter;

            // Each variance uses 1 − 2·NextFloat, a value from 1 down to −1. With LifeTime 3,
            // LifeTimeVariance 1 and a draw of 0.75, value is −0.5 and the particle lives 2.5
            // seconds.
            float value = 1.0f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterMovement = default;
            // EmitPosition is Position plus (PrevPosition − Position)·delta. With Position (0,8),
            // PrevPosition (0,0) and delta 0.25, the particle starts at (0,6).
            Vector2D.Subtract(
                in emitterContext.PrevPosition,
                in emitterContext.Position,
                out emitterMovement
            );
            Vector2D.Multiply(in emitterMovement, delta, out emitterMovement);

            Vector2D.Add(
                in emitterContext.Position,
                in emitterMovement,
                out particle->EmitPosition
            );

            // The shape offset from the emitter function gets ±PositionVariance jitter and the
            // emitter's position relative to origin added to it.
            layer.EmitterFunction
                 .Emit(random, layer.EmitterFunctionParameters, out offset);
            
            value = random.NextFloat();
            offset.X += (value * 2.0f - 1.0f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;

            value = random.NextFloat();
            offset.Y += (value * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is kept relative to EmitPosition and transformed by the matrix's 2×2 part
            // only. Radial and tangential acceleration are measured from the emit point because of
            // this.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // The angle in degrees gives a unit vector, which is transformed by the same matrix
            // and scaled by the rolled speed, so Direction is a velocity per second.
            value = 1.0f - random.NextFloat() * 2;
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value),
                out float directionX,
                out float directionY
            );

            particle->Direction.X = transform.A * directionX + transform.B * directionY;
            particle->Direction.Y = transform.C * directionX + transform.D * directionY;

            value = 1.0f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Radial and tangential acceleration are rolled once at birth and stay fixed for the
            // particle's whole life.
            value = 1.0f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Colors and rotation start at keyframe 0 plus variance. NextKeyFrame then
            // interpolates from these values toward keyframe 1.
            value = 1.0f - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are handled first and new ones second,
        /// so newborn particles are aged only by the time left after their birth.
        /// </summary>
        public override void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime
        )
        {
            // timeFactor converts leftover seconds into a fraction of the frame: with a 20 ms
            // frame, 0.005 seconds left gives 0.25.
            float timeInSeconds = frameTime * 0.001f;
            float timeFactor = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the particle pointers valid during the update. The single physics
            // context lives on the stack for this call only.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle442440* particles = (Particle442440*) data;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Must run before the particle loop, because StepParticle adds the Gravity it
                // stores for both existing and newborn particles.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // Removal swaps the last particle into slot i, so order is not kept. The
                        // i-- recheck covers both cases. After a keyframe advance, the same
                        // particle is re-tested with its frame time taken back first. After a swap, the moved
                        // particle gets its own turn. A segment that is already over can chain
                        // through several keyframes in one frame.
                        if(NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i) == false)
                        {
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Called once per frame, before InitParticle makes its Emit calls.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit cannot exceed Capacity, and spawning stops when ParticlesCount reaches
                // it.
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // The rate is seconds per spawn, and a value of zero or less disables emission for
                // all contexts this frame.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int es = 0; es < layer.EmittersCount; es++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[es];
                        // The clock advances before any skip check, so time spent outside the
                        // window still counts.
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            continue;
                        }
                        // −1 is the value for no duration limit. Otherwise a context stops
                        // emitting after Duration seconds.
                        if (emitterEnvironment.Duration != -1.0f &&
                            emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        // The start and end are fractions of the context's LifeTime, and the check
                        // is skipped for the default full range. LifeTime 10 with 0.1 and 0.3
                        // allows emission only between 1 and 3 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // Banked seconds plus this frame decide how many intervals are due. 0.004
                        // banked, a 20 ms frame and a 0.006 rate give 0.024, so spawns happen with
                        // 0.018, 0.012, 0.006 and 0 seconds left.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while(emitCount >= emissionRate &&
                            layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // The leftover emitCount is the new particle's age. It feeds both the
                            // position along the emitter path and the aging below.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * timeFactor);
                            
                            // Moves the newborn from keyframe 0 to keyframe 1. If it has already
                            // aged past a segment, later keyframes are tried with zero extra time,
                            // and a particle with none left stays uncounted so its slot is reused.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Steps the newborn by its age, including gravity, so it ends the
                                // frame in step with the older particles.
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit ended the loop early. The modulo
                        // drops whole intervals so no catch-up burst follows: 0.018 left at a
                        // 0.006 rate becomes 0.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is earlier than the target keyframe's
        /// StartTimePercent × LifeTime. With LifeTime 4 and a target at 0.25, the segment ends at 1
        /// second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle442440* particle,
            KeyFrame2[] keyFrames,
            float timeInSeconds
        )
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context
        )
        {
            // Combines the environment gravity with the layer scale into the context that every
            // StepParticle call of this frame reads.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Color and rotation move linearly by their rates. Acceleration is radial plus tangential
        /// plus gravity. Velocity is updated first, so the position moves with the new velocity.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle442440* particle,
            float timeInSeconds
        )
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            Vector2D acceleration = Vector2D.Zero;

            Vector2D radial = default;
            // At the emit point itself Position is zero and has no direction, so only gravity
            // applies there.
            if (particle->Position.X != 0
                ||
                particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out radial);

                // The tangential vector is the radial one turned a quarter turn. With Position
                // (3,4), radial is (0.6,0.8) and tangential is (0.8,−0.6), each then scaled by its
                // own rolled acceleration.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets its rates. It returns false and leaves
        /// the particle unchanged on the last keyframe unless Loopback is on, there are at least
        /// two keyframes and LifeTime is positive. A loop restarts at keyframe 0 with zero elapsed
        /// time and keeps the current values.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle442440* particle
        )
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left decides which channels animate. Unflagged channels get a
            // zero rate and hold their current value.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float lifeTimeLeft, randomValue;
            float rc, gc, ac;
            ref KeyFrame2 newKeyframe = ref keyframes[particle->KeyFrameIndex];
            // This is one over the seconds left in the new segment. A rate is (target plus rolled
            // variance minus current) times this: rotation 0 heading to 90 with 2 seconds left
            // gives 45 per second.
            lifeTimeLeft = 1.0f / (newKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                rc = newKeyframe.Color.R;
                particle->DeltaColorR = ((rc + newKeyframe.ColorVariance.R * randomValue) - particle->ColorR) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                gc = newKeyframe.Color.G;
                particle->DeltaColorG = ((gc + newKeyframe.ColorVariance.G * randomValue) - particle->ColorG) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                ac = newKeyframe.Color.A;
                particle->DeltaColorA = ((ac + newKeyframe.ColorVariance.A * randomValue) - particle->ColorA) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            // Draws happen only for flagged channels, so the flags change which random value each
            // later channel receives.
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                particle->DeltaRotate = ((newKeyframe.Rotate + newKeyframe.RotateVariance * randomValue) - particle->Rotate) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
