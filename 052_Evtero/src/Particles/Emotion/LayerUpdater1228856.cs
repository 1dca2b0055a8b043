/*
 * Advances one particle layer per frame for particles that carry red, green and alpha color
 * channels and a horizontal size, and that move in straight lines. Update first ages each live
 * particle and then steps it, moves it to its next keyframe or removes it. After that, each
 * emitter context spawns new particles from the time it has banked. InitParticle rolls a
 * particle's starting state, NextKeyFrame turns the next keyframe into per-second rates,
 * ProcessLifeTime tells whether the current keyframe segment is still running, and StepParticle
 * applies the rates and the velocity. All of them draw from one XorshiftRandom, so the order of
 * the draws decides which value each property receives.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particles live in the layer's byte buffer as packed Particle1228808 records. Slots 0 to
    /// ParticlesCount−1 are live and the slots after them are free for emission.
    /// </summary>
    public unsafe class LayerUpdater1228856 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record. Update reinterprets ParticlesData as an array of these records,
        /// so that buffer must hold at least Capacity of them.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1228808);

        /// <summary>
        /// Fills a free slot with a particle's starting state. delta is the part of this frame that
        /// was still left when the particle was born, as a fraction between 0 and 1 when called
        /// from Update. It places the particle back along the emitter's path. No rates are set
        /// here, so the caller must follow with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1228808* particle,
            float delta
        )
        {
            Vector2D offset;

            ref Emitter emitter = ref layer.Emitter;

            // 1 − 2·NextFloat maps a draw of 0..1 onto 1..−1, so each variance applies both ways.
            // With LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25, value is 0.5 and the
            // particle lives 2.25 seconds.
            float value = 1.0f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            // Index 0 with zero elapsed time puts the particle on the first keyframe. The emission
            // code moves it to index 1 right away.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterMovement = default;
            // The movement is PrevPosition minus Position, scaled by delta, so the emit point is
            // pulled back from the current position toward the previous one. With Position (10,0),
            // PrevPosition (0,0) and delta 0.5, EmitPosition becomes (5,0).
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

            // The emitter function gives a shape offset from parameters prepared once per Update.
            // Jitter within ±PositionVariance and the emitter's position relative to origin are
            // added to it.
            layer.EmitterFunction
                 .Emit(random, layer.EmitterFunctionParameters, out offset);
            
            value = random.NextFloat();
            offset.X += (value * 2.0f - 1.0f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;

            value = random.NextFloat();
            offset.Y += (value * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part of the transform is applied, so Position is a rotated and scaled
            // offset from EmitPosition with no translation. RenderPosition is their sum and is
            // recomputed on every step.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // Angle and AngleVariance are in degrees. The unit direction goes through the same
            // matrix and is then scaled by the rolled speed, so Direction holds a velocity in
            // units per second.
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

            value = 1.0f - random.NextFloat() * 2;
            // Starting colors and size come from keyframe 0 plus a symmetric variance. The
            // NextKeyFrame call that follows reads them as the values from which to interpolate
            // toward keyframe 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are processed before emission, so a new
        /// particle is aged only by the part of the frame after its birth and is not stepped twice.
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
            // timeFactor turns leftover seconds into a fraction of this frame for InitParticle.
            // With a 16 ms frame, 0.013 seconds left maps to 0.8125.
            float timeInSeconds = frameTime * 0.001f;
            float timeFactor = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the buffer keeps the raw particle pointers valid for the whole update. The
            // physics context is allocated on the stack and lasts for this call only.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle1228808* particles = (Particle1228808*) data;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // ProcessLifeTime ages the particle by the whole frame, and while its segment is
                // still running it is stepped by that time. Otherwise it is either removed, by
                // copying the last live particle into slot i (which changes the order), or moved
                // to its next keyframe. In both cases i−− makes the loop visit slot i again.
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
                            // The re-test adds timeInSeconds again, so the same amount is taken
                            // back here to keep the particle from aging twice. A segment that has
                            // already passed can chain through several keyframes before the
                            // particle is stepped.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Runs once per frame, before any Emit call made through InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps emission within the slots the layer holds, because
                // spawning stops when ParticlesCount reaches this limit.
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is the number of seconds between spawns. A value of zero or less
                // turns emission off for every context in this frame.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int es = 0; es < layer.EmittersCount; es++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[es];
                        // Each context keeps its own clock, which advances before the checks below
                        // even on frames when the context does not emit.
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of −1 means no time limit. Any other value stops the context
                        // once its clock passes Duration seconds.
                        if (emitterEnvironment.Duration != -1.0f &&
                            emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        // The window is a fraction of the context's LifeTime and is checked only
                        // when it is narrower than the full 0..1 range. With LifeTime 4, a start
                        // of 0.25 and an end of 0.5, the context emits only from 1 to 2 seconds.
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

                        // EmitCount carries unused seconds from frame to frame. With a 0.005
                        // second rate and a 16 ms frame, 0.002 banked becomes 0.018, three
                        // particles spawn with 0.013, 0.008 and 0.003 seconds left, and 0.003 is
                        // kept.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while(emitCount >= emissionRate &&
                            layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // The slot at ParticlesCount is filled but is only counted if the
                            // particle survives. The leftover emitCount is how long ago the
                            // particle was born.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * timeFactor);
                            
                            // This call moves the new particle from keyframe 0 to 1 and sets its
                            // rates. If the particle has already aged past that segment, the loop
                            // tries further keyframes with zero extra time. A particle that runs
                            // out of keyframes is not counted, so the next spawn reuses its slot.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Stepping by the leftover time brings the new particle up to the
                                // end of the frame.
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // This happens only when the particle limit stopped the loop with time
                        // still banked. The backlog is cut to less than one interval so that no
                        // burst follows when slots free up: 0.013 left at a 0.005 rate becomes
                        // 0.003.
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
        /// Adds the time, then reports whether the particle is still before the start of the
        /// keyframe it is heading to, which is that keyframe's StartTimePercent of the particle's
        /// own LifeTime. With LifeTime 2 and a target at 0.5, the segment ends at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle1228808* particle,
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
        /// Applies the per-second rates set by NextKeyFrame, so each channel moves linearly toward
        /// its target. Acceleration stays zero, so Direction never changes and the particle travels
        /// in a straight line from its emit point. RenderSizeX mirrors SizeX after each step.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle1228808* particle,
            float timeInSeconds
        )
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            Vector2D acceleration = Vector2D.Zero;
            
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle onto its next keyframe segment and computes the rates for it. It
        /// returns false and changes nothing when the particle is on the last keyframe and cannot
        /// loop: Loopback is off, there are fewer than two keyframes, or LifeTime is zero or less.
        /// When it loops, it restarts at keyframe 0 with elapsed time reset and keeps the current
        /// values as the new starting point.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1228808* particle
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
            // The flags of the keyframe being left, not the one being reached, decide which
            // channels animate. A channel without its flag gets a zero rate and holds its value.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float lifeTimeLeft, randomValue;
            float rc, gc, ac;
            ref KeyFrame2 newKeyframe = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the seconds left until the target keyframe starts. Each
            // rate is (target plus rolled variance minus current value) times this factor: alpha
            // at 1 heading to 0 with 0.5 seconds left gives −2 per second.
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

            // A random value is drawn only for flagged channels, so the flag set changes which
            // draw each later channel receives.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = ((newKeyframe.Size.X + newKeyframe.SizeVariance.X * randomValue) - particle->SizeX) * lifeTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }
}
