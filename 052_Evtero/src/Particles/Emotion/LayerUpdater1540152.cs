using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Advances one layer whose particles use the Particle1540104 layout, animating green, blue,
    /// alpha, width and rotation; its physics adds no acceleration, so particles move in straight
    /// lines at their emitted velocity.
    /// </summary>
    public class LayerUpdater1540152 : LayerUpdater
    {
        /// <summary>
        /// The layer's raw byte buffer is read as an array of this struct, so this size must match
        /// the struct that Update casts the buffer to.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1540104);

        /// <summary>
        /// Fills a freshly claimed slot. The order of NextFloat calls is fixed, so reordering or
        /// adding draws changes every later value produced from the same seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1540104* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // *** Generated code start ... Do not touch.
            /*DEFINE RANDOM float */
            /*UPDATE RANDOM float */
            float __random_float__value__;
            // Maps NextFloat into a symmetric spread of -1 to 1 around the base value, assuming
            // NextFloat returns a value from 0 to 1. For example, LifeTime 2 with variance 0.5
            // gives a lifetime between 1.5 and 2.5.
            __random_float__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EMIT LifeTime float */
            /*UPDATE EMIT LifeTime float */
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * __random_float__value__;

            /*DEFINE KEYFRAMEINDEX */
            /*UPDATE KEYFRAMEINDEX */
            (*particle).KeyFrameIndex = 0;

            /*DEFINE ELAPSEDTIME */
            /*UPDATE ELAPSEDTIME */
            (*particle).ElapsedTime = 0.0f;

            /*DEFINE CUSTOM */
            /*UPDATE CUSTOM */
            Vector2D displacement = default;
            // Places the particle back along the emitter's path for the part of the frame it was
            // born in. With delta 0.25, Position (10,0) and PrevPosition (0,0), the particle
            // starts at 10 + (0-10)*0.25 = 7.5.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out displacement);
            Vector2D.Multiply(in displacement, delta, out displacement);
            Vector2D.Add(in emitterContext.Position, in displacement, out (*particle).EmitPosition);

            /*DEFINE EMIT Direction/Position Vector2D localPosition */
            /*UPDATE EMIT Direction/Position Vector2D localPosition */
            Vector2D localPosition;
            // The emitter shape provides an untransformed offset. Prepare must have run this frame
            // before Emit is called.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out localPosition);

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            float __random_variance__value__;
            // Here the draw is a plain 0 to 1 value and is remapped to -1 to 1 on the next line,
            // unlike the other variance draws.
            __random_variance__value__ = random.NextFloat();

            /*DEFINE EVAL localPosition.X */
            /*UPDATE EVAL localPosition.X */
            localPosition.X += (__random_variance__value__ * 2 - 1) * emitter.PositionVariance.X;

            /*DEFINE EVAL localPosition.X 2 */
            /*UPDATE EVAL localPosition.X 2 */
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = random.NextFloat();

            /*DEFINE EVAL localPosition.Y */
            /*UPDATE EVAL localPosition.Y */
            localPosition.Y += (__random_variance__value__ * 2 - 1) * emitter.PositionVariance.Y;

            /*DEFINE EVAL localPosition.Y 2 */
            /*UPDATE EVAL localPosition.Y 2 */
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            /*DEFINE EVAL (*particle).Position.X */
            /*UPDATE EVAL (*particle).Position.X */
            (*particle).Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;

            /*DEFINE EVAL (*particle).Position.Y */
            /*UPDATE EVAL (*particle).Position.Y */
            (*particle).Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            /*DEFINE CONDITIONAL EVAL (*particle).RenderPosition.X flags:0x6 */
            /*UPDATE CONDITIONAL EVAL (*particle).RenderPosition.X flags:0x6 */
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;

            /*DEFINE CONDITIONAL EVAL (*particle).RenderPosition.Y flags:0x56 */
            /*UPDATE CONDITIONAL EVAL (*particle).RenderPosition.Y flags:0x56 */
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EMIT Angle float cosine sine */
            /*UPDATE EMIT Angle float cosine sine */
            float cosine, sine;
            // The angle is given in degrees. The resulting unit vector goes through the same
            // transform as the position, so rotation and scale apply to the direction too, and
            // speed is applied afterwards.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * __random_variance__value__), out cosine, out sine);

            /*DEFINE EVAL localPosition.X 3 */
            /*UPDATE EVAL localPosition.X 3 */
            localPosition.X = cosine;

            /*DEFINE EVAL localPosition.Y 2 */
            /*UPDATE EVAL localPosition.Y 2 */
            localPosition.Y = sine;

            /*DEFINE EVAL (*particle).Direction.X */
            /*UPDATE EVAL (*particle).Direction.X */
            (*particle).Direction.X = transform.A * localPosition.X + transform.B * localPosition.Y;

            /*DEFINE EVAL (*particle).Direction.Y */
            /*UPDATE EVAL (*particle).Direction.Y */
            (*particle).Direction.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EMIT Speed float */
            /*UPDATE EMIT Speed float */
            float emitSpeed;
            // The speed may become zero or negative if the variance exceeds the base speed; a
            // negative speed reverses the direction.
            emitSpeed = emitter.Speed + emitter.SpeedVariance * __random_variance__value__;

            /*DEFINE EVAL (*particle).Direction.X 2 */
            /*UPDATE EVAL (*particle).Direction.X 2 */
            (*particle).Direction.X *= emitSpeed;

            /*DEFINE EVAL (*particle).Direction.Y 2 */
            /*UPDATE EVAL (*particle).Direction.Y 2 */
            (*particle).Direction.Y *= emitSpeed;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).ColorG */
            /*UPDATE EVAL (*particle).ColorG */
            (*particle).ColorG = layer.KeyFrames[0].Color.G;

            /*DEFINE EVAL (*particle).ColorG 2 */
            /*UPDATE EVAL (*particle).ColorG 2 */
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * __random_variance__value__;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).ColorB */
            /*UPDATE EVAL (*particle).ColorB */
            (*particle).ColorB = layer.KeyFrames[0].Color.B;

            /*DEFINE EVAL (*particle).ColorB 2 */
            /*UPDATE EVAL (*particle).ColorB 2 */
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * __random_variance__value__;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).ColorA */
            /*UPDATE EVAL (*particle).ColorA */
            (*particle).ColorA = layer.KeyFrames[0].Color.A;

            /*DEFINE EVAL (*particle).ColorA 2 */
            /*UPDATE EVAL (*particle).ColorA 2 */
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * __random_variance__value__;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).SizeX */
            /*UPDATE EVAL (*particle).SizeX */
            (*particle).SizeX = layer.KeyFrames[0].Size.X;

            /*DEFINE EVAL (*particle).SizeX 2 */
            /*UPDATE EVAL (*particle).SizeX 2 */
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * __random_variance__value__;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).Rotate */
            /*UPDATE EVAL (*particle).Rotate */
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * __random_variance__value__;
            // *** Generated code end ...
        }

        /// <summary>
        /// frameTime is in milliseconds. A zero frameTime makes invDeltaTime infinite, which turns
        /// the interpolation delta into NaN or infinity for any particle that is spawned.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, a frameTime of 16 gives a deltaTime of 0.016 seconds.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1f / deltaTime;
            layer.ElapsedTime += deltaTime;
            // The buffer is pinned for the whole update because particles are addressed through
            // raw pointers.
            fixed(byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle1540104*)particlesPtr;

                // Encapsulate physics into a per-frame batch algorithm
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Dead particles are removed by moving the last live particle into their slot, so
                // the order of particles is not preserved.
                for (int iterator = 0; iterator < layer.ParticlesCount; iterator++)
                {
                    // A false result means the particle has passed its current keyframe's start
                    // time. The slot is then advanced and processed again without more time being
                    // added.
                    if (ProcessLifeTime(&particles[iterator], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[iterator], deltaTime);
                    }
                    else
                    {
                        // Without looping, a particle on its final keyframe returns false here and
                        // is removed from the array.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[iterator]))
                        {
                            layer.ParticlesCount--;
                            particles[iterator] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[iterator].ElapsedTime -= deltaTime;
                        }
                        // Re-running the same index processes either the particle that was swapped
                        // in or the same particle with its new keyframe deltas. With a lifetime of
                        // zero this could keep repeating on the same slot, because ProcessLifeTime
                        // would keep failing.
                        iterator--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // The cap is the smaller of the configured limit and the buffer capacity, so
                // writing at index ParticlesCount never goes past the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate works as the number of seconds between spawns, not particles per
                // second: it is subtracted from the accumulated time once for each particle.
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int iterator = 0; iterator < layer.EmittersCount; iterator++)
                    {
                        ref EmitterContext emitter = ref emitters[iterator];
                        float particleDelta;

                        // Each emitter keeps its own clock. A Duration of -1 means the emitter
                        // emits without any time limit.
                        float deltaDelay = (emitter.ElapsedTime += deltaTime);
                        // A context that failed its probability roll never emits over time.
                        if (deltaDelay < 0) continue;

                        // Do we need to emit new particles?
                        if (emitterEnvironment.Duration == -1f || deltaDelay <= emitterEnvironment.Duration)
                        {
                            // At what point in the life of all particles can we start/stop emitting them?
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitAt = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitAt = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;

                                // The emit window is a fraction of the emitter's own LifeTime.
                                // With LifeTime 4, a start of 0.25 and an end of 0.5, emission
                                // happens only between 1 and 2 seconds. Skipping here also leaves
                                // EmitCount unchanged.
                                if (emitter.ElapsedTime < startEmitAt || emitter.ElapsedTime > endEmitAt) continue;
                            }

                            // Time left over from the previous frame is carried into this one, so
                            // fractional spawns are not lost. With a rate of 0.1, a carry of 0.05
                            // and a deltaTime of 0.16, the loop emits two particles and leaves
                            // 0.01.
                            particleDelta = emitter.EmitCount + deltaTime;
                            while (particleDelta >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                particleDelta -= emitRate;
                                // The remaining time divided by the frame time gives a fraction of
                                // the frame, which is used to place the particle along the
                                // emitter's path.
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], particleDelta * invDeltaTime);

                                // Sets up the interpolation from keyframe 0 to keyframe 1. The
                                // keyframe array must therefore hold at least two entries.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The particle is aged by the part of the frame it has existed. If
                                // that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, particleDelta);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], particleDelta);

                                    layer.ParticlesCount++;
                                }
                            }
                            // When the spawn loop stopped because of the particle limit, the
                            // remainder is reduced with modulo so the backlog does not build into
                            // a burst once space frees up.
                            if (particleDelta >= emitRate)
                            {
                                particleDelta %= emitRate;
                            }
                            emitter.EmitCount = particleDelta;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start time of its
        /// target keyframe. StartTimePercent is a fraction of the particle's lifetime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1540104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 2
              Flags: 2 */
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
            // *** Generated code end ...
        }

        /// <summary>
        /// This layer uses no physics parameters, so the context's only value is the ElapsedTime
        /// set by the caller.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Integrates one step explicitly: the per-second deltas set by NextKeyFrame are multiplied
        /// by the elapsed time. Velocity is updated before position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1540104* particle, float timeInSeconds)
        {
            // *** Generated code start ... Do not touch.

            /*DEFINE EVAL (*particle).ColorG 3 */
            /*UPDATE EVAL (*particle).ColorG 3 */
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;

            /*DEFINE EVAL (*particle).ColorB 3 */
            /*UPDATE EVAL (*particle).ColorB 3 */
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;

            /*DEFINE EVAL (*particle).ColorA 3 */
            /*UPDATE EVAL (*particle).ColorA 3 */
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            /*DEFINE EVAL (*particle).SizeX 3 */
            /*UPDATE EVAL (*particle).SizeX 3 */
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            /*DEFINE EVAL (*particle).RenderSizeX */
            /*UPDATE EVAL (*particle).RenderSizeX */
            (*particle).RenderSizeX = (*particle).SizeX;

            /*DEFINE EVAL (*particle).Rotate 2 */
            /*UPDATE EVAL (*particle).Rotate 2 */
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            /*DEFINE CUSTOM
              Flags: 4 */
            Vector2D systemAcceleration = Vector2D.Zero;

            /*DEFINE EVAL (*particle).Direction.X 3 */
            /*UPDATE EVAL (*particle).Direction.X 3 */
            (*particle).Direction.X += systemAcceleration.X * timeInSeconds;

            /*DEFINE EVAL (*particle).Direction.Y 3 */
            /*UPDATE EVAL (*particle).Direction.Y 3 */
            (*particle).Direction.Y += systemAcceleration.Y * timeInSeconds;

            /*DEFINE EVAL (*particle).Position.X 2 */
            /*UPDATE EVAL (*particle).Position.X 2 */
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;

            /*DEFINE EVAL (*particle).Position.Y 2 */
            /*UPDATE EVAL (*particle).Position.Y 2 */
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            /*DEFINE CONDITIONAL EVAL (*particle).RenderPosition.X 2 flags:0x6 */
            /*UPDATE CONDITIONAL EVAL (*particle).RenderPosition.X 2 flags:0x6 */
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;

            /*DEFINE CONDITIONAL EVAL (*particle).RenderPosition.Y 2 flags:0x56 */
            /*UPDATE CONDITIONAL EVAL (*particle).RenderPosition.Y 2 flags:0x56 */
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // *** Generated code end ...
        }

        /// <summary>
        /// Moves the particle to its next keyframe segment and recalculates its per-second deltas.
        /// It returns false only when the particle is on the last keyframe and looping is off.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1540104* particle)
        {
            // Have we reached the end of the life of this particle?
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping resets the particle's elapsed time but keeps its lifetime and current
                // values, so the next segment interpolates from wherever the particle ended up.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) return false;
                // Otherwise, bounce particle back to start of the animation cycle
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 3
              Flags: 1 */
            ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the segment's starting keyframe decide which properties change during
            // the segment.
            ParticlesFlags flags = current.UpdateFlags;
            // Find out what the next keyFrame is
            (*particle).KeyFrameIndex++;

            // Interpolate between current and next frames
            /*DEFINE RANDOM varianceInner float */
            /*UPDATE RANDOM varianceInner float */
            float __random_varianceInner__value__;
            
            /*DEFINE INNER */
            /*UPDATE INNER */
            float timeMultiplier;
            ref KeyFrame2 next = ref keyframes[(*particle).KeyFrameIndex];
            // This is the inverse of the time remaining until the next keyframe. If the particle
            // is already at or past that time, the result is infinite or negative. For example,
            // with a lifetime of 2, a start of 0.5 and 0.2 seconds elapsed, the multiplier is
            // 1/0.8 = 1.25.
            timeMultiplier = 1f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // Interpolate each defined "update flag" variant parameter
            /*DEFINE CONDITIONAL CUSTOM flags:0x3 */
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                // Each flagged property draws its own random value. Properties whose flag is not
                // set draw nothing, so the flags affect how later values come out of the random
                // sequence.
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL target float */
                /*UPDATE EVAL target float */
                float target;
                target = next.Color.G;

                /*DEFINE EVAL (*particle).DeltaColorG */
                /*UPDATE EVAL (*particle).DeltaColorG */
                (*particle).DeltaColorG = (target + next.ColorVariance.G * __random_varianceInner__value__ - (*particle).ColorG) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL ELSE flags:0x3 */
            else
            {
                /*DEFINE EVAL (*particle).DeltaColorG 2 */
                /*UPDATE EVAL (*particle).DeltaColorG 2 */
                (*particle).DeltaColorG = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x3 */

            /*DEFINE CONDITIONAL CUSTOM flags:0x5 */
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL target float */
                /*UPDATE EVAL target float */
                float target;
                target = next.Color.B;

                /*DEFINE EVAL (*particle).DeltaColorB */
                /*UPDATE EVAL (*particle).DeltaColorB */
                (*particle).DeltaColorB = (target + next.ColorVariance.B * __random_varianceInner__value__ - (*particle).ColorB) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL ELSE flags:0x5 */
            else
            {
                /*DEFINE EVAL (*particle).DeltaColorB 3 */
                /*UPDATE EVAL (*particle).DeltaColorB 3 */
                (*particle).DeltaColorB = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x5 */

            /*DEFINE CONDITIONAL CUSTOM flags:0x9 */
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL target float */
                /*UPDATE EVAL target float */
                float target;
                target = next.Color.A;

                /*DEFINE EVAL (*particle).DeltaColorA */
                /*UPDATE EVAL (*particle).DeltaColorA */
                (*particle).DeltaColorA = (target + next.ColorVariance.A * __random_varianceInner__value__ - (*particle).ColorA) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL ELSE flags:0x9 */
            else
            {
                /*DEFINE EVAL (*particle).DeltaColorA 4 */
                /*UPDATE EVAL (*particle).DeltaColorA 4 */
                (*particle).DeltaColorA = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x9 */

            /*DEFINE CONDITIONAL CUSTOM flags:0x11 */
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL (*particle).DeltaSizeX */
                /*UPDATE EVAL (*particle).DeltaSizeX */
                (*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * __random_varianceInner__value__ - (*particle).SizeX) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL CUSTOM else flags:0x11 */
            else
            { /*DEFINE EVAL (*particle).DeltaSizeX 2 */
                /*UPDATE EVAL (*particle).DeltaSizeX 2 */
                (*particle).DeltaSizeX = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x11 */

            /*DEFINE CONDITIONAL CUSTOM flags:0x21 */
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL (*particle).DeltaRotate */
                /*UPDATE EVAL (*particle).DeltaRotate */
                (*particle).DeltaRotate = (next.Rotate + next.RotateVariance * __random_varianceInner__value__ - (*particle).Rotate) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL CUSTOM else flags:0x21 */
            else
            { 
                /*DEFINE EVAL (*particle).DeltaRotate 2 */
                /*UPDATE EVAL (*particle).DeltaRotate 2 */
                (*particle).DeltaRotate = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x21 */

            // *** Generated code end ...
            return true;
        }

    }
}
