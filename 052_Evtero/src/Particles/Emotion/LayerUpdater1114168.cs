using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updates layers whose particles carry a position, a velocity, a blue colour channel and a
    /// horizontal size, and each keyframe may blend the colour and size.
    /// </summary>
    public class LayerUpdater1114168 : LayerUpdater
    {
        /// <summary>
        /// Stride of one particle in the raw layer buffer, which Update reinterprets as an array of
        /// this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1114120);

        /// <summary>
        /// Fills a fresh particle slot. The delta argument is the fraction of the emitter's
        /// movement that is applied to the spawn point.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1114120* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // Maps NextFloat onto the range -1 to 1, so a variance spreads symmetrically around
            // its base value. For example, a lifetime of 2 with a variance of 0.5 gives a value
            // between 1.5 and 2.5.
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
            // Offset is uniform in plus or minus PositionVariance. NextFloat 0.75 with a variance
            // of 10 adds 5.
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

            // calculate the calculated angle in radians
            rand = 1.0f - random.NextFloat() * 2.0f;
            // Direction angle is in degrees, spread by plus or minus AngleVariance, then converted
            // for CosSin.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float emittingAngleX, out float emittingAngleY);

            // calculate direction, using a rotating vector of (cosx, sinx), applying the
            // particle rotation matrix, then multiplying by the speed to get our final
            // velocity
            particle->Direction.X = transform.A * emittingAngleX + transform.B * emittingAngleY;
            particle->Direction.Y = transform.C * emittingAngleX + transform.D * emittingAngleY;

            // calculate randomized velocity, making sure we take speed into account
            rand = 1.0f - random.NextFloat() * 2.0f;
            float emittedSpeed = emitter.Speed + emitter.SpeedVariance * rand;

            // Scaling by speed happens after the transform, so a non-uniform transform also
            // stretches the speed.
            particle->Direction.X *= emittedSpeed;
            particle->Direction.Y *= emittedSpeed;

            rand = 1.0f - random.NextFloat() * 2.0f;
            // Colour and size start from keyframe 0 plus variance. NextKeyFrame then sets the
            // per-second rate that moves them towards keyframe 1.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;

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
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s. delta is its reciprocal,
            // 62.5 in that example, and it is infinite when frameTime is 0.
            var timeInSeconds = frameTime * 0.001f; // number of seconds elapsed
            var delta = 1.0f / timeInSeconds;

            // Layer time accumulates before the physics context copies it, so that context sees
            // the time at the end of this frame.
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* baseParticle = layer.ParticlesData)
            {
                // alias
                var keyFrames = layer.KeyFrames;
                // ParticlesData is pinned for the whole update so that the raw pointer stays
                // valid. The buffer must hold Capacity structs of this type.
                var particles = (Particle1114120*)baseParticle;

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

                        // Repeats the same index. After a removal it processes the moved-in
                        // particle. After an advance it re-tests the same particle, which may
                        // cross several short keyframes in one frame.
                        particleIndex--;
                    }
                }

                // allow the current emitter function to perform a frame update
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // aliases
                var emitterContexts = layer.EmitterContexts;
                var emitterEnvironment = layer.EmitterEnvironment;
                // A negative ParticleLimit wraps to a huge unsigned value, so the clamp then falls
                // back to Capacity.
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
                    // The emitter clock advances even when it is outside its window or past its
                    // duration.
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

                    // EmitCount is time banked from earlier frames. EmissionRate is the seconds
                    // per particle, so 0.05 s banked with a rate of 0.02 spawns two particles and
                    // leaves 0.01.
                    var emitCount = emitterContext.EmitCount + timeInSeconds;
                    while (emitCount >= particleAdvance && layer.ParticlesCount < particleLimit)
                    {
                        // valid particles
                        emitCount -= particleAdvance;
                        // The leftover time, scaled by delta, gives the fraction of this frame's
                        // movement to step back along the emitter path. This places each particle
                        // where the emitter was at its spawn moment.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * delta);
                        // Sets up the blend from keyframe 0 towards keyframe 1. Its result is
                        // ignored, which assumes there are at least two keyframes.
                        NextKeyFrame(random, layer.Emitter, keyFrames, &particles[layer.ParticlesCount]);

                        // Ages the new particle by the leftover time. If that time passes a
                        // keyframe, the particle moves on to its next keyframe as a live particle
                        // does, and it is not counted only when NextKeyFrame ends it.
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
        protected unsafe bool ProcessLifeTime(Particle1114120* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1114120* particle, float timeInSeconds)
        {
            // animate via key frame: color, size
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // No forces are applied, so the velocity stays constant. The two lines below are kept
            // in the same shape as a force step.
            Vector2D density = Vector2D.Zero;

            // calculate position
            particle->Direction.X += density.X * timeInSeconds;
            particle->Direction.Y += density.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1114120* particle)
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
            // The flags of the keyframe being left decide which values blend during the next
            // segment.
            var updateFlags = previous.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var current = ref keyframes[particle->KeyFrameIndex];

            // pre-calculate delta
            var deltaTime = 1.0f / (current.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float random1;
            float currentValue;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                random1 = 1.0f - random.NextFloat() * 2.0f;
                currentValue = current.Color.B + current.ColorVariance.B * random1;
                // The target is re-randomised for every segment, and the rate is measured from the
                // particle's current value, not from the previous keyframe.
                particle->DeltaColorB = (currentValue - particle->ColorB) * deltaTime;
            }
            else
                particle->DeltaColorB = 0.0f;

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
