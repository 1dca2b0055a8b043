/*
 * Advances one particle layer by a frame, like the 1048600 updater, but with a fuller particle:
 * Particle1507336 carries the Color.B and Color.A channels, SizeX and Rotate, each eased between
 * keyframes, plus an emit speed and scaled gravity. Update ages and culls live particles in place,
 * then emits new ones per emitter context, and both paths go through ProcessLifeTime, NextKeyFrame
 * and StepParticle. TransformPhysicsParameters fills a stack context once per frame that every
 * StepParticle call reads. Every value drawn from the shared XorshiftRandom advances it, so
 * reordering draws changes every particle that follows.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1507512 : LayerUpdater
    {
        public override int ParticleSize { get { return sizeof(Particle1507336); } }

        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1507336* particle, float delta)
        {
            Vector2D p;
            ref Emitter emitter = ref layer.Emitter;

            float m = 1 - random.NextFloat() * 2;

            // Lifetime 2 with variance 0.5 and m = -0.4 gives 1.8, and each keyframe start is a
            // fraction of that value.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * m;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D delta_cache = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_cache);
            Vector2D.Multiply(in delta_cache, delta, out delta_cache);
            Vector2D.Add(in emitterContext.Position, in delta_cache, out particle->EmitPosition);

            // Emit is called once per particle, after Prepare in Update; its offset is jittered by
            // up to PositionVariance each way per axis and shifted by the emitter position less
            // origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D positionCache);
            p.X = random.NextFloat();
            positionCache.X += (p.X * 2 - 1) * emitter.PositionVariance.X;
            positionCache.X += emitter.EmitterPosition.X - origin.X;
            p.Y = random.NextFloat();
            positionCache.Y += (p.Y * 2 - 1) * emitter.PositionVariance.Y;
            positionCache.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * positionCache.X + transform.B * positionCache.Y;
            particle->Position.Y = transform.C * positionCache.X + transform.D * positionCache.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            m = 1 - random.NextFloat() * 2;

            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * m), out float dx, out float dy);

            particle->Direction.X = transform.A * dx + transform.B * dy;
            particle->Direction.Y = transform.C * dx + transform.D * dy;

            m = 1 - random.NextFloat() * 2;

            // Unlike the 1048600 updater, the transformed unit direction is scaled by a jittered
            // speed, so Direction becomes a velocity: speed 50, variance 10 and m 0.5 give 55.
            float emitSpeed = emitter.Speed + emitter.SpeedVariance * m;

            particle->Direction.X *= emitSpeed;
            particle->Direction.Y *= emitSpeed;

            m = 1 - random.NextFloat() * 2;

            // Starting channel, size and rotate values come from keyframe 0 plus its variance; the
            // NextKeyFrame call after InitParticle then sets rates toward keyframe 1.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * m;

            m = 1 - random.NextFloat() * 2;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * m;

            m = 1 - random.NextFloat() * 2;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * m;

            m = 1 - random.NextFloat() * 2;

            // Besides whatever Emit draws, the draws here run LifeTime, X and Y jitter, angle,
            // speed, B, A, size and rotate, in that order.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * m;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f;
            // frameTime is scaled by 0.001: 16 gives delta 0.016 and delta_r 62.5, which turns a
            // leftover birth time into a fraction of the frame.
            float delta_r = 1 / delta;

            layer.ElapsedTime += delta;
            // ParticlesData is pinned only for this block, so the cast pointer must not outlive
            // Update, and ParticleSize must match the struct the bytes are read as.
            fixed (byte* particleBytes = layer.ParticlesData)
            {
                Particle1507336* particles = (Particle1507336*)particleBytes;

                PhysicsEnvironmentContext* environmentContex_stack = stackalloc PhysicsEnvironmentContext[1];
                PhysicsEnvironmentContext* environmentContext = environmentContex_stack;

                environmentContext->ElapsedTime = layer.ElapsedTime;
                // Runs before any particle moves, so every StepParticle this frame reads the same
                // scaled gravity.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // A particle still short of its target keyframe moves by delta and the loop
                    // goes on; otherwise it is either swap-removed or moved to its next keyframe,
                    // and slot i is rerun.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, particles + i, delta);

                        continue;
                    }
                    else if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Removing delta here cancels the re-add on the rerun, so crossing several
                        // keyframes in one frame costs no extra time.
                        particles[i].ElapsedTime -= delta;
                    }
                    --i;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleCount > layer.Capacity)
                {
                    particleCount = layer.Capacity;
                }

                ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;

                float tempEmitRate = emitter.EmissionRate;

                if (tempEmitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float newElapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (newElapsedTime < 0)
                        {
                            continue;
                        }

                        // Duration -1 means no end; otherwise a context stops emitting once its
                        // time passes Duration, though its ElapsedTime keeps growing.
                        if (emitter.Duration != -1 && newElapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        // The window is checked only when it is not the full 0..1 range; LifeTime
                        // 4 with start 0.25 and end 0.5 allows births from 1 to 2.
                        if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                        {
                            float startTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        float emit_count = emitterContext.EmitCount + delta;

                        // Each birth spends one EmissionRate of owed time; births stop early at
                        // the particle cap even if time is still owed.
                        while (emit_count >= tempEmitRate && layer.ParticlesCount < particleCount)
                        {
                            emit_count -= tempEmitRate;

                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emit_count * delta_r);
                            // Moves the new particle from keyframe 0 toward 1 and sets its rates;
                            // with fewer than two keyframes it returns false, ignored here, and
                            // the aging below decides.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emit_count);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // A kept particle moves only for its leftover time before it joins
                                // the live count.
                                StepParticle(layer.PhysicsEnvironment, environmentContext, particles + layer.ParticlesCount, emit_count);
                                layer.ParticlesCount++;
                            }
                        }

                        if (emit_count >= tempEmitRate)
                        {
                            // Reached only when the cap stopped births; the modulo drops whole
                            // intervals so a full layer does not release a burst later.
                            emit_count %= tempEmitRate;
                        }

                        emitterContext.EmitCount = emit_count;
                    }
                }
            }
        }

        /// <summary>
        /// ElapsedTime accumulates across keyframes and resets only on loopback; the test is
        /// against the start of the keyframe KeyFrameIndex points at.
        /// </summary>
        protected bool ProcessLifeTime(Particle1507336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the caller's scale once per frame and kept in the context.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1507336* particle, float timeInSeconds)
        {
            // Each animated value moves by its per-second rate; a rate of 0, from a cleared flag,
            // holds the value.
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D gravity = Vector2D.Zero;

            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;

            // Gravity changes velocity before position is advanced with the new velocity: gravity
            // (0,-10), Direction (5,0) and 0.1 give Direction (5,-1) and a position step of
            // (0.5,-0.1).
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1507336* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Loopback needs the flag, at least two keyframes and a positive LifeTime; it
                // restarts at keyframe 0 with ElapsedTime 0, then heads for keyframe 1.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
            // Which values animate is set by the flags of the keyframe being left, not the one
            // ahead.
            ParticlesFlags frameFlags = currentFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            KeyFrame2 nextFrame = keyframes[particle->KeyFrameIndex];

            // percent is 1 over the time left to the next keyframe's start, so each rate lands its
            // value there on time: ColorA 1 to 0 with 0.5 left gives DeltaColorA -2.
            float percent = 1 / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float m;

            if ((frameFlags & ParticlesFlags.ColorB) != 0)
            {
                m = 1 - random.NextFloat() * 2;

                float endV = nextFrame.Color.B;

                // The target gets fresh variance at each keyframe, and a draw is made only when
                // the flag is set.
                particle->DeltaColorB = (endV + nextFrame.ColorVariance.B * m - particle->ColorB) * percent;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((frameFlags & ParticlesFlags.ColorA) != 0)
            {
                m = 1 - random.NextFloat() * 2;

                float endV = nextFrame.Color.A;

                particle->DeltaColorA = (endV + nextFrame.ColorVariance.A * m - particle->ColorA) * percent;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((frameFlags & ParticlesFlags.SizeX) != 0)
            {
                m = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * m - particle->SizeX) * percent;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((frameFlags & ParticlesFlags.Rotate) != 0)
            {
                m = 1 - random.NextFloat() * 2;

                particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * m - particle->Rotate) * percent;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
