/*
 * Advances one particle layer by one frame in two passes. The first pass ages every live particle,
 * then moves it on to its next keyframe or removes it. The second pass spawns new particles from
 * each emitter context, one per fixed time interval. Particles are fixed-size structs packed into
 * the layer's byte buffer, and the first ParticlesCount slots are the live ones. InitParticle
 * seeds lifetime, position, direction, size and rotation; NextKeyFrame turns keyframe targets into
 * per-second deltas; ProcessLifeTime detects when a keyframe is reached; StepParticle applies the
 * deltas and movement. Only size and rotation are animated, and motion has no acceleration.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1310744 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle in ParticlesData; it must match the struct type that Update
        /// casts the buffer to, or slots would overlap.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1310728);

        /// <summary>
        /// Fills a particle in place for a spawn. The delta parameter is the leftover time after
        /// this particle's emission divided by the frame length, and it places the particle along
        /// the emitter's path. Random values are drawn in a fixed order, so reordering the draws
        /// changes what a given random state produces. KeyFrames[0] is read, so the layer needs at
        /// least one keyframe.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1310728* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // The factor 1 - 2u is symmetric around zero: for u in [0, 1) it lies in (-1, 1], so
            // the lifetime falls within LifeTimeVariance of LifeTime.
            float lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * lifeTimeVariance;

            // Index 0 with zero elapsed time is the state NextKeyFrame expects right after spawn,
            // and that call turns it into a segment toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D pos = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
            // current emitter position and delta 1 the previous one. In a 16 ms frame, a particle
            // with 8 ms left over gets delta 0.5 and starts halfway along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out pos);
            Vector2D.Multiply(in pos, delta, out pos);
            Vector2D.Add(in emitterContext.Position, in pos, out particle->EmitPosition);

            // The emitter function supplies the base offset, which is then jittered by
            // PositionVariance on each axis and shifted by EmitterPosition relative to origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPos);

            float tmpVar;

            tmpVar = random.NextFloat();
            emitPos.X += (tmpVar * 2f - 1f) * emitter.PositionVariance.X;
            emitPos.X += emitter.EmitterPosition.X - origin.X;

            tmpVar = random.NextFloat();
            emitPos.Y += (tmpVar * 2f - 1f) * emitter.PositionVariance.Y;
            emitPos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the offset is rotated, scaled or
            // skewed but not translated. Position stays relative to EmitPosition, and
            // RenderPosition is their sum.
            particle->Position.X = transform.A * emitPos.X + transform.B * emitPos.Y;
            particle->Position.Y = transform.C * emitPos.X + transform.D * emitPos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            tmpVar = 1f - random.NextFloat() * 2f;
            // Angle and AngleVariance are in degrees. The unit vector goes through the same 2x2
            // transform and is used directly as the velocity, with no speed factor.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * tmpVar), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            tmpVar = 1f - random.NextFloat() * 2f;
            // Starting size and rotation are keyframe 0's values plus variance; NextKeyFrame reads
            // them as the start point of the first interpolation.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * tmpVar;
        }

        /// <summary>
        /// frameTime is in milliseconds. Removal and spawning both keep the live particles packed
        /// in slots 0 to ParticlesCount - 1.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * (1f / 1000f);
            // Reciprocal of the frame length in seconds; it turns leftover seconds into the 0..1
            // delta passed to InitParticle.
            float timeInSecondsRevert = (1f / timeInSeconds);

            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so it can be read as a particle array for the whole update; the
            // pointer is valid only inside this block.
            fixed (byte* memory = layer.ParticlesData)
            {
                Particle1310728* particles = (Particle1310728*)memory;
                // A single physics context on the stack, shared by every StepParticle call in this
                // update. TransformPhysicsParameters fills nothing into it here.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A false result means the particle reached the keyframe it was heading to.
                    // NextKeyFrame then either gives it a new target or reports that it has run
                    // out of keyframes.
                    if (!ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last live particle is copied into this slot, so
                            // particle order is not kept. The i-- below makes the loop process the
                            // moved particle at this same index.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retry adds timeInSeconds again through ProcessLifeTime, so it is
                            // taken off here to count this frame's time only once. After a
                            // loopback reset the result is 0, so the particle restarts its cycle
                            // from zero.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                        continue;
                    }
                    StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                }

                // Called once per update, before the spawn loop calls Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;

                // Clamping to Capacity keeps every spawn write inside the particle buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;


                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between spawns, not spawns per second. A value of
                // zero or less ends the update here without touching any EmitCount.
                float rate = environment.EmissionRate;
                if (rate <= 0f)
                    return;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref contexts[i];

                    float emitterTime = emitterContext.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (emitterTime < 0)
                        continue;
                    // A Duration of -1 lets the context emit with no time limit; otherwise it
                    // stops once its own elapsed time passes Duration.
                    if (environment.Duration != -1f && emitterTime > environment.Duration)
                        continue;

                    // The emit window is given as fractions of the context's LifeTime, and the
                    // check is skipped for the full default window of 0 to 1.
                    if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                    {
                        float startTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            continue;
                    }

                    // EmitCount holds leftover time carried from the previous frame. With rate
                    // 0.01, carry 0.004 and a 16 ms frame, the cursor is 0.02: the first spawn is
                    // aged 0.01 s, the second 0 s, and 0 is carried.
                    float timeCursor = emitterContext.EmitCount + timeInSeconds;
                    while (timeCursor >= rate && layer.ParticlesCount < (long)particleLimit)
                    {
                        timeCursor -= rate;

                        // The slot at ParticlesCount lies just past the live range; it becomes
                        // live only when the count is raised below.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeCursor * timeInSecondsRevert);
                        // Sets up the deltas toward keyframe 1 before any aging, so
                        // ProcessLifeTime measures against keyframe 1's start time.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeCursor);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], timeCursor);

                            // A particle that is not kept leaves the count unchanged, so the next
                            // spawn overwrites its slot.
                            layer.ParticlesCount++;
                        }
                    }

                    // The cursor stays this large only when the particle limit stopped the loop.
                    // Whole intervals that could not be emitted are dropped, so 0.035 at rate 0.01
                    // becomes 0.005 and the backlog stays under one interval.
                    if (timeCursor >= rate)
                        timeCursor %= rate;

                    emitterContext.EmitCount = timeCursor;
                }
            }

        }

        /// <summary>
        /// Adds the time, then checks it against the target keyframe's start, which is
        /// StartTimePercent of the particle's own lifetime. For example, a 2 s lifetime and a
        /// keyframe at 0.5 end the segment at 1 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle1310728* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// This updater uses no environment physics, so nothing is written into the context.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Size and rotation advance by their per-second deltas. Acceleration is zero, so the
        /// velocity stays as set at spawn and the particle moves in a straight line from
        /// EmitPosition.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310728* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D acceleration = Vector2D.Zero;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Starts the next segment. The flags of the keyframe being left decide which values
        /// interpolate, and each chosen delta makes the value reach the next keyframe's target plus
        /// variance exactly at that keyframe's start. It returns false on the last keyframe when
        /// looping is not possible, and the caller then removes the particle.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310728* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime. The
                // particle then restarts at keyframe 0 with zero elapsed time instead of being
                // removed.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags changingFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float timeDiffInv;
            float tmpVar;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Inverse of the seconds left until the next keyframe. With SizeX 10, target 20, next
            // start 0.5 of a 2 s lifetime and elapsed 0, timeDiffInv is 1 and DeltaSizeX is 10 per
            // second, so the size reaches 20 at 1 s.
            timeDiffInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // When a flag is off, its delta is zeroed so the value holds still for the segment
            // instead of keeping the previous segment's rate.
            if ((changingFlags & ParticlesFlags.SizeX) != 0)
            {
                tmpVar = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * tmpVar - particle->SizeX) * timeDiffInv;
            }
            else
                particle->DeltaSizeX = 0f;

            if ((changingFlags & ParticlesFlags.Rotate) != 0)
            {
                tmpVar = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * tmpVar - particle->Rotate) * timeDiffInv;
            }
            else
                particle->DeltaRotate = 0f;

            return true;
        }
    }
}
