/*
 * Advances one emotion particle layer by one frame, for a particle type that travels in a straight
 * line while animating green, blue and alpha, X size and an animation frame. Update pins the
 * layer's byte buffer as Particle5472264 records, ages and retires live particles, and then emits
 * new ones from each emitter context's accumulated time. InitParticle draws start values from the
 * emitter and keyframe 0. NextKeyFrame sets the per-second rates toward the next keyframe, and
 * StepParticle applies those rates and moves the particle by its direction. All randomness comes
 * from the single XorshiftRandom passed in, drawn in a fixed order.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5472280 : LayerUpdater
    {
        /// <summary>
        /// Update casts ParticlesData to Particle5472264 records, so this size sets the stride of
        /// the packed buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5472264);

        /// <summary>
        /// Builds a new particle in place. delta is the fraction of the frame remaining after its
        /// emission moment and picks a point on the emitter's path between its previous and current
        /// position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5472264* particle, float delta)
        {
            Vector2D position, emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            // Each 1 − 2r factor lies between −1 and 1; r = 0.75 gives −0.5, so LifeTime 3 with
            // variance 1 becomes 2.5.
            float varianceFactor = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * varianceFactor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterContextPositionDelta = new Vector2D();
            // EmitPosition is interpolated as Position + (PrevPosition − Position) × delta, so
            // particles emitted earlier in the frame start closer to the previous position; delta
            // 0.5 between (0,0) and (4,2) gives (2,1).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterContextPositionDelta);
            Vector2D.Multiply(in emitterContextPositionDelta, delta, out emitterContextPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitterContextPositionDelta, out particle->EmitPosition);

            
            // The emitter function's offset is widened by ±PositionVariance per axis and shifted
            // by the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            position.X = random.NextFloat();
            emitPosition.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitPosition.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 matrix is applied, so the offset is rotated and scaled while
            // EmitPosition supplies the placement.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            varianceFactor = 1.0f - random.NextFloat() * 2.0f;

            // The emission angle is in degrees with its own variance, and CosSin gives its unit
            // vector, so 90° yields (0, 1).
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * varianceFactor), out float angleX, out float angleY);

            // Direction passes through the same 2×2 transform as the offset and then serves as the
            // particle's velocity in StepParticle.
            particle->Direction.X = transform.A * angleX + transform.B * angleY;
            particle->Direction.Y = transform.C * angleX + transform.D * angleY;

            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // Each animated value starts at keyframe 0 plus a fresh variance draw, and
            // NextKeyFrame then sets the rate toward keyframe 1.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * varianceFactor;


            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * varianceFactor;


            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * varianceFactor;


            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * varianceFactor;


            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // The animation frame takes its start value and variance directly from keyframe 0.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * varianceFactor;

            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // FrameSpeed starts from the emitter, and NextKeyFrame replaces it at every keyframe
            // change.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varianceFactor;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: a 20 ms frame is 0.02 s, and the reciprocal 50 converts
            // leftover time into a frame fraction.
            float frameTimeInSeconds = frameTime * 0.001f;
            float frameTimeInSecondsReciprocal = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            // The byte array stays pinned while particles are read and written through the typed
            // pointer.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle5472264* particles = (Particle5472264*)buffer;

                // The stack context lasts only for this call and carries the layer's running time
                // into StepParticle.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                // remove dead
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // A particle still short of its target keyframe's start is simply stepped by
                    // the full frame.
                    if(ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[particleIndex], frameTimeInSeconds);
                    }
                    else
                    {
                        // If NextKeyFrame cannot continue, the last live particle is copied into
                        // this slot and the count shrinks; order is not preserved.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is removed so the repeated ProcessLifeTime adds it
                            // again against the new target keyframe.
                            particles[particleIndex].ElapsedTime -= frameTimeInSeconds;
                        }

                        // The slot is processed again, now holding either the moved-in particle or
                        // this one with its next target.
                        particleIndex--;
                    }
                }

                // create new
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Casting to uint turns a negative ParticleLimit into a large value, which the
                // Capacity check then clamps.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is treated as an interval in seconds between particles; a value of
                // zero or less turns emission off.
                float emissionRate = emitterEnvironment.EmissionRate;
                if(emissionRate > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // Duration −1 means the context has no emission cutoff.
                        if (emitterEnvironment.Duration == -1.0f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The start and end fractions scale the context's LifeTime and are
                            // checked only when they are not the full 0..1 span; for example,
                            // LifeTime 2 with 0.5..1 emits from 1 s to 2 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime ||
                                    emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Carried time plus this frame is spent one interval per particle. For
                            // example, 0.004 carried, a 0.02 s frame and a rate of 0.01 give two
                            // particles with fractions 0.7 and 0.2, leaving 0.004.
                            float timeLeft = emitterContext.EmitCount + frameTimeInSeconds;
                            while (timeLeft >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeLeft -= emissionRate;
                                // The record is written just past the live range and becomes live
                                // only when ParticlesCount is incremented.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], timeLeft * (frameTimeInSecondsReciprocal));

                                // remove 0 frame if it is inactive or empty
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeLeft);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[layer.ParticlesCount], timeLeft);
                                    layer.ParticlesCount++;
                                }
                            }

                            // If the particle limit cut emission short, whole intervals are
                            // discarded so the backlog is not released later; 0.027 at a rate of
                            // 0.01 becomes 0.007.
                            if (timeLeft >= emissionRate)
                            {
                                timeLeft %= emissionRate;
                            }

                            emitterContext.EmitCount = timeLeft;
                        }

                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle5472264* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime is measured from birth or from the last loopback reset.
            particle->ElapsedTime += timeInSeconds;

            // Returns true while the particle is before the target keyframe: LifeTime 4 and
            // StartTimePercent 0.25 give true until ElapsedTime reaches 1.0.
            bool result = particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
            
            return result;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
           
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5472264* particle, float timeInSeconds)
        {
            // Every animated value moves linearly at the rate set by NextKeyFrame.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;

            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // Frame advances by FrameSpeed units per second.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // With the acceleration at zero, Direction stays as emitted, so the position moves at
            // a constant velocity.
            Vector2D resultAcceleration = Vector2D.Zero;

            particle->Direction.X += resultAcceleration.X * timeInSeconds;
            particle->Direction.Y += resultAcceleration.Y * timeInSeconds;

            // Position += Direction × time: Direction (0, 2) over 0.5 s moves the offset by (0,
            // 1).
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5472264* particle)
        {
            // Past the last keyframe, the particle stops unless loopback is on, at least two
            // keyframes exist and LifeTime is positive. In that case it returns to keyframe 0 with
            // its clock reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which values animate during the coming
            // segment.
            ParticlesFlags flags = keyframe0.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];

            // One over the seconds remaining to the next keyframe's start. For example, LifeTime
            // 4, StartTimePercent 0.5 and ElapsedTime 1 give 1 / 1 = 1.
            float deltaTimeReciprocal = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float varianceFactor;
            float value;


            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.G;
                // The rate is set so the value lands on the varied target at the keyframe: from
                // 0.4 to 0.9 over 0.5 s it is 1.0 per second.
                particle->DeltaColorG = (value + keyframe1.ColorVariance.G * varianceFactor - particle->ColorG) * deltaTimeReciprocal;
            }
            else
            {
                // A cleared flag freezes this channel for the segment.
                particle->DeltaColorG = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.B;
                particle->DeltaColorB = (value + keyframe1.ColorVariance.B * varianceFactor - particle->ColorB) * deltaTimeReciprocal;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.A;
                particle->DeltaColorA = (value + keyframe1.ColorVariance.A * varianceFactor - particle->ColorA) * deltaTimeReciprocal;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }


            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * varianceFactor - particle->SizeX) * deltaTimeReciprocal;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This factor is drawn whether or not the Frame flag is set, so the frame branch
            // always uses exactly one draw.
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed is chosen so Frame reaches the varied target
                // at the next keyframe. Otherwise it is drawn again from the emitter's speed and
                // variance.
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * varianceFactor - particle->Frame) * deltaTimeReciprocal;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varianceFactor;
            }

            return true;
        }
    }
}
