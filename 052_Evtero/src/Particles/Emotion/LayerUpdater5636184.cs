/*
 * Advances one particle layer by one frame. First, live particles are aged and moved on to their
 * next keyframe or removed. Then each emitter context spawns new particles at a fixed time
 * interval into the slots right after the live ones. Each particle carries alpha, size, rotation
 * and an animation frame with its own speed, plus radial and tangential accelerations drawn at
 * spawn. InitParticle seeds these, NextKeyFrame turns keyframe targets into per-second rates,
 * ProcessLifeTime detects keyframe boundaries, and StepParticle applies rates and motion. Velocity
 * starts as the transformed unit direction with no speed factor and changes only through the
 * radial and tangential terms.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater5636184 : LayerUpdater
    {
        /// <summary>
        /// Stride of one Particle5636168 in the byte buffer; it must match the pointer type Update
        /// casts the buffer to.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5636168);

        /// <summary>
        /// Writes a new particle into its slot. Delta is leftover time over frame length and places
        /// the spawn between the emitter's previous and current positions. The random draws follow
        /// a fixed order that decides what each random state yields, and keyframe 0 must exist
        /// because it is read directly.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5636168* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // The symmetric factor 1 - 2u spreads the lifetime by up to LifeTimeVariance on either
            // side of LifeTime.
            float lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * lifeTimeVariance;

            // Keyframe index 0 and zero elapsed time are what NextKeyFrame needs at spawn to build
            // the first segment toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D pos = default;
            // Interpolates from the current emitter position back toward the previous one by
            // delta. With delta 0.25, the particle starts a quarter of the way back along the
            // emitter's movement this frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out pos);
            Vector2D.Multiply(in pos, delta, out pos);
            Vector2D.Add(in emitterContext.Position, in pos, out particle->EmitPosition);

            // The emitter function gives the base offset; position variance and EmitterPosition
            // minus origin are then added per axis.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPos);

            float tmpVar;

            tmpVar = random.NextFloat();
            emitPos.X += (tmpVar * 2f - 1f) * emitter.PositionVariance.X;
            emitPos.X += emitter.EmitterPosition.X - origin.X;

            tmpVar = random.NextFloat();
            emitPos.Y += (tmpVar * 2f - 1f) * emitter.PositionVariance.Y;
            emitPos.Y += emitter.EmitterPosition.Y - origin.Y;

            // The offset passes through the 2x2 part of the transform with no translation, so
            // Position stays an offset from EmitPosition, and RenderPosition adds the two.
            particle->Position.X = transform.A * emitPos.X + transform.B * emitPos.Y;
            particle->Position.Y = transform.C * emitPos.X + transform.D * emitPos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            tmpVar = 1f - random.NextFloat() * 2f;
            // The angle in degrees, plus or minus AngleVariance, becomes a unit vector through the
            // same 2x2 transform and serves directly as the starting velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * tmpVar), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            tmpVar = 1f - random.NextFloat() * 2f;
            // Radial and tangential accelerations are drawn once and stay fixed for the particle's
            // life. StepParticle applies them along and across the particle's offset from
            // EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            // Alpha, size and rotation start from keyframe 0 plus variance and are the start
            // points NextKeyFrame interpolates from.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            // The starting frame comes from keyframe 0 and the speed from the emitter;
            // NextKeyFrame may later replace FrameSpeed with a keyframe rate.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * tmpVar;

            tmpVar = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmpVar;
        }

        /// <summary>
        /// frameTime is in milliseconds. The method keeps live particles in slots 0 to
        /// ParticlesCount - 1 throughout.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * (1f / 1000f);
            // Used only to turn a spawn's leftover seconds into the delta fraction for
            // InitParticle.
            float timeInSecondsRevert = (1f / timeInSeconds);

            layer.ElapsedTime += timeInSeconds;

            // The byte buffer is pinned and read as particle structs only inside this block.
            fixed (byte* memory = layer.ParticlesData)
            {
                Particle5636168* particles = (Particle5636168*)memory;
                // One stack-allocated context is shared by every StepParticle call;
                // TransformPhysicsParameters writes nothing into it here.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the particle reached its target keyframe, so NextKeyFrame is
                    // asked for a new segment.
                    if (!ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle fills the freed slot, and the i-- below
                            // reprocesses that slot so the moved particle is not skipped.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracted because the retry adds this frame's time again; this
                            // keeps it counted once and leaves a looped particle at elapsed 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                        continue;
                    }
                    StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                }

                // Runs once per update, before any Emit call in the spawn loop.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;

                // The configured limit never exceeds Capacity, so spawns stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;


                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // The rate is the interval in seconds between spawns. Zero or less ends the update
                // with no emission and no EmitCount changes.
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
                    // Duration -1 means no time limit; any other value stops emission once the
                    // context's elapsed time passes it.
                    if (environment.Duration != -1f && emitterTime > environment.Duration)
                        continue;

                    // Start and end are fractions of the context's LifeTime. The default window 0
                    // to 1 skips the check.
                    if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                    {
                        float startTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            continue;
                    }

                    // EmitCount stores carried-over time rather than a count. Each pass of the
                    // loop spends one interval, and what is left after the subtraction is how long
                    // that particle has already lived this frame.
                    float timeCursor = emitterContext.EmitCount + timeInSeconds;
                    while (timeCursor >= rate && layer.ParticlesCount < (long)particleLimit)
                    {
                        timeCursor -= rate;

                        // Spawns into the first free slot, which counts as live only once
                        // ParticlesCount is raised below.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeCursor * timeInSecondsRevert);
                        // Builds the segment toward keyframe 1 before aging, so ProcessLifeTime
                        // compares against that keyframe's start.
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

                            // Only a kept particle raises the count; a discarded one is
                            // overwritten by the next spawn.
                            layer.ParticlesCount++;
                        }
                    }

                    // A cursor still at or above the rate means the limit stopped spawning. The
                    // modulo drops the unspawned intervals, so 0.027 at rate 0.01 becomes 0.007.
                    if (timeCursor >= rate)
                        timeCursor %= rate;

                    emitterContext.EmitCount = timeCursor;
                }
            }

        }

        /// <summary>
        /// The segment ends when elapsed time reaches the target keyframe's StartTimePercent times
        /// the particle's lifetime; a 4 s life with a keyframe at 0.25 ends it at 1 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle5636168* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// No environment physics is used here, so the context is left as it is.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Alpha, size, rotation and frame advance by their per-second rates. The accelerations
        /// then change the velocity, and the velocity moves the particle.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636168* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // FrameSpeed is either the keyframe-driven rate or the emitter's base speed, depending
            // on the last NextKeyFrame call.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Radial acceleration points along the offset from EmitPosition, and tangential
            // acceleration along (y, -x) at right angles to it. A zero offset has no direction, so
            // both are skipped. Offset (3,4) gives unit (0.6,0.8) and perpendicular (0.8,-0.6);
            // with radial 10 and tangential 5 the acceleration is (10,5).
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out acceleration);

                Vector2D perpendicular = new Vector2D(+acceleration.Y, -acceleration.X);

                acceleration.X *= particle->RadialAccel;
                acceleration.Y *= particle->RadialAccel;

                perpendicular.X *= particle->TangentialAccel;
                perpendicular.Y *= particle->TangentialAccel;

                acceleration.X += perpendicular.X;
                acceleration.Y += perpendicular.Y;
            }

            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Opens the next segment. The flags of the keyframe being left select which values get a
        /// rate toward the next keyframe's target plus variance, and unselected rates are zeroed.
        /// It returns false at the last keyframe unless looping applies, and the caller then
        /// removes the particle.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636168* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A loop needs Loopback, two or more keyframes and a positive lifetime; the
                // particle then restarts from keyframe 0 at elapsed 0.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags changingFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float timeDiffInv;
            float nextValue;
            float tmpVar;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Inverse of the seconds until the next keyframe. With ColorA 1, target 0, next start
            // 0.5 of a 1 s life and elapsed 0, timeDiffInv is 2 and DeltaColorA is -2 per second,
            // so alpha reaches 0 at 0.5 s.
            timeDiffInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((changingFlags & ParticlesFlags.ColorA) != 0)
            {
                tmpVar = 1f - random.NextFloat() * 2f;
                nextValue = nextKeyFrame.Color.A;
                particle->DeltaColorA = (nextValue + nextKeyFrame.ColorVariance.A * tmpVar - particle->ColorA) * timeDiffInv;
            }
            else
                particle->DeltaColorA = 0f;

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

            // This draw happens whether or not the Frame flag is set. With the flag, FrameSpeed
            // becomes the rate that reaches the target frame at the next keyframe; without it,
            // FrameSpeed is redrawn from the emitter's base speed and variance.
            tmpVar = 1f - random.NextFloat() * 2f;
            if ((changingFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * tmpVar - particle->Frame) * timeDiffInv;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmpVar;

            return true;
        }
    }
}
