/*
 * Advances one layer's particles by a frame and emits new ones, for particles whose B and A color
 * channels, X size and rotation follow keyframes and whose velocity changes by a scaled Gravity
 * vector. Update ages each live particle with ProcessLifeTime. It steps a particle with
 * StepParticle while it is before its next keyframe, and otherwise calls NextKeyFrame to retarget
 * or end it. It then spawns particles per emitter context through InitParticle, spaced by
 * EmissionRate seconds. TransformPhysicsParameters fills a per-call context that StepParticle
 * reads for gravity.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1507480 : LayerUpdater
    {
        /// <summary>
        /// Record size for this updater; it must match the struct Update casts the byte buffer to.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1507336);

        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1507336* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            float value = 1.0f - random.NextFloat() * 2.0f;

            // LifeTime is jittered by up to LifeTimeVariance either way; keyframe start times are
            // shares of it.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D delta0;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta0);
            Vector2D.Multiply(in delta0, delta, out delta0);
            Vector2D.Add(in emitterContext.Position, in delta0, out particle->EmitPosition);

            // The emitter function gives a shape offset; position variance and the emitter's
            // offset from origin are added before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            float varianceN = random.NextFloat();
            position.X += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            varianceN = random.NextFloat();
            position.Y += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
        }

        /// <summary>
        /// Works in seconds: a 16 ms frame gives a step of 0.016 and delta 62.5.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float delta = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pins the byte array so particle pointers stay valid while records are edited in
            // place.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1507336* particles = (Particle1507336*)particlesPtr;

                // Scratch context for this call only: it holds the layer's elapsed time and the
                // gravity scaled for this frame.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Ends the particle by moving the last record into slot i; the i--
                            // below makes that record get its turn this frame.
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

                // Prepared once per frame, before any Emit call InitParticle makes.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // New particles never push ParticlesCount past the smaller of ParticleLimit and
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref readonly EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext currEmitterContext = ref emitters[i];

                        float emitterCurrElapsedTime = currEmitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterCurrElapsedTime < 0) continue;

                        // A Duration of -1 lets a context emit for as long as it runs; past
                        // Duration, emission stops and EmitCount is left as it was.
                        if (emitterEnvironment.Duration == -1.0f || emitterCurrElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is a share of the context's LifeTime, and the full 0..1
                            // window skips the test. Example: 0.2 to 0.5 with LifeTime 2 allows
                            // emission only from 0.4 s to 1.0 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float minEmitTime = emitterEnvironment.StartEmitTimePercent * currEmitterContext.LifeTime;
                                float maxEmitTime = emitterEnvironment.EndEmitTimePercent * currEmitterContext.LifeTime;
                                if (currEmitterContext.ElapsedTime < minEmitTime || currEmitterContext.ElapsedTime > maxEmitTime)
                                    continue;
                            }

                            float emitCount = currEmitterContext.EmitCount + timeInSeconds;
                            // Each pass spends one interval. Stops when the leftover is below one
                            // interval or the limit is reached.
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover is how long before frame end this particle was due,
                                // so it sets both its emit-point fraction and its first aging
                                // step.
                                InitParticle(random, layer, ref currEmitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
                                // Moves the new particle to keyframe 1 with rates from keyframe
                                // 0's values; the result is not checked here.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the limit cut the loop short; the surplus is dropped
                            // to under one interval.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            currEmitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the particle's age is below its target keyframe's start time; the age is
        /// advanced first.
        /// </summary>
        protected bool ProcessLifeTime(Particle1507336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the layer scale once per frame, so every particle this frame
        /// uses the same scaled value.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Integrates one step: animated values by their rates, then velocity, then position.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1507336* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D move = Vector2D.Zero;

            // Gravity is added to velocity before position moves, so it acts within the same step.
            // Example: Gravity.Y 100 and a 0.016 s step add 1.6 to Direction.Y each frame.
            move.X += context->Gravity.X;
            move.Y += context->Gravity.Y;
            
            particle->Direction.X += move.X * timeInSeconds;
            particle->Direction.Y += move.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // The on-screen position is the fixed emit point plus the moved offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the particle to the next keyframe, with rates that carry each flagged value to
        /// that keyframe's value plus fresh variance just as it starts. Returns false only when the
        /// particle should end.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1507336* particle)
        {
            // At the last key frame, the particle either ends or, with Loopback, restarts from
            // frame 0 with its age reset. Looping needs at least two key frames and a lifetime,
            // else it ends.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref readonly KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = currKeyFrame.UpdateFlags;

            // From here KeyFrameIndex names the keyframe being approached, which ProcessLifeTime
            // checks against.
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Rates are change divided by remaining time. Example: SizeX 10 to 30 with 0.5 s left
            // gives 40 per second.
            float delta = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float value, color;
            // Flags are read from the keyframe being left; a random draw is taken only when a flag
            // is set, and unset values get rate 0 and hold.
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.B;
                particle->DeltaColorB = ((color + nextKeyFrame.ColorVariance.B * value) - particle->ColorB) * delta;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.A;
                particle->DeltaColorA = ((color + nextKeyFrame.ColorVariance.A * value) - particle->ColorA) * delta;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * value) - particle->SizeX) * delta;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * value) - particle->Rotate) * delta;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
