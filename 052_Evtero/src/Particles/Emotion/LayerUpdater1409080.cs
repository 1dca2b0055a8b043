#pragma warning disable CA1822 // Mark members as static

using System.Numerics;
using System.Runtime.CompilerServices;

using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Provides logic that simulates particles of Emotion.
    /// </summary>
    public class LayerUpdater1409080 : LayerUpdater
    {
        /// <summary>
        /// Gets the size of single particle (in bytes).
        /// </summary>
        public override unsafe int ParticleSize
        {
            // Reports the byte stride of one particle; Update reinterprets the layer's raw byte
            // buffer as an array of this particle type, so it must match that type exactly.
            get => sizeof(Particle1409032);
        }

        /// <summary>
        /// Initialize a new particle with random properties.
        /// </summary>
        /// <param name="random">The pseudo-random generator.</param>
        /// <param name="layer">The related layer.</param>
        /// <param name="emitterContext">The related emitter context.</param>
        /// <param name="origin">Specifies origin point for the layer.</param>
        /// <param name="transform">The transformation matrix of the related emitter.</param>
        /// <param name="particle">The particle to initialize.</param>
        /// <param name="delta">The elapsed-delta value, indicating how far along the particle should be calculated.</param>
        protected unsafe void InitParticle(
            XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1409032* particle, float delta)
        {
            Vector2D tmp, offset;

            ref readonly Emitter emitter = ref layer.Emitter;

            float variance = 1 - 2f * random.NextFloat();
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D linearVelocity;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out linearVelocity);
            Vector2D.Multiply(in linearVelocity, delta, out linearVelocity);

            Vector2D.Add(in emitterContext.Position, in linearVelocity, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);

            tmp.X = random.NextFloat();
            offset.X += (tmp.X * 2 - 1f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;

            tmp.Y = random.NextFloat();
            offset.Y += (tmp.Y * 2 - 1f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1 - 2f * random.NextFloat();
            MathHelper.CosSin(MathHelper.ToRadians(
                emitter.Angle + emitter.AngleVariance * variance), out var cosine, out var sine);
            particle->Direction.X = transform.A * cosine + transform.B * sine;
            particle->Direction.Y = transform.C * cosine + transform.D * sine;

            variance = 1 - 2f * random.NextFloat();
            // Only this variant and 1507448 scale direction by speed; the result is velocity in
            // units per second.
            float velocity = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;

            variance = 1 - 2f * random.NextFloat();
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1 - 2f * random.NextFloat();
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1 - 2f * random.NextFloat();
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;

            variance = 1 - 2f * random.NextFloat();
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;
        }

        /// <summary>
        /// Updates the specified layer by given timeframe.
        /// </summary>
        /// <param name="layer">The layer to update.</param>
        /// <param name="random">The pseudo-random generator.</param>
        /// <param name="origin">Specifies origin point of the layer.</param>
        /// <param name="transform">The transformation matrix of the related emitter.</param>
        /// <param name="scale">The scale factor of the related emitter.</param>
        /// <param name="frameTime">Specifies time passed since last update.</param>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Converts milliseconds to seconds. A frameTime of zero makes frameTimeRate infinite.
            var elapsed = frameTime * 0.001f;  // i.e frameTimeSec
            var frameTimeRate = 1f / elapsed;
            layer.ElapsedTime += elapsed;

            // Pin the particles data to access it through pointers.
            fixed (byte* fixedParticlesData = layer.ParticlesData)
            {
                var particles = (Particle1409032*)fixedParticlesData;

                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // Update particles first.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, elapsed))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], elapsed);
                        continue;
                    }

                    // Advance to the next keyframe, or remove the expired particle.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Swap-remove keeps the live particles contiguous.
                        --layer.ParticlesCount;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= elapsed;
                    }
                    // Reprocesses the same index, since it now holds a re-keyed or swapped-in
                    // particle.
                    i--;
                }

                // Prepare the emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Load commonly used fields into stack objects.
                var emitterContexts = layer.EmitterContexts;
                // Clamped to Capacity so writes stay inside ParticlesData.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                ref readonly EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;

                // Emit only if allowed.
                var emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0)
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitContext = ref emitterContexts[j];
                        var elapsedTime = emitContext.ElapsedTime += elapsed;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Ignore the expired emitters.
                        if (emitterEnv.Duration == -1 || elapsedTime <= emitterEnv.Duration)
                        {
                            // Emit when allowed.
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1f)
                            {
                                var startEmitTime = emitterEnv.StartEmitTimePercent * emitContext.LifeTime;
                                var endEmitTime = emitterEnv.EndEmitTimePercent * emitContext.LifeTime;
                                if (emitContext.ElapsedTime < startEmitTime || emitContext.ElapsedTime > endEmitTime)
                                    // Ignore the emissions out of range.
                                    continue;
                            }

                            // EmitCount holds unspent seconds from earlier frames.
                            var emitSeconds = emitContext.EmitCount + elapsed;
                            while (emitSeconds >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // The remainder is the particle's in-frame delay, used to place it
                                // along the emitter's path and to pre-age it.
                                emitSeconds -= emissionRate;
                                InitParticle(random, layer, ref emitContext, in origin, in transform,
                                    &particles[layer.ParticlesCount], emitSeconds * frameTimeRate);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitSeconds);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext,
                                        &particles[layer.ParticlesCount], emitSeconds);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the limit stopped emission; dropping whole periods
                            // prevents a later burst.
                            if (emitSeconds >= emissionRate)
                                emitSeconds %= emissionRate;
                            emitContext.EmitCount = emitSeconds;
                        }
                    }
            }
        }

        /// <summary>
        /// Process the life time of given particle.
        /// </summary>
        /// <param name="particle">The particle to be processed for life time.</param>
        /// <param name="keyFrames">The keyframe set.</param>
        /// <param name="timeInSeconds">Specifies time passed since last invocation.</param>
        /// <returns>
        /// True if the particle still alive after this process step; else false.
        /// </returns>
        protected unsafe bool ProcessLifeTime(Particle1409032* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Alive within the current segment while the particle's time is below the target
            // keyframe's fraction of its lifetime.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Transform the specified physics parameters to reflect scaling factor.
        /// </summary>
        /// <param name="environment">The source of physics parameters.</param>
        /// <param name="scale">The scale factor of the related emitter.</param>
        /// <param name="context">The target physics context to be transformed.</param>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Simulates a physics step for given particle.
        /// </summary>
        /// <param name="physicsEnvironment">Contains all the fields for physics environmental settings.</param>
        /// <param name="context">Contains necessary physics parameters of the related layer, offered for transofmrations.</param>
        /// <param name="particle">The target particle.</param>
        /// <param name="timeInSeconds">Time passed since last invocation.</param>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle1409032* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D acc = Vector2D.Zero;

            // The acceleration is zero, so motion is linear at the initial velocity.
            particle->Direction.X += acc.X * timeInSeconds;
            particle->Direction.Y += acc.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Performs a keyframe update on given particle.
        /// </summary>
        /// <param name="random">The pseudo-random generator.</param>
        /// <param name="emitter">Specifies general information of particle emissions.</param>
        /// <param name="keyframes">The available keyframes.</param>
        /// <param name="particle">The target particle.</param>
        /// <returns>
        /// False if all the available keyframes had passed by given particle; else true.
        /// </returns>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random, in Emitter emitter,
            KeyFrame2[] keyframes, Particle1409032* particle)
        {
            // At the last keyframe the particle expires, unless Loopback restarts it from keyframe
            // 0. A particle with no lifetime expires even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKey = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = prevKey.UpdateFlags;
            particle->KeyFrameIndex++;

            float invTime, variance, delta;
            ref KeyFrame2 nextKey = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time remaining in the new segment, used to turn a
            // value difference into a rate per second.
            invTime = 1.0f / (nextKey.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - 2f * random.NextFloat();
                delta = nextKey.Color.G;
                particle->DeltaColorG = (delta + nextKey.ColorVariance.G * variance - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - 2f * random.NextFloat();
                delta = nextKey.Color.B;
                particle->DeltaColorB = (delta + nextKey.ColorVariance.B * variance - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - 2f * random.NextFloat();
                particle->DeltaSizeX = (nextKey.Size.X + nextKey.SizeVariance.X * variance - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1 - 2f * random.NextFloat();
                particle->DeltaRotate =
                    (nextKey.Rotate + nextKey.RotateVariance * variance - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
