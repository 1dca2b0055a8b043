using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updates layers whose particles only blend a horizontal size between keyframes. They stay at
    /// their spawn position and have no velocity.
    /// </summary>
    public class LayerUpdater1048576 : LayerUpdater
    {
        /// <summary>
        /// Stride of one particle in the raw layer buffer, which Update reinterprets as an array of
        /// this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1048576);

        /// <summary>
        /// Fills a fresh particle slot. The delta argument is the fraction of the emitter's
        /// movement that is applied to the spawn point.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048576* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // Maps NextFloat onto the range -1 to 1, so variances spread symmetrically around
            // their base value.
            var rand = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // calculate emitter position, adjusting the emitter's location with respect
            // to the emitter origin and location within the path
            Vector2D emittingPosition, position;
            // Interpolates the spawn point between the emitter's current and previous positions.
            // With delta 0 it is Position, and with delta 1 it is PrevPosition.
            Vector2D change = default;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out change);
            Vector2D.Multiply(in change, delta, out change);
            Vector2D.Add(in emitterContext.Position, in change, out particle->EmitPosition);

            // emit the particle, calling into the current emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // get the random position point relative to the emitter center
            emittingPosition.X = random.NextFloat();
            // Offset is uniform in plus or minus PositionVariance. NextFloat 0.25 with a variance
            // of 10 subtracts 5.
            position.X += (emittingPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X; // account for emitter origin

            // center on y center
            emittingPosition.Y = random.NextFloat();
            position.Y += (emittingPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y; // account for emitter origin

            // multiple by rotation matrix
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // set the render position, adjusting position by the emit position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rand = 1.0f - random.NextFloat() * 2.0f;

            // Size starts from keyframe 0 plus variance. NextKeyFrame then sets its per-second
            // rate towards keyframe 1.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
        }

        /// <summary>
        /// Updates the layer.
        /// </summary>
        /// <param name="layer">The layer to update.</param>
        /// <param name="random">The random number generator to use when updating the layer.</param>
        /// <param name="origin">The origin of the layer.</param>
        /// <param name="transform">The world transformation to apply to the layer.</param>
        /// <param name="frameTime">The time in milliseconds that has expired since the last update cycle.</param>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. delta is the reciprocal in seconds, and it is infinite
            // when frameTime is 0.
            var timeInSeconds = frameTime * 0.001f; // number of seconds elapsed
            var delta = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* baseParticle = layer.ParticlesData)
            {
                // alias
                var keyFrames = layer.KeyFrames;
                // ParticlesData is pinned for the whole update, so the buffer must hold Capacity
                // structs of this type.
                var particles = (Particle1048576*)baseParticle;

                // pre-calculate physics values
                var physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // update all existing particles
                for (var particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // use key frame for particle
                    if (ProcessLifeTime(&particles[particleIndex], keyFrames, timeInSeconds) == true)
                    {
                        // perform physics
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[particleIndex], timeInSeconds);
                    }
                    else
                    {
                        // proceed to next keyFrame
                        if (NextKeyFrame(random, layer.Emitter, keyFrames, &particles[particleIndex]) == false)
                        {
                            // remove dead particle
                            particles[particleIndex] = particles[--layer.ParticlesCount];
                        }
                        else
                        {
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }

                        // Repeats the same index, either for the moved-in particle or to let this
                        // one cross several short keyframes in one frame.
                        particleIndex--;
                    }
                }

                // allow the current emitter function to perform a frame update
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // aliases
                var emitterContexts = layer.EmitterContexts;
                var emitterEnvironment = layer.EmitterEnvironment;
                // A negative limit wraps to a huge unsigned value, so the clamp then falls back to
                // Capacity.
                var particleLimit = (uint)emitterEnvironment.ParticleLimit;
                var particleAdvance = emitterEnvironment.EmissionRate;

                if (particleLimit > layer.Capacity) // clamp particle limit
                    particleLimit = (uint)layer.Capacity;

                // nothing to update
                if (particleAdvance <= 0)
                    return;

                // iterate through all emitters
                for (var contextIndex = 0; contextIndex < layer.EmittersCount; contextIndex++)
                {
                    ref var emitterContext = ref emitterContexts[contextIndex];
                    var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0)
                        continue;

                    // emit, only if we're permanent or the duration has not elapsed
                    if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        continue; // skip

                    // skip emitting particle if not in time range, otherwise convert to time range
                    if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                    {
                        var start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                        var end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                            continue; // skip
                    }

                    // EmitCount banks time. EmissionRate is the seconds per particle, so 0.05 s
                    // banked at 0.02 spawns two particles and leaves 0.01.
                    var emitCount = emitterContext.EmitCount + timeInSeconds;
                    while (emitCount >= particleAdvance && layer.ParticlesCount < particleLimit)
                    {
                        // valid particles
                        emitCount -= particleAdvance;
                        // Leftover time scaled by delta steps the spawn point back along the
                        // emitter's movement in this frame.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * delta);
                        // Result is ignored, which assumes there are at least two keyframes.
                        NextKeyFrame(random, layer.Emitter, keyFrames, &particles[layer.ParticlesCount]);

                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], keyFrames, emitCount);
                        while (!kept && NextKeyFrame(random, layer.Emitter, keyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], keyFrames, 0);
                        if (kept == true)
                        {
                            // first-time physics
                            StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                            layer.ParticlesCount++;
                        }
                    }

                    // adjust between 0 and emission rate
                    if (emitCount >= particleAdvance)
                        emitCount %= particleAdvance;

                    emitterContext.EmitCount = emitCount;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle1048576* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048576* particle, float timeInSeconds)
        {
            // animate via key frame: size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048576* particle)
        {
            // at the last index
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // prevent timeOffset from overshooting
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // calculate delta in
            ref var previous = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide whether size blends during the next
            // segment.
            var updateFlags = previous.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var current = ref keyframes[particle->KeyFrameIndex];

            // pre-calculate delta
            var deltaTime = 1.0f / (current.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float random1;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                random1 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (current.Size.X + current.SizeVariance.X * random1 - (particle->SizeX)) * deltaTime;
            }
            else
                particle->DeltaSizeX = 0;

            return true;
        }
    }
}
