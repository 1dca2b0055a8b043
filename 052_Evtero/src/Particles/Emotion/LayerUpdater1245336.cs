/*
 * Advances one particle layer by a frame and emits new particles into it, for records whose B and
 * A color and SizeX change between key frames. Update first ages every live particle: it calls
 * NextKeyFrame when the particle reaches its target key frame and removes the particle when
 * NextKeyFrame reports the end. It then lets each emitter context spend its banked time on new
 * particles. InitParticle seeds a record, NextKeyFrame turns the gap to the next key frame into
 * per-second deltas, and StepParticle applies those deltas and scaled gravity.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1245336 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record of the type that Update reads layer.ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1245192);

        /// <summary>
        /// Fills a fresh record in place. delta is the fraction of the frame left after the
        /// particle's spawn moment. Key frame index and elapsed time start at zero, so the caller
        /// must call NextKeyFrame next to set the first interpolation deltas.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1245192* particle, float delta)
        {
            Vector2D vector;
            Vector2D localPosition;

            ref Emitter emitter = ref layer.Emitter;

            // Turns a NextFloat sample into a signed factor. A sample in [0, 1) gives a value in
            // (-1, 1], so each variance spreads its base value to both sides.
            float rnd = 1 - (random.NextFloat() * 2);

            // For example, LifeTime 2, LifeTimeVariance 0.5 and rnd -0.4 give a lifetime of 1.8
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D tmp2 = new Vector2D();

            // EmitPosition = Position + (PrevPosition - Position) * delta, a blend back toward
            // where the context was. With delta 0.25 the particle starts a quarter of the way
            // toward PrevPosition, so particles spawned earlier in the frame trail a moving
            // emitter.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp2);
            Vector2D.Multiply(in tmp2, delta, out tmp2);
            Vector2D.Add(in emitterContext.Position, in tmp2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out localPosition);

            vector.X = random.NextFloat();

            localPosition.X += ((vector.X * 2) - 1) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();

            localPosition.Y += ((vector.Y * 2) - 1) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, so Position is an offset that has been
            // rotated or scaled. The translation comes from EmitPosition when RenderPosition is
            // formed.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1 - (random.NextFloat() * 2);

            // Direction is the transformed unit vector at Angle ± AngleVariance degrees. This
            // updater applies no speed factor, so only transform sets its length.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float worldA, out float worldB);

            particle->Direction.X = transform.A * worldA + transform.B * worldB;
            particle->Direction.Y = transform.C * worldA + transform.D * worldB;

            rnd = 1 - (random.NextFloat() * 2);

            // Starting values come from key frame 0 plus variance. Their rates of change stay
            // unset until NextKeyFrame computes them.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
        }

        /// <summary>
        /// Aging runs before emission, so a particle spawned this frame is aged only by its own
        /// leftover time and not by the whole frame.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 becomes 0.016 seconds.
            float timeInSeconds = frameTime * 0.001f;
            float perTimeInSecond = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle1245192* particles = (Particle1245192*)particlesDataPtr;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // A removal copies the last record over slot i and shrinks the count. Stepping i
                // back makes the loop revisit the slot, so the moved record is still processed.
                // The order of records is not kept.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The revisit runs ProcessLifeTime again, which adds the frame time a
                            // second time. Taking it off here means the particle ages once this
                            // frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity because ParticlesCount is used as the write
                // index for new records.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; ++e)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];

                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        float emitCount;

                        // A Duration of -1 means no time limit. Otherwise the context stops
                        // emitting once its elapsed time passes Duration.
                        if (environment.Duration != -1)
                        {
                            if (elapsedTime > environment.Duration)
                            {
                                continue;
                            }
                        }

                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float aboveTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float underTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < aboveTime || emitterContext.ElapsedTime > underTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount banks time, and each emissionRate seconds of banked time
                        // yields one particle. For example, 0.004 banked plus a 0.016 frame at
                        // rate 0.01 gives 0.02, which is enough for two particles.
                        emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // In that example the first particle leaves 0.01, so delta is 0.01 /
                            // 0.016 = 0.625. The second leaves 0, and delta 0 places it at the
                            // current position.
                            float delta = emitCount * perTimeInSecond;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], delta);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The loop advances through key frames that the leftover time has
                            // passed, checking again with zero added time. If NextKeyFrame runs
                            // out, the slot is not counted and the next spawn reuses it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // This is reached only when the particle limit ended the loop. The modulo
                        // drops whole intervals so the backlog does not burst out later; for
                        // example, 0.035 at rate 0.01 keeps 0.005.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        // A context skipped by any continue above keeps its previous EmitCount.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before its target key frame's
        /// start. For example, LifeTime 2 and StartTimePercent 0.5 stay true until ElapsedTime
        /// reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1245192* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies gravity by scale once per frame into the context that StepParticle reads for
        /// every particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Gravity changes Direction before Direction moves Position, so a velocity change takes
        /// effect in the same step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1245192* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D force = Vector2D.Zero;

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Reads the flags of the key frame being left and advances KeyFrameIndex. It then gives
        /// each flagged value a delta that reaches its target at the new key frame's start time.
        /// Unflagged values hold still. At the last key frame it either loops back to key frame 0
        /// or returns false.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1245192* particle)
        {
            // Check the last KeyFrame.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs a second key frame to interpolate toward and a positive lifetime,
                // because key frame times are fractions of the lifetime.
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            // The next key frame.
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the inverse of the seconds left until the target key frame. For example,
            // StartTimePercent 0.5, LifeTime 2 and ElapsedTime 0.2 leave 0.8 seconds, so ColorA
            // going from 1 to 0 gets a delta of -1.25 per second.
            float toTimeScale = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd, nextValue;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.B;
                particle->DeltaColorB = (nextValue + nextKeyframe.ColorVariance.B * rnd - particle->ColorB) * toTimeScale;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.A;
                particle->DeltaColorA = (nextValue + nextKeyframe.ColorVariance.A * rnd - particle->ColorA) * toTimeScale;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rnd - particle->SizeX) * toTimeScale;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
