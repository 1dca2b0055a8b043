/*
 * Advances one particle layer by one frame, for particles that carry a blue channel, an x size, a
 * rotation and an animation frame. Each of these moves linearly between keyframes while the
 * particle travels in a straight line. Update first ages the live particles, moving each on to its
 * next keyframe or dropping it, then lets every emitter context spawn particles at a fixed
 * interval into the free tail of the layer's buffer. A new particle must go through InitParticle
 * and then NextKeyFrame before ProcessLifeTime or StepParticle, because NextKeyFrame sets the
 * target keyframe index and the per-second deltas they read.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5570616 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle; Update reads the layer's byte buffer as an array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle5570568); }

        /// <summary>
        /// Fills a fresh particle from the emitter settings and keyframe 0; delta is the fraction
        /// of this frame since the particle's spawn moment. For a given seed the order of the
        /// random draws fixes every result, so reordering them changes the output.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5570568* particle, float delta)
        {
            Vector2D radialLocation = default, pos;
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2r turns a draw into a symmetric factor: r = 0.25 gives 0.5, so a lifetime of 2
            // with variance 1 becomes 2.5.
            float var = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D deltaMoveEmitPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with delta 0.72 the
            // particle starts 72% of the way back toward last frame's emitter position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaMoveEmitPosition);
            Vector2D.Multiply(in deltaMoveEmitPosition, delta, out deltaMoveEmitPosition);
            Vector2D.Add(in emitterContext.Position, in deltaMoveEmitPosition, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);
            radialLocation.X = random.NextFloat();
            // Uniform jitter of up to plus or minus PositionVariance on each axis, added to the
            // offset from the emitter shape.
            pos.X += (radialLocation.X * 2f - 1f) * emitter.PositionVariance.X;
            pos.X += (emitter.EmitterPosition.X - origin.X);
            radialLocation.Y = random.NextFloat();
            pos.Y += (radialLocation.Y * 2f - 1f) * emitter.PositionVariance.Y;
            pos.Y += (emitter.EmitterPosition.Y - origin.Y);
            // Applies the 2x2 transform as x' = A*x + B*y, y' = C*x + D*y with no translation, so
            // Position stays an offset from EmitPosition.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            var = 1f - random.NextFloat() * 2f;
            // Angle and AngleVariance are in degrees; the unit direction goes through the same
            // transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float ca, out float sa);
            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;
            var = 1f - random.NextFloat() * 2f;
            // Direction becomes a velocity: the transformed unit vector scaled by the randomised
            // speed.
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            var = 1f - random.NextFloat() * 2f;
            // Starting visual values come from keyframe 0 plus variance, so KeyFrames needs at
            // least one entry.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            var = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            var = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;
            var = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
            var = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }
        /// <summary>
        /// frameTime is in milliseconds. Live particles are aged before emission, so particles
        /// spawned this frame are aged only by their own leftover time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float rateInv = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle5570568* particles = (Particle5570568*)particlesDataPtr;
                // prepare physics
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                // update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still short of its target keyframe's start time,
                    // and then it simply steps by the whole frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // destroy the particle
                            layer.ParticlesCount--;
                            // Removal swaps in the last live particle, so order is not kept; that
                            // particle has not been updated yet this frame, and the i-- makes this
                            // slot run again for it.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The repeat pass through ProcessLifeTime adds timeInSeconds again, so
                            // taking it off here keeps the age unchanged while it is tested
                            // against the new target.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }
                // prepare emitter
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                // update emitter contexts
                var emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large uint and so falls back to Capacity;
                // emission never fills past Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between spawns: emitCount collects time and each
                // spawn spends one interval. Zero or below turns emission off.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    // update emitters and on emit
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        var layerElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (layerElapsedTime < 0) continue;
                        if (emitterEnvironment.Duration != -1 && layerElapsedTime > emitterEnvironment.Duration)
                        {
                            // stop this emitter, update on nothing
                            continue;
                        }
                        // The default window of 0 to 1 skips this check; otherwise a context emits
                        // only while its time lies between those fractions of its LifeTime.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            var startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
                            {
                                // stop this emitter, update on nothing
                                continue;
                            }
                        }
                        // update particles
                        var emitCount = emitterContext.EmitCount + timeInSeconds;
                        // Example: interval 0.1, carry 0.03 and a 0.25 s frame give 0.28, so
                        // spawns happen with leftovers 0.18 and 0.08, and 0.08 is carried over.
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            // The leftover is how long ago in this frame the particle spawned;
                            // 0.18 * (1 / 0.25) = 0.72 is its placement fraction.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * rateInv);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept leaves ParticlesCount unchanged, so the
                            // next spawn reuses its slot.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // Reached only when the particle limit stopped the loop; dropping whole
                        // intervals keeps a backlog from bursting out once room frees up.
                        if (emitCount >= emissionRate) emitCount %= emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and tests it against keyframe KeyFrameIndex, which is the keyframe it
        /// is heading toward, not the one it left.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5570568* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            ref KeyFrame2 currentKeyFrame = ref keyFrames[particle->KeyFrameIndex];
            // StartTimePercent is a fraction of the particle's LifeTime: 0.5 with a LifeTime of 2
            // means the keyframe is reached at 1 second.
            return particle->ElapsedTime < currentKeyFrame.StartTimePercent * particle->LifeTime;
        }
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5570568* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // No acceleration is applied in this type, so Direction stays fixed and the particle
            // moves at constant velocity.
            Vector2D physVelocity = Vector2D.Zero;
            particle->Direction.X += physVelocity.X * timeInSeconds;
            particle->Direction.Y += physVelocity.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Aims the particle at the keyframe after its current target and sets per-second rates
        /// that reach that keyframe's values exactly at its start time. Returns false, leaving the
        /// particle as it was, when no keyframe follows and looping is not possible.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5570568* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs two keyframes and a positive LifeTime; with LifeTime 0 or below
                // every start time is 0 or less, so a looped particle would pass each keyframe at
                // once and the callers' retry loops would never end.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags of the keyframe being left choose which properties change on the way to the
            // next one; the rest get a zero delta and hold.
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Inverse of the time left until the next keyframe: start 0.5, LifeTime 2 and elapsed
            // 0.2 give 1 / 0.8 = 1.25.
            float timeInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float var;
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                var = nextKeyFrame.Color.B + nextKeyFrame.ColorVariance.B * var;
                // Example: blue at 0.2 heading for 1.0 with timeInv 1.25 gives 1.0 per second, so
                // it arrives after 0.8 seconds.
                particle->DeltaColorB = (var - particle->ColorB) * timeInv;
            }
            else particle->DeltaColorB = 0f;
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * var - particle->SizeX) * timeInv;
            }
            else particle->DeltaSizeX = 0f;
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * var - particle->Rotate) * timeInv;
            }
            else particle->DeltaRotate = 0f;
            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances the same either way.
            var = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0) particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * var - particle->Frame) * timeInv;
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            return true;
        }
    }
}
