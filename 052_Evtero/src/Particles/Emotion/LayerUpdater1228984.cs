using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Advances one layer whose particles use the Particle1228808 layout, animating red, green,
    /// alpha and width, with gravity scaled by the layer scale.
    /// </summary>
    public class LayerUpdater1228984 : LayerUpdater
    {
        /// <summary>
        /// The particle buffer is cast to this struct, so this size must match that struct.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1228808);

        /// <summary>
        /// Fills a freshly claimed slot. The order of random draws must stay the same so that the
        /// same seed reproduces the same output.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1228808* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // *** Generated code start ... Do not touch.
            /*DEFINE RANDOM float */
            /*UPDATE RANDOM float */
            float __random_float__value__;
            // Maps NextFloat into the range -1 to 1, so the lifetime spreads evenly on both sides
            // of the base value.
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
            // Places the spawn back toward PrevPosition by the fraction of the frame left over.
            // With delta 0.5, Position (4,4) and PrevPosition (0,0), the particle starts at (2,2).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out displacement);
            Vector2D.Multiply(in displacement, delta, out displacement);
            Vector2D.Add(in emitterContext.Position, in displacement, out (*particle).EmitPosition);

            /*DEFINE EMIT Direction/Position Vector2D localPosition */
            /*UPDATE EMIT Direction/Position Vector2D localPosition */
            Vector2D localPosition;
            // Emit relies on Prepare having been called earlier in Update.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out localPosition);

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            float __random_variance__value__;
            // A 0 to 1 draw that the next line stretches to -1 to 1.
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
            // The angle is in degrees. The direction is transformed like the position and then
            // scaled by speed.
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
            // Variance larger than the base speed can flip the direction.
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

            /*DEFINE EVAL (*particle).ColorR */
            /*UPDATE EVAL (*particle).ColorR */
            (*particle).ColorR = layer.KeyFrames[0].Color.R;

            /*DEFINE EVAL (*particle).ColorR 2 */
            /*UPDATE EVAL (*particle).ColorR 2 */
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * __random_variance__value__;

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
            // *** Generated code end ...
        }

        /// <summary>
        /// frameTime is in milliseconds. A value of zero gives an infinite invDeltaTime.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, a frameTime of 33 gives 0.033 seconds.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1f / deltaTime;
            layer.ElapsedTime += deltaTime;
            // Kept pinned because all particle access goes through raw pointers.
            fixed(byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle1228808*)particlesPtr;

                // Encapsulate physics into a per-frame batch algorithm
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled once per frame into the context before any particle is
                // stepped.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Dead particles are removed by moving the last particle into their slot, so the
                // order is not kept.
                for (int iterator = 0; iterator < layer.ParticlesCount; iterator++)
                {
                    if (ProcessLifeTime(&particles[iterator], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[iterator], deltaTime);
                    }
                    else
                    {
                        // Returns false on the last keyframe when looping is off. The particle is
                        // then removed and the loop repeats this index.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[iterator]))
                        {
                            layer.ParticlesCount--;
                            particles[iterator] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[iterator].ElapsedTime -= deltaTime;
                        }
                        // Re-running the same index handles either the swapped-in particle or the
                        // same particle on its new segment.
                        iterator--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Limited to the buffer capacity, so the spawn slot at ParticlesCount always
                // exists.
                if (particleLimit > layer.Capacity) particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // This is the interval in seconds between spawns; a value of zero or less turns
                // emission off.
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int iterator = 0; iterator < layer.EmittersCount; iterator++)
                    {
                        ref EmitterContext emitter = ref emitters[iterator];
                        float particleDelta;

                        // A Duration of -1 means the emitter never stops over time.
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

                                // The window is measured against the emitter's own LifeTime. For
                                // example, LifeTime 10 and fractions 0.1 to 0.3 allow emission
                                // only between 1 and 3 seconds.
                                if (emitter.ElapsedTime < startEmitAt || emitter.ElapsedTime > endEmitAt) continue;
                            }

                            // Leftover time is carried over. With a rate of 0.05, a carry of 0 and
                            // a deltaTime of 0.12, two particles are spawned and 0.02 is left.
                            particleDelta = emitter.EmitCount + deltaTime;
                            while (particleDelta >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                particleDelta -= emitRate;
                                // The leftover time divided by the frame time is the fraction used
                                // to place the particle back along the emitter's movement.
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], particleDelta * invDeltaTime);

                                // Starts the first segment, which needs keyframes 0 and 1 to
                                // exist.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, particleDelta);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], particleDelta);

                                    layer.ParticlesCount++;
                                }
                            }
                            // When the particle limit blocks spawning, the remainder is reduced to
                            // less than one interval.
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
        /// StartTimePercent is scaled by this particle's randomized lifetime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1228808* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 2
              Flags: 2 */
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
            // *** Generated code end ...
        }

        /// <summary>
        /// Gravity is multiplied component-wise by scale, so a layer shown at half size falls at
        /// half the acceleration.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // *** Generated code start ... Do not touch.
            /*DEFINE EVAL (*context).Gravity 2 */
            /*UPDATE EVAL (*context).Gravity 2 */
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            // *** Generated code end ...
        }

        /// <summary>
        /// Explicit integration: gravity changes velocity first, and the new velocity then moves
        /// the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1228808* particle, float timeInSeconds)
        {
            // *** Generated code start ... Do not touch.

            /*DEFINE EVAL (*particle).ColorR 3 */
            /*UPDATE EVAL (*particle).ColorR 3 */
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;

            /*DEFINE EVAL (*particle).ColorG 3 */
            /*UPDATE EVAL (*particle).ColorG 3 */
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;

            /*DEFINE EVAL (*particle).ColorA 3 */
            /*UPDATE EVAL (*particle).ColorA 3 */
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            /*DEFINE EVAL (*particle).SizeX 3 */
            /*UPDATE EVAL (*particle).SizeX 3 */
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            /*DEFINE EVAL (*particle).RenderSizeX */
            /*UPDATE EVAL (*particle).RenderSizeX */
            (*particle).RenderSizeX = (*particle).SizeX;

            /*DEFINE CUSTOM
              Flags: 4 */
            Vector2D systemAcceleration = Vector2D.Zero;

            /*DEFINE EVAL systemAcceleration.X + (*context).Gravity.X flags:0x4 */
            /*UPDATE EVAL systemAcceleration.X + (*context).Gravity.X flags:0x4 */
            systemAcceleration.X += (*context).Gravity.X;

            /*DEFINE EVAL systemAcceleration.Y + (*context).Gravity.Y flags:0x4 */
            /*UPDATE EVAL systemAcceleration.Y + (*context).Gravity.Y flags:0x4 */
            systemAcceleration.Y += (*context).Gravity.Y;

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

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1228808* particle)
        {
            // Have we reached the end of the life of this particle?
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) return false;
                // Otherwise, bounce particle back to start of the animation cycle
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 3
              Flags: 1 */
            ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
            // The current keyframe's flags choose which properties are interpolated toward the
            // next keyframe.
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
            // The inverse of the seconds left until the next keyframe. For example, a lifetime of
            // 3, a start of 0.5 and 1 second elapsed give 1/0.5 = 2. Zero or negative time left
            // gives infinite or negative deltas.
            timeMultiplier = 1f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // Interpolate each defined "update flag" variant parameter
            /*DEFINE CONDITIONAL CUSTOM flags:0x3 */
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // The draw happens only when the flag is set, so changing flags shifts every later
                // random value.
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL target float */
                /*UPDATE EVAL target float */
                float target;
                target = next.Color.R;

                /*DEFINE EVAL (*particle).DeltaColorR */
                /*UPDATE EVAL (*particle).DeltaColorR */
                (*particle).DeltaColorR = (target + next.ColorVariance.R * __random_varianceInner__value__ - (*particle).ColorR) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL ELSE flags:0x3 */
            else
            {
                /*DEFINE EVAL (*particle).DeltaColorR 2 */
                /*UPDATE EVAL (*particle).DeltaColorR 2 */
                (*particle).DeltaColorR = 0;
            }

            /*DEFINE END CONDITIONAL flags:0x3 */

            /*DEFINE CONDITIONAL CUSTOM flags:0x5 */
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                __random_varianceInner__value__ = 1 - random.NextFloat() * 2;

                /*DEFINE EVAL target float */
                /*UPDATE EVAL target float */
                float target;
                target = next.Color.G;

                /*DEFINE EVAL (*particle).DeltaColorG */
                /*UPDATE EVAL (*particle).DeltaColorG */
                (*particle).DeltaColorG = (target + next.ColorVariance.G * __random_varianceInner__value__ - (*particle).ColorG) * timeMultiplier;
            }
            /*DEFINE CONDITIONAL ELSE flags:0x5 */
            else
            {
                /*DEFINE EVAL (*particle).DeltaColorG 3 */
                /*UPDATE EVAL (*particle).DeltaColorG 3 */
                (*particle).DeltaColorG = 0;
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

            // *** Generated code end ...
            return true;
        }

    }
}
