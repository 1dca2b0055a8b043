/*
 * Updates and emits particles for one layer whose records are Particle3391496 values packed in the
 * layer's byte buffer. These particles have color and a two-axis size, but no rotation and no
 * radial or tangential motion. Update ages each live particle through ProcessLifeTime and moves it
 * with StepParticle. On a keyframe boundary it calls NextKeyFrame, which either sets new
 * per-second rates or ends the particle so the last record takes its slot. Emission then runs per
 * emitter context: time accrues, and each interval releases one particle that is built by
 * InitParticle, retargeted, aged by its overdue time and stepped. TransformPhysicsParameters fills
 * the shared gravity before any step.
 */
using System.Runtime.InteropServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The byte buffer is read as an array of this struct, so the sequential, 4-byte packed layout
    /// and the field set fix the record size that ParticleSize reports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Particle3391496
    {
        /// <summary>
        /// Seconds the particle lives; keyframe start percents are scaled by it.
        /// </summary>
        public float LifeTime;
        /// <summary>
        /// Keyframe the particle is moving toward; its start time ends the current segment.
        /// </summary>
        public int KeyFrameIndex;
        /// <summary>
        /// Age in seconds, reset to 0 when the particle loops back to keyframe 0.
        /// </summary>
        public float ElapsedTime;
        /// <summary>
        /// Anchor taken from the emitter context at emission; Position is measured from it.
        /// </summary>
        public Vector2D EmitPosition;
        public Vector2D Position;
        /// <summary>
        /// Velocity per second, set at launch and changed only by gravity in this type.
        /// </summary>
        public Vector2D Direction;
        public Vector2D DirectionOffset;
        public float ColorR;
        public float ColorG;
        public float ColorB;
        public float ColorA;
        /// <summary>
        /// Width and height change independently, each with its own rate and variance draw.
        /// </summary>
        public float SizeX;
        public float SizeY;
        public float RenderSizeX;
        public float RenderSizeY;
        public Vector2D RenderPosition;

        /// <summary>
        /// Per-second rates toward the target keyframe, set by NextKeyFrame, and zero for values
        /// its flags leave out.
        /// </summary>
        public float DeltaColorR;
        public float DeltaColorG;
        public float DeltaColorB;
        public float DeltaColorA;
        public float DeltaSizeX;
        public float DeltaSizeY;
    }

    public unsafe class LayerUpdater3391672 : LayerUpdater
    {
        public override int ParticleSize { get { return sizeof(Particle3391496); } }

        /// <summary>
        /// Builds a new particle from the emitter and keyframe 0. delta is the share of the frame
        /// since the particle was due, and it places the anchor between the emitter context's
        /// previous and current positions. The random draws happen in a fixed order, one per value,
        /// so moving a step changes the results for the same seed.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle3391496* particle, float delta)
        {
            Vector2D tempVector2D, newPosition;
            ref Emitter emitter = ref layer.Emitter;

            float tempRandom;

            // LifeTime
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // 1 - 2 * NextFloat maps a draw of 0.75 to -0.5; with LifeTime 3 and LifeTimeVariance
            // 1, that gives 2.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tempRandom;

            // KeyFrame
            particle->KeyFrameIndex = 0;
            // Starts at keyframe 0; the caller then moves the particle to keyframe 1 with
            // NextKeyFrame.
            particle->ElapsedTime = 0.0F;

            // Position
            Vector2D sourcePositionDiff = Vector2D.Zero;

            // Anchor = Position + (PrevPosition - Position) * delta. For PrevPosition (0,4),
            // Position (0,0) and delta 0.5, it is (0,2), halfway along the emitter's movement this
            // frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out sourcePositionDiff);
            Vector2D.Multiply(in sourcePositionDiff, delta, out sourcePositionDiff);
            Vector2D.Add(in emitterContext.Position, in sourcePositionDiff, out particle->EmitPosition);

            // Position
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out newPosition);

            // The offset is the emitter shape sample, plus uniform jitter within PositionVariance
            // on each axis, plus the emitter position relative to origin.
            tempVector2D.X = random.NextFloat();

            newPosition.X += (tempVector2D.X * 2.0F - 1.0F) * emitter.PositionVariance.X;
            newPosition.X += emitter.EmitterPosition.X - origin.X;

            tempVector2D.Y = random.NextFloat();

            newPosition.Y += (tempVector2D.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            newPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear 2x2 part of transform applies to the offset; no translation is added
            // here.
            particle->Position.X = transform.A * newPosition.X + transform.B * newPosition.Y;
            particle->Position.Y = transform.C * newPosition.X + transform.D * newPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            tempRandom = 1.0F - random.NextFloat() * 2.0F;

            float cos, sin;

            // Launch angle in degrees with variance, turned into a unit vector and transformed
            // like the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * tempRandom), out cos, out sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Speed
            tempRandom = 1.0F - random.NextFloat() * 2.0F;

            // A scaling transform has already stretched the direction, so it scales the launch
            // speed as well.
            float speed = emitter.Speed + emitter.SpeedVariance * tempRandom;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // No Radial Accel

            // No Tangential Accel

            // Color
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // Each channel starts at keyframe 0's color and gets its own variance draw.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tempRandom;

            // Size
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // Width and height take separate draws, so the aspect can vary per particle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * tempRandom;

            // No Rotate
        }

        /// <summary>
        /// frameTime arrives in milliseconds. Existing particles are advanced before new ones are
        /// emitted, so a particle emitted this frame is aged only by its overdue time. The layer
        /// age is summed here and copied into the physics context.
        /// </summary>
        public override void Update(Layer layer,
            XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float timeReciprocal = 1.0F / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the buffer in place while it is addressed through raw pointers.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle3391496* particles = (Particle3391496*)particlesPtr;

                // Per-frame context shared by all StepParticle calls; it must be filled before the
                // loop.
                PhysicsEnvironmentContext* physicsEnvironmentCtxPtr = stackalloc PhysicsEnvironmentContext[1];

                physicsEnvironmentCtxPtr->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentCtxPtr);

                // The count may drop during the loop, and i-- repeats a slot after removal or
                // retargeting.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentCtxPtr, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // On expiry the last record moves into slot i and the count drops, so
                        // order is not kept. i-- lets the moved record be updated in this frame.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount -= 1;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Rolls back the age so the repeat pass adds the frame time once more
                            // without double aging. That pass tests the new target and steps the
                            // particle a single time.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                // Called once before any Emit in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Casting a negative limit to uint gives a large value, which the Capacity clamp
                // then bounds.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;

                // Interval in seconds between releases; at 0 or below, nothing is emitted.
                float emissionRate = emitterEnv.EmissionRate;

                if (emissionRate > 0.0F)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];

                        float elapsedTime = emitterContext.ElapsedTime = emitterContext.ElapsedTime + timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 leaves the context emitting with no time limit; otherwise
                        // its age must stay within Duration.
                        if (emitterEnv.Duration == -1.0F || elapsedTime <= emitterEnv.Duration)
                        {
                            // The defaults 0 and 1 skip the window test. Start 0.5 and end 1 with
                            // LifeTime 6 allow emission only from age 3 to 6. Frames outside the
                            // window do not add to EmitCount.
                            if (emitterEnv.StartEmitTimePercent != 0.0F || emitterEnv.EndEmitTimePercent != 1.0F)
                            {
                                float start = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }

                            // emitCount holds unspent seconds. With emissionRate 0.2, a stored
                            // 0.15 and a 0.1 second frame, the total of 0.25 gives one particle
                            // and leaves 0.05.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                // emitCount now equals how long ago this particle was due;
                                // dividing it by the frame time gives delta for the anchor.
                                InitParticle(random, layer, ref emitterContext,
                                    in origin, in transform,
                                    &particles[layer.ParticlesCount],
                                    emitCount * timeReciprocal);

                                // Sets keyframe 1 as the target, with its rates, before aging.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Ages the new particle only by the time since it was due. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // If the particle is not kept, the count is not raised, so the
                                // next release overwrites the record.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentCtxPtr, &particles[layer.ParticlesCount], emitCount);

                                    layer.ParticlesCount++;
                                }
                            }

                            // True only when the limit stopped emission. The remainder keeps less
                            // than one interval so no burst follows.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and returns true while the age is under the target keyframe's start,
        /// StartTimePercent times LifeTime; 0.25 and 4 give 1 second.
        /// </summary>
        protected bool ProcessLifeTime(Particle3391496* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity by scale into the context once per frame.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;

            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color and size change by their rates, then
        /// velocity by gravity, then position by the new velocity, and finally the render position
        /// is updated. Live particles pass the frame time and new ones their overdue time.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle3391496* particle, float timeInSeconds)
        {
            // Color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // With no radial or tangential terms, gravity is the only acceleration.
            Vector2D tempGravity = Vector2D.Zero;

            // No Radial Accel

            // No Tangential Accel

            tempGravity.X += context->Gravity.X;
            tempGravity.Y += context->Gravity.Y;

            // Direction
            particle->Direction.X += tempGravity.X * timeInSeconds;
            particle->Direction.Y += tempGravity.Y * timeInSeconds;

            // Position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe, or returns false to have it removed. The
        /// keyframe being left supplies UpdateFlags. Each flagged value gets a rate that closes the
        /// gap to the target value plus a variance draw by the time the target keyframe starts.
        /// Unflagged values hold still and consume no draw. Current values carry over, so after a
        /// loop they continue from where they are instead of jumping to keyframe 0.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle3391496* particle)
        {
            // At the last keyframe, a looping particle restarts from keyframe 0 with its age
            // reset. Otherwise the particle has expired. A particle with no lifetime expires even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the keyframe the particle leaves.
            ref KeyFrame2 geometry = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = geometry.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // Time left to the target keyframe: LifeTime 4, StartTimePercent 0.5 and age 1.5 give
            // 0.5 seconds and a reciprocal of 2.
            float reciprocal = 1.0F / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float tempRandom;

            // ColorR
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.R;

                // With ColorR 0.2, target 1 and variance 0, the rate is 0.8 * 2 = 1.6 per second,
                // reaching 1 at age 2.
                particle->DeltaColorR = (objectiveValue + keyframe.ColorVariance.R * tempRandom - particle->ColorR) * reciprocal;
            }
            else
            {
                // Unflagged channel: no change until the next keyframe.
                particle->DeltaColorR = 0.0F;
            }

            // ColorG
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.G;

                particle->DeltaColorG = (objectiveValue + keyframe.ColorVariance.G * tempRandom - particle->ColorG) * reciprocal;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            // ColorB
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.B;

                particle->DeltaColorB = (objectiveValue + keyframe.ColorVariance.B * tempRandom - particle->ColorB) * reciprocal;
            }
            else
            {
                particle->DeltaColorB = 0.0F;
            }

            // ColorA
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.A;

                particle->DeltaColorA = (objectiveValue + keyframe.ColorVariance.A * tempRandom - particle->ColorA) * reciprocal;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            // SizeX
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Size.X;

                particle->DeltaSizeX = (objectiveValue + keyframe.SizeVariance.X * tempRandom - particle->SizeX) * reciprocal;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            // SizeY
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Size.Y;

                // Height follows the same rule as width, with its own draw, so the two can reach
                // different targets.
                particle->DeltaSizeY = (objectiveValue + keyframe.SizeVariance.Y * tempRandom - particle->SizeY) * reciprocal;
            }
            else
            {
                particle->DeltaSizeY = 0.0F;
            }

            // No Rotate

            return true;
        }
    }
}
