/*
 * Advances one emotion particle layer by one frame, for a particle type that travels in a straight
 * line while animating all four colour channels, X size and an animation frame. Update treats the
 * pinned ParticlesData bytes as Particle5488648 records. It first advances or retires existing
 * particles, then lets each emitter context turn its saved time into new particles. InitParticle
 * seeds values from the emitter and keyframe 0. NextKeyFrame derives the per-second rates that
 * reach the following keyframe on time, and StepParticle integrates those rates along with
 * position. The shared XorshiftRandom is consumed in a fixed order, so the same seed reproduces
 * the same particles.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5488664 : LayerUpdater
    {
        /// <summary>
        /// The record size of Particle5488648 is the stride Update assumes when it casts the layer
        /// buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488648);

        /// <summary>
        /// Writes every field of a newly emitted particle. delta, from 0 to 1, is how much of the
        /// frame remained after the emission moment and places the spawn point along the emitter's
        /// movement this frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488648* particle, float delta)
        {
            Vector2D position, emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            // 1 − 2r yields a factor from −1 to 1; r = 0 gives 1, so the full variance is added.
            float varianceFactor = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * varianceFactor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitterContextPositionDelta = new Vector2D();
            // The emit point is Position + (PrevPosition − Position) × delta. With PrevPosition
            // (2,2), Position (6,2) and delta 0.75 it is (3,2).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterContextPositionDelta);
            Vector2D.Multiply(in emitterContextPositionDelta, delta, out emitterContextPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitterContextPositionDelta, out particle->EmitPosition);

            
            // The shape offset from the emitter function gets ±PositionVariance per axis and the
            // emitter's position relative to origin before it is transformed.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            position.X = random.NextFloat();
            emitPosition.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitPosition.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2×2 matrix rotates and scales the offset only, while EmitPosition holds where on
            // the emitter path it started.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            varianceFactor = 1.0f - random.NextFloat() * 2.0f;

            // The angle in degrees, plus variance, becomes a unit vector through CosSin; 0° gives
            // (1, 0).
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * varianceFactor), out float angleX, out float angleY);

            // Direction is transformed like the offset, so rotating or scaling the layer also
            // turns and scales the velocity.
            particle->Direction.X = transform.A * angleX + transform.B * angleY;
            particle->Direction.Y = transform.C * angleX + transform.D * angleY;

            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // Red, green, blue and alpha each start at keyframe 0's colour plus an independent
            // variance draw.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * varianceFactor;


            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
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
            // The frame value starts from keyframe 0 and its frame variance.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * varianceFactor;

            
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            // This emitter-based speed lasts only until the first NextKeyFrame call.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varianceFactor;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds, so 10 ms is 0.01 s with a reciprocal of 100.
            float frameTimeInSeconds = frameTime * 0.001f;
            float frameTimeInSecondsReciprocal = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            // Pinning lets the managed byte array be walked as typed particle records without it
            // moving.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle5488648* particles = (Particle5488648*)buffer;

                // A stack-allocated context passes the layer's total elapsed time to StepParticle
                // and is discarded on return.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                // remove dead
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // A particle that has not yet reached its target keyframe's start time is
                    // advanced by the whole frame.
                    if(ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[particleIndex], frameTimeInSeconds);
                    }
                    else
                    {
                        // When NextKeyFrame reports the end, the last live record overwrites this
                        // slot and the count drops by one.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is subtracted here because the re-check adds it again
                            // while measuring against the next keyframe.
                            particles[particleIndex].ElapsedTime -= frameTimeInSeconds;
                        }

                        // The same index is examined again with either the particle moved into it
                        // or this particle aiming at a later keyframe.
                        particleIndex--;
                    }
                }

                // create new
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative limit becomes a large uint in this cast and ends up clamped to
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is the gap in seconds between consecutive particles; at zero or
                // below nothing is emitted.
                float emissionRate = emitterEnvironment.EmissionRate;
                if(emissionRate > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // The value −1 for Duration disables the emission cutoff.
                        if (emitterEnvironment.Duration == -1.0f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The emit window is checked only when it is narrower than 0..1 of the
                            // context's LifeTime; for example, LifeTime 10 with 0..0.3 emits
                            // during the first 3 s.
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

                            // Saved time plus the frame buys one particle per interval. For
                            // example, 0 saved, a 0.025 s frame and a rate of 0.01 give two
                            // particles with fractions 0.6 and 0.2, saving 0.005.
                            float timeLeft = emitterContext.EmitCount + frameTimeInSeconds;
                            while (timeLeft >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeLeft -= emissionRate;
                                // The new record sits just past the live range, and a particle
                                // that is not kept is overwritten by the next attempt.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], timeLeft * (frameTimeInSecondsReciprocal));

                                // remove 0 frame if it is inactive or empty
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Only particles still alive after their partial-frame step are
                                // kept. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeLeft);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[layer.ParticlesCount], timeLeft);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stopped the loop, full intervals are
                            // discarded so they are not emitted all at once later; 0.042 at 0.01
                            // leaves 0.002.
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

        protected unsafe bool ProcessLifeTime(Particle5488648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime runs from birth, or from zero again after a loopback.
            particle->ElapsedTime += timeInSeconds;

            // Returns true while the particle is short of the target keyframe: LifeTime 1 and
            // StartTimePercent 0.8 stay true until ElapsedTime reaches 0.8.
            bool result = particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
            
            return result;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
           
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488648* particle, float timeInSeconds)
        {
            // All colour and size values move linearly by rate × time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;

            particle->ColorG += particle->DeltaColorG * timeInSeconds;

            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // The animation frame runs at FrameSpeed units per second.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // The acceleration is zero, so Direction keeps its emitted value and motion is a
            // straight line at constant speed.
            Vector2D resultAcceleration = Vector2D.Zero;

            particle->Direction.X += resultAcceleration.X * timeInSeconds;
            particle->Direction.Y += resultAcceleration.Y * timeInSeconds;

            // The offset moves by Direction × time; (3, 0) over 0.1 s adds (0.3, 0).
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488648* particle)
        {
            // At the last keyframe, the particle ends unless loopback is enabled, there are two or
            // more keyframes and LifeTime is above zero. Looping restarts it at keyframe 0 with
            // ElapsedTime 0.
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
            // The flags come from the keyframe being left and choose which values change on the
            // way to the next one.
            ParticlesFlags flags = keyframe0.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the remaining segment time: LifeTime 1, StartTimePercent
            // 0.8 and ElapsedTime 0.3 give 1 / 0.5 = 2.
            float deltaTimeReciprocal = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float varianceFactor;
            float value;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.R;
                // Each flagged channel gets the rate that lands on its varied target exactly at
                // the keyframe: from 0 to 0.5 with a reciprocal of 2 it is 1.0 per second.
                particle->DeltaColorR = (value + keyframe1.ColorVariance.R * varianceFactor - particle->ColorR) * deltaTimeReciprocal;
            }
            else
            {
                // Without its flag, a channel stays constant through the segment.
                particle->DeltaColorR = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                varianceFactor = 1.0f - random.NextFloat() * 2.0f;
                value = keyframe1.Color.G;
                particle->DeltaColorG = (value + keyframe1.ColorVariance.G * varianceFactor - particle->ColorG) * deltaTimeReciprocal;
            }
            else
            {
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

            // The frame's variance factor is drawn before the flag test, so the frame branch
            // always consumes exactly one draw.
            varianceFactor = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed interpolates Frame to the varied target by
                // the next keyframe. Otherwise the speed is re-drawn from the emitter's settings.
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
