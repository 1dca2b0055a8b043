/*
 * Advances one layer's particles by a frame and emits new ones, for particles whose B and A color
 * channels, X size and rotation follow keyframes and which move in a straight line. Update first
 * ages every live particle. While a particle is before its next keyframe, StepParticle moves it;
 * once past it, NextKeyFrame sets new rates or ends it. Each emitter context then spawns particles
 * through InitParticle, timed by accumulated leftover time. All particles live in the layer's byte
 * buffer, read as Particle1507336 records.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1507352 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads the layer's byte buffer as an array of
        /// this struct, so the two must agree.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1507336);

        /// <summary>
        /// Fills a fresh particle from the emitter and keyframe 0. delta is the share of this frame
        /// between the particle's emission moment and the frame's end.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1507336* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // Symmetric random factor: NextFloat of 0 gives +1, 0.5 gives 0, 1 gives -1. Each
            // variance below is scaled by a fresh one.
            float value = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D delta0;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: delta 0.25
            // starts the particle a quarter of the way back toward last frame's context position,
            // so particles emitted in one frame spread along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta0);
            Vector2D.Multiply(in delta0, delta, out delta0);
            Vector2D.Add(in emitterContext.Position, in delta0, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            float varianceN = random.NextFloat();
            position.X += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            varianceN = random.NextFloat();
            position.Y += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies the 2x2 matrix [A B; C D] to the local offset; Position stays relative to
            // EmitPosition, which StepParticle never changes.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The jittered angle in degrees becomes a unit vector through the same matrix; no
            // speed factor is applied, so only the transform sets its length.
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
        /// frameTime is in milliseconds. delta, the reciprocal of the step, turns a leftover
        /// emission time into a fraction of this frame.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float delta = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1507336* particles = (Particle1507336*)particlesPtr;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                

                // Each pass either steps particle i or changes what sits at i and repeats i via
                // i--. Removal moves the last particle into slot i and shrinks the count, so order
                // is not kept and the moved particle is still processed this frame.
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
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The repeat of slot i adds timeInSeconds again, so this keeps the
                            // frame counted once while the particle is tested against its new
                            // keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref readonly EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate acts as seconds between two particles, not a count per second; zero
                // or less turns emission off.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext currEmitterContext = ref emitters[i];

                        float emitterCurrElapsedTime = currEmitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterCurrElapsedTime < 0) continue;

                        if (emitterEnvironment.Duration == -1.0f || emitterCurrElapsedTime <= emitterEnvironment.Duration)
                        {
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float minEmitTime = emitterEnvironment.StartEmitTimePercent * currEmitterContext.LifeTime;
                                float maxEmitTime = emitterEnvironment.EndEmitTimePercent * currEmitterContext.LifeTime;
                                if (currEmitterContext.ElapsedTime < minEmitTime || currEmitterContext.ElapsedTime > maxEmitTime)
                                    continue;
                            }

                            // EmitCount carries unspent time between frames. Example: rate 0.01,
                            // carry 0.005 and frame 0.02 give 0.025: two particles with leftovers
                            // 0.015 and 0.005, and 0.005 carried on.
                            float emitCount = currEmitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref currEmitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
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

                            // Reached only when the particle limit stopped the loop; the backlog
                            // is cut below one interval so no burst follows. Example: 0.037 at
                            // rate 0.01 becomes 0.007.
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
        /// Adds time to the age and reports whether it is still before the target keyframe's start,
        /// StartTimePercent times LifeTime. Example: LifeTime 2 and 0.5 stay true below 1 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle1507336* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Advances each animated value by its per-second rate, then moves the particle; move is
        /// always zero, so Direction stays as emitted and Position grows linearly.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1507336* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D move = Vector2D.Zero;

            particle->Direction.X += move.X * timeInSeconds;
            particle->Direction.Y += move.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1507336* particle)
        {
            // At the last frame, the particle ends without Loopback. With it, the particle
            // restarts at frame 0 with zero age, if there are at least two frames and it has a
            // lifetime.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref readonly KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they pick which values animate on
            // the way to the next one.
            var updateFlags = currKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the time left until the new keyframe starts. Example: LifeTime 2, next
            // start 0.5, age 0.2 give 1/0.8 = 1.25; ColorA going from 1 to 0 gets -1.25 per second
            // and hits 0 after 0.8 s.
            float delta = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float value, color;
            // A random draw is taken only for flagged values, so flags change how many numbers
            // each call uses. Unflagged values get a zero rate and hold.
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
