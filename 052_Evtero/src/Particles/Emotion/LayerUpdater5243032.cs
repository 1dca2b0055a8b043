/*
 * Advances one particle layer each frame and spawns new particles into it; each particle carries a
 * position, a direction, one size axis and an animation frame, stored in the layer's pinned byte
 * buffer. Update first ages every live particle. ProcessLifeTime says whether the particle is
 * still before its current keyframe, StepParticle integrates it, and NextKeyFrame either ends it
 * or sets per-second rates toward the next keyframe. Each emitter context then spawns particles at
 * a fixed time interval through InitParticle, placing and aging each one by how far into the frame
 * it was due. All randomness is drawn from the shared XorshiftRandom in a fixed order, so
 * reordering draws changes which values each property gets.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5243032 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one record in ParticlesData. Update reads that byte array as
        /// Particle5242888 records, so this must match the type it casts to.
        /// </summary>
        public unsafe override int ParticleSize { get { return sizeof(Particle5242888); } }

        /// <summary>
        /// Fills a fresh record in place. delta is the share of this frame that has passed since
        /// the particle was due. Every t below is 1 − 2·NextFloat, which spreads a value over base
        /// ± variance; for NextFloat in [0,1), t lies in (−1, 1].
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242888* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            float t = 1.0f - random.NextFloat() * 2.0f;
            // Example: LifeTime 2 with LifeTimeVariance 0.5 gives a lifetime between 1.5 and 2.5
            // seconds.
            particle->LifeTime = (emitter.LifeTime) + (emitter.LifeTimeVariance) * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D positionDelta = default;
            // EmitPosition is Position moved toward PrevPosition by delta. With delta 0.8 the
            // particle starts 80% of the way there, so particles due earlier in the frame spread
            // back along the emitter's motion instead of bunching at one spot.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
            Vector2D.Multiply(in positionDelta, delta, out positionDelta);
            Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

            // The offset from the emitter function is jittered by up to ±PositionVariance and
            // shifted by EmitterPosition − origin, then passed through the 2×2 matrix only.
            // Position stays relative to EmitPosition, which carries the translation.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            position.X += ((random.NextFloat()) * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            position.Y += ((random.NextFloat()) * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees. The unit vector from CosSin goes through the
            // same matrix as the offset. No speed factor is applied here, so the length of the
            // starting velocity comes from the matrix alone.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            t = 1.0f - random.NextFloat() * 2.0f;
            // Size and frame start from keyframe 0. The NextKeyFrame call made right after
            // InitParticle then sets the rates that carry them toward keyframe 1.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance) * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = (emitter.FrameSpeed) + (emitter.FrameSpeedVariance) * t;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. ft is the reciprocal of the frame in seconds and turns
            // leftover time within the frame into a fraction for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float ft = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle5242888* particles = (Particle5242888*)ptr;
                // Holds gravity scaled by the layer scale, worked out once and shared by every
                // StepParticle call in this frame.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // A particle past its keyframe start is either removed or switched to the next
                    // keyframe; --i then makes the loop handle the same slot again.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last live record fills this slot and the count
                            // shrinks, so order is not kept. The moved record has not been updated
                            // yet and is handled by the retry.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking the frame time off cancels the re-add in the retry. Example:
                            // LifeTime 2, keyframes at 50% and 100%, elapsed 0.98, frame 0.05.
                            // Elapsed reaches 1.03 and passes 1.0, NextKeyFrame retargets to 2.0,
                            // and the retry brings elapsed to 1.03 again and steps the particle.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        --i;
                    }
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity) limit = layer.Capacity;
                ref EmitterEnvironment parameters = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds between spawns: emitCount banks time and pays
                // delta for each particle. A value of zero or less turns emission off.
                float delta = parameters.EmissionRate;
                if (delta > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext context = ref contexts[i];
                        float et = context.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (et < 0) continue;
                        // A Duration of −1 lets the context emit for as long as it lives.
                        if (parameters.Duration != -1.0f && et > parameters.Duration) continue;
                        // The window is a share of the context's lifetime and is checked only when
                        // it differs from 0..1. For example, 0.25 to 0.75 of a 4-second context
                        // emits between 1 and 3 seconds.
                        if (parameters.StartEmitTimePercent != 0.0f || parameters.EndEmitTimePercent != 1.0f)
                        {
                            float start = parameters.StartEmitTimePercent * context.LifeTime;
                            float end = parameters.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < start || context.ElapsedTime > end) continue;
                        }
                        // Example, ignoring float rounding: delta 0.02, banked 0.01, frame 0.05.
                        // That gives 0.06, which spawns three particles with leftovers 0.04, 0.02
                        // and 0; times ft these become fractions 0.8, 0.4 and 0.
                        float emitCount = context.EmitCount + timeInSeconds;
                        while (emitCount >= delta && layer.ParticlesCount < limit)
                        {
                            emitCount -= delta;
                            InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], emitCount * ft);
                            // Moves the new particle from keyframe 0 to keyframe 1 and sets its
                            // first rates; the result is not checked.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Stepping by the leftover time moves the particle as far as one
                                // born that long ago in this frame would have gone.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // This is true only when the limit stopped the loop. The modulo drops
                        // whole intervals that could not spawn, so they do not burst out later;
                        // 0.07 with delta 0.02 keeps 0.01.
                        if (emitCount >= delta) emitCount %= delta;
                        context.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before StartTimePercent ×
        /// LifeTime of its current keyframe. With LifeTime 3 and 0.5, that keyframe begins at 1.5
        /// s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5242888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Size and frame change linearly by the rates NextKeyFrame set. Gravity is added to
        /// Direction before Direction moves Position. Example: gravity (0, 10), Direction (1, 0)
        /// and 0.1 s give Direction (1, 1) and Position += (0.1, 0.1).
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242888* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false when the particle should be removed. Otherwise it moves to the next
        /// keyframe and sets rates so that each flagged property reaches that keyframe's value plus
        /// variance exactly at its start time.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242888* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1) 
            {
                // Loopback ends the particle at the last keyframe unless three things hold. Length
                // < 2 guards against a reset that would index past a one-element array. LifeTime ≤
                // 0 guards against a reset whose keyframe starts, for non-negative percents, are
                // no later than zero, which would make Update retry forever.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 previousKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide what moves toward the next one; an
            // unflagged size gets a zero rate and keeps its value.
            ParticlesFlags flags = previousKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // diff is 1 / time left until the next keyframe starts. Example: LifeTime 2, next
            // start 50%, elapsed 0.2, so diff = 1.25. SizeX 10 heading to 20 then gets 12.5 per
            // second and reaches 20 at 1.0 s.
            float diff = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float t;
            if ((flags & ParticlesFlags.SizeX) != 0) 
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (keyFrame.Size.X + (keyFrame.SizeVariance.X) * t - particle->SizeX) * diff;
            }
            else particle->DeltaSizeX = 0.0f;

            // This t is drawn in both branches. When Frame is not flagged, FrameSpeed is re-rolled
            // from the emitter rather than set to zero.
            t = (1.0f - random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0) 
            {
                particle->FrameSpeed = (keyFrame.Frame + (keyFrame.FrameVariance) * t - particle->Frame) * diff;
            }
            else particle->FrameSpeed = (emitter.FrameSpeed) + (emitter.FrameSpeedVariance) * t;
            return true;
        }
    }
}
