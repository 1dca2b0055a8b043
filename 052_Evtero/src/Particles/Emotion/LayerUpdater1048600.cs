/*
 * Advances one particle layer by a frame: live particles are aged, moved on to their next keyframe
 * or removed, and then each emitter context adds new ones. Particles sit packed at the front of
 * the layer's byte buffer, pinned and read as Particle1048584 structs, with the first
 * ParticlesCount of them live. Update runs ProcessLifeTime, NextKeyFrame and StepParticle for old
 * and new particles alike, while InitParticle seeds each birth. Only SizeX is animated between
 * keyframes, gravity stays zero and the emit direction gets no speed factor.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1048600 : LayerUpdater
    {
        public override int ParticleSize { get { return sizeof(Particle1048584); } }

        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048584* particle, float delta)
        {
            Vector2D p;
            ref Emitter emitter = ref layer.Emitter;

            // m = 1 - 2r makes a signed factor: r = 0 gives +1, r = 0.5 gives 0 and r = 1 gives
            // -1, so each variance spreads the base value both ways.
            float m = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * m;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D delta_cache = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, a step back along the
            // emitter's path: PrevPosition (0,0), Position (10,0) and delta 0.25 give (7.5,0), so
            // particles born earlier in the frame start further back.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_cache);
            Vector2D.Multiply(in delta_cache, delta, out delta_cache);
            Vector2D.Add(in emitterContext.Position, in delta_cache, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D positionCache);
            p.X = random.NextFloat();
            positionCache.X += (p.X * 2 - 1) * emitter.PositionVariance.X;
            positionCache.X += emitter.EmitterPosition.X - origin.X;
            p.Y = random.NextFloat();
            positionCache.Y += (p.Y * 2 - 1) * emitter.PositionVariance.Y;
            positionCache.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the offset goes through the 2x2 transform (X = A*x + B*y, Y = C*x + D*y); the
            // anchor does not, and RenderPosition is rebuilt as anchor plus offset.
            particle->Position.X = transform.A * positionCache.X + transform.B * positionCache.Y;
            particle->Position.Y = transform.C * positionCache.X + transform.D * positionCache.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            m = 1 - random.NextFloat() * 2;

            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * m), out float dx, out float dy);

            // Direction serves as velocity in StepParticle; with no speed factor its length comes
            // only from the transform, 1 under the identity.
            particle->Direction.X = transform.A * dx + transform.B * dy;
            particle->Direction.Y = transform.C * dx + transform.D * dy;

            m = 1 - random.NextFloat() * 2;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * m;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f;
            float delta_r = 1 / delta;

            layer.ElapsedTime += delta;
            fixed (byte* particleBytes = layer.ParticlesData)
            {
                Particle1048584* particles = (Particle1048584*)particleBytes;

                PhysicsEnvironmentContext* environmentContex_stack = stackalloc PhysicsEnvironmentContext[1];
                PhysicsEnvironmentContext* environmentContext = environmentContex_stack;

                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, particles + i, delta);

                        continue;
                    }
                    else if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        // Swap-remove: the last live particle is copied into slot i and the count
                        // shrinks. The --i below reruns slot i, since the moved particle has not
                        // been updated this frame; when i was the last slot, the copy is onto
                        // itself and the loop ends.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // NextKeyFrame has set new rates. Taking delta back off lets the rerun of
                        // slot i add it again, so ElapsedTime is unchanged but is now tested
                        // against the new keyframe; this repeats until a keyframe lies ahead or
                        // the particle is removed.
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

                // EmissionRate acts as seconds between births; a rate of zero or less emits
                // nothing and keeps the loop and modulo below from running with a zero step.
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

                        if (emitter.Duration != -1 && newElapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                        {
                            float startTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount is time owed toward births, and a context skipped above leaves
                        // it untouched. Rate 0.01, EmitCount 0.005 and delta 0.016 give 0.021: two
                        // births with leftovers 0.011 and 0.001, and 0.001 is kept.
                        float emit_count = emitterContext.EmitCount + delta;

                        while (emit_count >= tempEmitRate && layer.ParticlesCount < particleCount)
                        {
                            emit_count -= tempEmitRate;

                            // The leftover is how long ago in this frame the particle was born,
                            // and times delta_r it becomes InitParticle's frame fraction: 0.011 of
                            // a 0.016 frame is 0.6875.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emit_count * delta_r);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emit_count);
                            // Later tests pass 0 because the leftover is already in ElapsedTime;
                            // an unkept particle is not counted, so the next birth reuses its
                            // slot.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, environmentContext, particles + layer.ParticlesCount, emit_count);
                                layer.ParticlesCount++;
                            }
                        }

                        // Time is still owed here only when the cap stopped births; rate 0.01 and
                        // 0.035 owed leave 0.005, so a full layer does not release a backlog
                        // later.
                        if (emit_count >= tempEmitRate)
                        {
                            emit_count %= tempEmitRate;
                        }

                        emitterContext.EmitCount = emit_count;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the particle is before its target keyframe, which starts at
        /// StartTimePercent of its LifeTime; KeyFrameIndex names the keyframe being approached.
        /// </summary>
        protected bool ProcessLifeTime(Particle1048584* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// No physics parameters are used here, so the context keeps only the elapsed time Update
        /// wrote.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048584* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D gravity = Vector2D.Zero;

            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048584* particle)
        {
            // On the last keyframe the particle can only loop: that needs Loopback, two or more
            // keyframes and a positive LifeTime, and it restarts at keyframe 0 with ElapsedTime 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags frameFlags = currentFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            KeyFrame2 nextFrame = keyframes[particle->KeyFrameIndex];

            // percent is 1 over the time left to the next keyframe: LifeTime 2, next start 0.5 and
            // ElapsedTime 0.2 give 1.25, so SizeX 10 heading for 20 gets DeltaSizeX 12.5 and
            // reaches 20 on time.
            float percent = 1 / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float m;

            if ((frameFlags & ParticlesFlags.SizeX) != 0)
            {
                m = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * m - particle->SizeX) * percent;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
