using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Advances one layer whose particles use the Particle1278024 layout, animating green, blue,
    /// alpha and width, with radial and tangential acceleration measured from the emit point.
    /// </summary>
    public class LayerUpdater1278072 : LayerUpdater
    {
        /// <summary>
        /// Must match the struct that the byte buffer is cast to.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1278024);

        /// <summary>
        /// Fills a freshly claimed slot; the draw order sets the random sequence.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1278024* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // *** Generated code start ... Do not touch.
            /*DEFINE RANDOM float */
            /*UPDATE RANDOM float */
            float __random_float__value__;
            // Lifetime spreads between base minus variance and base plus variance.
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
            // Moves the spawn point back toward PrevPosition by the fraction of the frame left
            // over.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out displacement);
            Vector2D.Multiply(in displacement, delta, out displacement);
            Vector2D.Add(in emitterContext.Position, in displacement, out (*particle).EmitPosition);

            /*DEFINE EMIT Direction/Position Vector2D localPosition */
            /*UPDATE EMIT Direction/Position Vector2D localPosition */
            Vector2D localPosition;
            // Depends on Prepare having been called earlier in the frame.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out localPosition);

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            float __random_variance__value__;
            // A 0 to 1 draw that is rescaled to -1 to 1 below.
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
            // Degrees are converted to radians. The direction is then transformed and scaled by
            // speed.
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
            // A negative speed reverses the emitted direction.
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

            /*DEFINE EVAL (*particle).RadialAccel 2 */
            /*UPDATE EVAL (*particle).RadialAccel 2 */
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * __random_variance__value__;

            /*DEFINE RANDOM variance float */
            /*UPDATE RANDOM variance float */
            __random_variance__value__ = 1 - random.NextFloat() * 2;

            /*DEFINE EVAL (*particle).TangentialAccel 2 */
            /*UPDATE EVAL (*particle).TangentialAccel 2 */
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * __random_variance__value__;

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
            // *** Generated code end ...
        }

        /// <summary>
        /// frameTime is in milliseconds; a value of zero gives an infinite invDeltaTime.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1f / deltaTime;
            layer.ElapsedTime += deltaTime;
            // Pinned because particles are addressed through raw pointers.
            fixed(byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle1278024*)particlesPtr;

                // Encapsulate physics into a per-frame batch algorithm
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Removal moves the last particle into the freed slot, so particle order is not
                // kept.
                for (int iterator = 0; iterator < layer.ParticlesCount; iterator++)
                {
                    if (ProcessLifeTime(&particles[iterator], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[iterator], deltaTime);
                    }
                    else
                    {
                        // Returns false at the final keyframe without looping, and the particle is
                        // removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[iterator]))
                        {
                            layer.ParticlesCount--;
                            particles[iterator] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[iterator].ElapsedTime -= deltaTime;
                        }
                        // The same slot is processed again, whether it now holds a swapped-in
                        // particle or a particle on a new segment.
                        iterator--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The spawn index stays within the buffer's capacity.
                if (particleLimit > layer.Capacity) particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Seconds per spawn; a value of zero or less disables emission.
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int iterator = 0; iterator < layer.EmittersCount; iterator++)
                    {
                        ref EmitterContext emitter = ref emitters[iterator];
                        float particleDelta;

                        // A Duration of -1 means emission has no time limit.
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

                                // The window is a fraction of the emitter's LifeTime. Outside it,
                                // EmitCount stays as it was.
                                if (emitter.ElapsedTime < startEmitAt || emitter.ElapsedTime > endEmitAt) continue;
                            }

                            // Leftover time is carried over. With a rate of 0.2, a carry of 0.15
                            // and a deltaTime of 0.1, one particle is spawned and 0.05 is left.
                            particleDelta = emitter.EmitCount + deltaTime;
                            while (particleDelta >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                particleDelta -= emitRate;
                                // The leftover time scaled by the frame places the spawn along the
                                // emitter's movement.
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], particleDelta * invDeltaTime);

                                // Needs at least two keyframes.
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
                            // After the cap is hit, the remainder is cut down so spawns do not
                            // arrive in a burst.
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
        /// Checks elapsed time against the target keyframe's fraction of the lifetime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1278024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 2
              Flags: 2 */
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
            // *** Generated code end ...
        }

        /// <summary>
        /// This layer has no global physics, so the context keeps only its ElapsedTime.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Acceleration is built from radial and tangential parts relative to Position, which is
        /// the offset from EmitPosition. Velocity is updated before position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1278024* particle, float timeInSeconds)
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

            /*DEFINE CUSTOM
              Flags: 4 */
            Vector2D systemAcceleration = Vector2D.Zero;

            /*DEFINE SEGMENT
              Flags: 2 */
            Vector2D result;
            Vector2D radialDirection = default;
            // A particle exactly at the emit point has no radial direction, so it gets no radial
            // or tangential acceleration instead of normalizing a zero vector.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize(in (*particle).Position, out radialDirection);
            }

            /*DEFINE EVAL systemAcceleration.X + result.X radialDirection result flags:0x4 */
            /*UPDATE EVAL systemAcceleration.X + result.X radialDirection result flags:0x4 */
            result.X = radialDirection.X;

            /*DEFINE EVAL systemAcceleration.Y + result.Y radialDirection.Y flags:0x4 */
            /*UPDATE EVAL systemAcceleration.Y + result.Y radialDirection.Y flags:0x4 */
            result.Y = radialDirection.Y;

            /*DEFINE EVAL result.X radialDirection result (*particle).RadialAccel flags:0x4 */
            /*UPDATE EVAL result.X radialDirection result (*particle).RadialAccel flags:0x4 */
            result.X *= (*particle).RadialAccel;

            /*DEFINE EVAL result.Y radialDirection.Y (*particle).RadialAccel flags:0x4 */
            /*UPDATE EVAL result.Y radialDirection.Y (*particle).RadialAccel flags:0x4 */
            result.Y *= (*particle).RadialAccel;

            // Rotating (x, y) to (y, -x) turns the radial unit vector a quarter turn, giving the
            // tangential direction. For example, (1,0) becomes (0,-1).
            float swap = radialDirection.X;
            radialDirection.X = radialDirection.Y;
            radialDirection.Y = -swap;

            /*DEFINE EVAL radialDirection.X radialDirection (*particle).TangentialAccel flags:0x4 */
            /*UPDATE EVAL radialDirection.X radialDirection (*particle).TangentialAccel flags:0x4 */
            radialDirection.X *= (*particle).TangentialAccel;

            /*DEFINE EVAL radialDirection.Y radialDirection.Y (*particle).TangentialAccel flags:0x4 */
            /*UPDATE EVAL radialDirection.Y radialDirection.Y (*particle).TangentialAccel flags:0x4 */
            radialDirection.Y *= (*particle).TangentialAccel;

            /*DEFINE EVAL systemAcceleration.X + result.X + radialDirection.X flags:0x4 */
            /*UPDATE EVAL systemAcceleration.X + result.X + radialDirection.X flags:0x4 */
            systemAcceleration.X = result.X + radialDirection.X;

            /*DEFINE EVAL systemAcceleration.Y + result.Y + radialDirection.Y flags:0x4 */
            /*UPDATE EVAL systemAcceleration.Y + result.Y + radialDirection.Y flags:0x4 */
            systemAcceleration.Y = result.Y + radialDirection.Y;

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
        /// Starts the next keyframe segment. Returns false only at the last keyframe when looping
        /// is off.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1278024* particle)
        {
            // Have we reached the end of the life of this particle?
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping resets time and index but keeps the current values as the starting
                // point.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) return false;
                // Otherwise, bounce particle back to start of the animation cycle
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }

            // *** Generated code start ... Do not touch.
            /*DEFINE KEYFRAMEINDEX 3
              Flags: 1 */
            ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the segment's starting keyframe choose which properties are
            // interpolated.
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
            // The inverse of the seconds remaining until the next keyframe. For example, a
            // lifetime of 1, a start of 1 and 0.75 seconds elapsed give 4. Time already overrun
            // gives a negative or infinite value.
            timeMultiplier = 1f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // Interpolate each defined "update flag" variant parameter
            /*DEFINE CONDITIONAL CUSTOM flags:0x3 */
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                // The random value is drawn only for flagged properties, so the flags shape the
                // random sequence.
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

            // *** Generated code end ...
            return true;
        }

    }
}
