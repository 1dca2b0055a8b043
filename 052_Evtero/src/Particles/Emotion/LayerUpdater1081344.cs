/*
 * Advances one emotion particle layer by one frame, for a particle type that animates only its
 * green channel and X size and stays at the offset where it was emitted. Update pins the layer's
 * byte buffer as Particle1081344 records. It first ages live particles with ProcessLifeTime and
 * either moves them on with NextKeyFrame or swap-removes them. It then spends each emitter
 * context's carried-over time on new particles built by InitParticle. NextKeyFrame sets per-second
 * rates that reach the next keyframe's values at its start time, StepParticle applies them, and a
 * particle's KeyFrameIndex names the keyframe it is heading toward.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1081344 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as a packed array of Particle1081344, so this size is the
        /// stride of one record.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1081344);

        /// <summary>
        /// Fills a fresh record at emission time. delta is the share of the frame still left after
        /// this particle's emission, from 0 to 1, and it places the emit point between the
        /// context's current and previous position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1081344* particle, float delta)
        {
            Vector2D position, emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            // 1 − 2r turns a draw r into a factor between −1 and 1. For example, r = 0.25 gives
            // 0.5, so LifeTime 2 with LifeTimeVariance 0.4 becomes 2.2.
            float varianceFactor = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * varianceFactor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterContextPositionDelta = new Vector2D();
            // EmitPosition = Position + (PrevPosition − Position) × delta, so delta 1 gives the
            // previous position and 0 the current one. With PrevPosition (0,0), Position (10,0)
            // and delta 0.25 it is (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterContextPositionDelta);
            Vector2D.Multiply(in emitterContextPositionDelta, delta, out emitterContextPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitterContextPositionDelta, out particle->EmitPosition);

            
            // The emitter function supplies the base offset. Random position variance and the
            // emitter's offset from origin are then added per axis before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            position.X = random.NextFloat();
            // (r × 2 − 1) spreads the offset evenly across ±PositionVariance on this axis.
            emitPosition.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitPosition.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part of the transform is applied, so the offset is rotated and scaled
            // but not moved; the per-emitter point lives in EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition is always EmitPosition plus the transformed offset, and StepParticle
            // recomputes it the same way.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // Start values come from keyframe 0 plus its variance, and NextKeyFrame later derives
            // the rates that carry them to keyframe 1.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * varianceFactor;


            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * varianceFactor;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s. The reciprocal turns
            // leftover emission time into the 0..1 frame fraction that InitParticle expects.
            float frameTimeInSeconds = frameTime * 0.001f;
            float frameTimeInSecondsReciprocal = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            // Pinning keeps the byte array in place while particles are addressed through a raw
            // pointer.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle1081344* particles = (Particle1081344*)buffer;

                // A one-element context on the stack carries the layer's total elapsed time into
                // StepParticle for this call only.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                // remove dead
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // ProcessLifeTime adds the frame time and returns true while the particle is
                    // still short of its target keyframe's start.
                    if(ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[particleIndex], frameTimeInSeconds);
                    }
                    else
                    {
                        // At the target keyframe, NextKeyFrame either aims the particle at the
                        // following keyframe or ends it. An ended particle is overwritten by the
                        // last live one, so particle order is not kept.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking back the frame time lets the retry add it again and test it
                            // against the new target, so one long frame can pass several
                            // keyframes.
                            particles[particleIndex].ElapsedTime -= frameTimeInSeconds;
                        }

                        // Stepping back re-examines this slot, which now holds either the moved-in
                        // particle, not yet aged this frame, or the same particle with its new
                        // target.
                        particleIndex--;
                    }
                }

                // create new
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit wraps to a large uint in this cast and is then capped
                // at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate acts as the seconds between two emissions, and a value of zero or
                // less stops all emission for the layer.
                if(emissionRate > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // A Duration of −1 lets the context emit for as long as it runs.
                        if (emitterEnvironment.Duration == -1.0f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The emit window is given as fractions of the context's LifeTime and
                            // is tested only when it differs from the full 0..1 range. For
                            // example, LifeTime 4 with 0.25..0.5 allows emission from 1 s to 2 s.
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

                            // EmitCount holds time left over from earlier frames. With 0.01
                            // carried, a 0.016 s frame and a rate of 0.01, two particles are made
                            // with frame fractions 1.0 and 0.375, and 0.006 is carried on.
                            float timeLeft = emitterContext.EmitCount + frameTimeInSeconds;
                            while (timeLeft >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeLeft -= emissionRate;
                                // The slot at ParticlesCount lies past the live range, so a
                                // particle that is not kept leaves its slot for the next attempt.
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

                            // When the limit stopped emission, whole pending intervals are dropped
                            // so they do not burst out in a later frame; 0.035 with a rate of 0.01
                            // keeps 0.005.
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

        protected unsafe bool ProcessLifeTime(Particle1081344* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime counts from the particle's birth, or from its last loopback restart.
            particle->ElapsedTime += timeInSeconds;

            // Returns true while the particle is short of the target keyframe's time: LifeTime 2
            // and StartTimePercent 0.5 give true until ElapsedTime reaches 1.0.
            bool result = particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
            
            return result;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
           
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1081344* particle, float timeInSeconds)
        {
            // The rates from NextKeyFrame are applied linearly; this particle type never moves, so
            // only colour and size change.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1081344* particle)
        {
            // At the last keyframe the particle ends unless loopback is on, there are at least two
            // keyframes and LifeTime is positive. A loop restarts the particle's clock at keyframe
            // 0.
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
            // Which values animate is decided by the flags of the keyframe being left, not the one
            // being reached.
            ParticlesFlags flags = keyframe0.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the time left until the next keyframe starts: LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 give 1 / 0.8 = 1.25.
            float deltaTimeReciprocal = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float varianceFactor;
            float value;


            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.G;
                // The rate reaches the varied target exactly at the keyframe. Going from 0.2
                // toward 1.0, it is 0.8 × 1.25 = 1.0 per second.
                particle->DeltaColorG = (value + keyframe1.ColorVariance.G * varianceFactor - particle->ColorG) * deltaTimeReciprocal;
            }
            else
            {
                // With the flag cleared, the value holds steady until the next keyframe.
                particle->DeltaColorG = 0.0f;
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

            return true;
        }
    }
}
