/*
 * Advances one particle layer per frame for particles that carry a horizontal size, a rotation and
 * an animation frame, and that move under radial and tangential acceleration. Update ages each
 * live particle and then steps it, advances its keyframe or swap-removes it. After that, each
 * emitter context spawns new particles from banked time. InitParticle rolls the starting state,
 * NextKeyFrame sets per-second rates toward the next keyframe, ProcessLifeTime tests the segment
 * end, and StepParticle integrates. One XorshiftRandom feeds every roll in a fixed order, and the
 * frame speed is either interpolated or re-rolled at each keyframe.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Slots 0 to ParticlesCount−1 of the layer's byte buffer hold live Particle5505096 records.
    /// The slots after them are free for spawning.
    /// </summary>
    public unsafe class LayerUpdater5505144 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets ParticlesData as records of this size, so the buffer needs room for
        /// Capacity of them.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5505096);

        /// <summary>
        /// Sets a newborn particle's starting state. delta is the fraction of the frame left at its
        /// birth and moves the emit point back along the emitter's path. Rates are set afterwards
        /// by NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle5505096* particle,
            float delta
        )
        {
            Vector2D offset;

            ref Emitter emitter = ref layer.Emitter;

            // Variance factors come from 1 − 2·NextFloat, so they range from 1 down to −1.
            // LifeTime 1 with variance 0.2 and a draw of 0.5 gives exactly 1 second.
            float value = 1.0f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterMovement = default;
            // The particle starts at Position + (PrevPosition − Position)·delta. With Position
            // (4,4), PrevPosition (0,0) and delta 0.5, it starts at (2,2).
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

            // Shape offset, ±PositionVariance jitter and the emitter's position relative to origin
            // make up the offset that the matrix then rotates and scales.
            layer.EmitterFunction
                 .Emit(random, layer.EmitterFunctionParameters, out offset);
            
            value = random.NextFloat();
            offset.X += (value * 2.0f - 1.0f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;

            value = random.NextFloat();
            offset.Y += (value * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position stays relative to EmitPosition, and StepParticle measures radial
            // acceleration from that point.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // The degree angle becomes a unit vector, which is transformed and scaled by the
            // rolled speed into a velocity per second.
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

            // Radial and tangential acceleration are fixed for the particle's lifetime once
            // rolled.
            value = 1.0f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Size, rotation and frame start at keyframe 0 plus variance. They are the values
            // NextKeyFrame interpolates from.
            value = 1.0f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
            
            value = 1.0f - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;
            // The starting frame speed comes from the emitter. NextKeyFrame replaces it right
            // after emission.
            value = 1.0f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are processed before new ones are
        /// spawned, so newborns are aged only by the part of the frame after their birth.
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
            // timeFactor maps leftover seconds to a fraction of the frame. A 10 ms frame with
            // 0.004 seconds left gives 0.4.
            float timeInSeconds = frameTime * 0.001f;
            float timeFactor = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The pinned buffer keeps raw pointers valid, and the stack context lasts only for
            // this call.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle5505096* particles = (Particle5505096*) data;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Called before any StepParticle, although StepParticle here does not read the
                // context.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Particles whose segment is still running are stepped by the whole frame.
                // Otherwise the particle is removed by moving the last live one into slot i, which
                // changes order, or it takes its next keyframe. i−− then re-examines slot i.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if(NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i) == false)
                        {
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time the re-test adds again, so the particle is not aged
                            // twice. An already-finished segment can chain through more keyframes
                            // in the same frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Runs once per frame, ahead of every Emit call made from InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission stops when ParticlesCount reaches this limit, which is clamped to
                // Capacity.
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // Seconds per spawn. Zero or less disables emission for every context in this
                // frame.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int es = 0; es < layer.EmittersCount; es++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[es];
                        // The context clock advances even on frames that skip emission.
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            continue;
                        }
                        // Duration −1 means unlimited. Other values end emission for a context
                        // after that many seconds.
                        if (emitterEnvironment.Duration != -1.0f &&
                            emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        // The window is a fraction of the context's LifeTime and is tested only
                        // when not the full 0..1 range. LifeTime 2 with 0.5 and 1 allows emission
                        // only after 1 second.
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

                        // Banked plus new seconds decide how many spawns are due. 0.001 banked, a
                        // 10 ms frame and a 0.004 rate give 0.011, two spawns with 0.007 and 0.003
                        // left, and 0.003 is kept.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while(emitCount >= emissionRate &&
                            layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // The slot at ParticlesCount counts only if the particle survives. The
                            // leftover time is the particle's age.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * timeFactor);
                            
                            // Advances the newborn to keyframe 1. If it has already aged past a
                            // segment, further keyframes are tried with no added time, and a
                            // particle that runs out stays uncounted so its slot is reused.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only a particle-limit stop leaves a full interval banked. The modulo
                        // drops the excess so no burst follows once slots free up.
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
        /// Adds the time and reports whether the particle is still before the target keyframe's
        /// StartTimePercent × LifeTime. With LifeTime 3 and a target at 1, the segment lasts until
        /// 3 seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle5505096* particle,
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
            
        }

        /// <summary>
        /// Size and rotation follow their rates, and Frame advances by FrameSpeed per second.
        /// RenderSizeX mirrors SizeX. There is no gravity, so acceleration comes only from the
        /// radial and tangential terms.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle5505096* particle,
            float timeInSeconds
        )
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            Vector2D radial = default;
            // A particle exactly at its emit point has no radial direction, so it gets no
            // acceleration on that step.
            if (particle->Position.X != 0
                ||
                particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out radial);

                // The tangential vector is the radial one turned a quarter turn. Position (0,5)
                // gives radial (0,1) and tangential (1,0) before scaling.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            // Velocity is updated before position, so the position uses the new velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets its rates. On the last keyframe it
        /// returns false unless Loopback is on, there are at least two keyframes and LifeTime is
        /// positive, in which case it restarts at keyframe 0 with zero elapsed time.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle5505096* particle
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
            // Flags come from the keyframe being left. An unflagged size or rotation gets a zero
            // rate and holds its value.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float lifeTimeLeft, randomValue;
            ref KeyFrame2 newKeyframe = ref keyframes[particle->KeyFrameIndex];
            // One over the seconds left in the new segment. Size 1 heading to 3 with 0.5 seconds
            // left gives a rate of 4 per second.
            lifeTimeLeft = 1.0f / (newKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = ((newKeyframe.Size.X + newKeyframe.SizeVariance.X * randomValue) - particle->SizeX) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                particle->DeltaRotate = ((newKeyframe.Rotate + newKeyframe.RotateVariance * randomValue) - particle->Rotate) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }
            
            // This value is drawn whether or not the Frame flag is set, so each call to this
            // method always takes at least one draw.
            randomValue = 1.0f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches the target frame
                // at the segment end. Without it, FrameSpeed is re-rolled from the emitter's speed
                // and variance.
                particle->FrameSpeed = ((newKeyframe.Frame + newKeyframe.FrameVariance * randomValue) - particle->Frame) * lifeTimeLeft;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }
}
