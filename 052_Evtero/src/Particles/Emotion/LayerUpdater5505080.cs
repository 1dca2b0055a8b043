/*
 * Advances one particle layer by a frame, with Particle5505032 structs kept in the layer's byte
 * buffer. SizeX and Rotate move toward each next keyframe by per-second deltas, Frame advances at
 * FrameSpeed, and particles fly at constant velocity. Update ages live particles with
 * ProcessLifeTime, lets NextKeyFrame open a segment or end them, moves survivors with
 * StepParticle, and then emits from active contexts through InitParticle, NextKeyFrame and a
 * partial first step.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5505080 : LayerUpdater
    {
        /// <summary>
        /// Update writes up to Capacity particles of this size into ParticlesData, so the buffer
        /// must hold at least that many.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5505032);

        /// <summary>
        /// Sets lifetime, placement, velocity, SizeX, Rotate, Frame and FrameSpeed from base values
        /// plus variance; the deltas come from NextKeyFrame. delta is the share of the frame
        /// already lived and only places EmitPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle5505032* particle, float delta)
        {
            var position = new Vector2D(0f, 0f);
            Vector2D emitterPosition;
            ref var emitter = ref layer.Emitter;

            // v = 1 - 2r maps a random fraction to a factor from 1 down to -1; r = 0.75 gives
            // -0.5.
            var v = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            particle->KeyFrameIndex = 0;

            particle->ElapsedTime = 0;

            Vector2D delta2;
            // With Position (0, 10), PrevPosition (0, 0) and delta 0.25, EmitPosition is (0, 7.5),
            // a quarter of the way back along the emitter's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterPosition);

            position.X = random.NextFloat();
            emitterPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;

            emitterPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitterPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;

            emitterPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is applied; Position stays an offset from
            // EmitPosition.
            particle->Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
            particle->Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1f - random.NextFloat() * 2f;

            // Degrees become a unit vector through the same matrix, then scaled by speed into
            // units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float x, out float y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            v = 1f - random.NextFloat() * 2f;

            var speed = emitter.Speed + emitter.SpeedVariance * v;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            v = 1f - random.NextFloat() * 2f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;

            v = 1f - random.NextFloat() * 2f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * v;

            v = 1f - random.NextFloat() * 2f;

            // The starting frame is keyframe 0's Frame with variance, so KeyFrames needs at least
            // one entry.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;

            v = 1f - random.NextFloat() * 2f;

            // FrameSpeed is in frames per second, since StepParticle multiplies it by seconds;
            // NextKeyFrame replaces it at once.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        /// <summary>
        /// frameTime is in milliseconds: 40 ms gives 0.04 s and invTimeInSeconds 25.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* ptrParticles = layer.ParticlesData)
            {
                var particles = (Particle5505032*)ptrParticles;
                // TransformPhysicsParameters writes nothing for this layer, so the context only
                // carries elapsed time.
                var pPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                
                pPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pPhysicsEnvironmentContext);
                
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, pPhysicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Ends the particle by copying the last one into slot i; particle order is
                        // not kept.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Slot i is processed again, which adds the frame time once more; this
                            // subtraction keeps the net advance to one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i now holds the same particle in its new segment or one moved from
                        // the end that has not been updated this frame.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                var particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;

                ref var enviroment = ref layer.EmitterEnvironment;
                // Seconds between emissions, since the accumulator subtracts it per particle; zero
                // or less turns emission off.
                var frequency = enviroment.EmissionRate;

                if (frequency > 0f)
                {
                    for (var emitter = 0; emitter < layer.EmittersCount; emitter++)
                    {
                        ref var emitterContext = ref emitters[emitter];

                        var duration = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (duration < 0)
                            continue;

                        if (enviroment.Duration != -1f && duration > enviroment.Duration)
                            continue;

                        // With StartEmitTimePercent 0.5 and EndEmitTimePercent 1 on a 2 s
                        // LifeTime, emission runs only from 1 s to 2 s; skipped contexts keep
                        // their EmitCount.
                        if (enviroment.StartEmitTimePercent != 0 || enviroment.EndEmitTimePercent != 1)
                        {
                            var startEmitTime = enviroment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = enviroment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Example: 0.02 carried, a 0.04 frame and EmissionRate 0.03 give 0.06, so
                        // two particles come out aged 0.03 and 0 seconds.
                        var emitTimeInSeconds = emitterContext.EmitCount + timeInSeconds;

                        while (emitTimeInSeconds >= frequency && layer.ParticlesCount < particlesLimit)
                        {
                            emitTimeInSeconds -= frequency;

                            InitParticle(random, layer, ref emitterContext, origin, transform,
                                &particles[layer.ParticlesCount], emitTimeInSeconds * invTimeInSeconds);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Only particles that survive their first partial step are counted. If
                            // that time passes a keyframe, the particle moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(
                                    layer.PhysicsEnvironment, pPhysicsEnvironmentContext,
                                    &particles[layer.ParticlesCount], emitTimeInSeconds
                                );

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit stopped the loop; the remainder keeps
                        // a backlog below one interval.
                        if (emitTimeInSeconds >= frequency)
                            emitTimeInSeconds %= frequency;

                        emitterContext.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// True while ElapsedTime is before the start of the keyframe the particle heads toward, as
        /// LifeTime times its StartTimePercent.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5505032* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Applies the deltas, advances Frame by FrameSpeed, then updates velocity before position;
        /// the acceleration here is always zero, so velocity stays constant.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5505032* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var position = Vector2D.Zero;

            particle->Direction.X += position.X * timeInSeconds;
            particle->Direction.Y += position.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false at the last keyframe unless Loopback, at least two keyframes and a
        /// positive lifetime allow a restart at keyframe 0. Otherwise the leaving keyframe's flags
        /// choose which values get a delta toward the next keyframe.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle5505032* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];

            var flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // Example: LifeTime 1, next StartTimePercent 0.75 and ElapsedTime 0.25 leave 0.5 s, so
            // invLifeTime is 2; Rotate going from 0 to 90 gets DeltaRotate 180 per second.
            var invLifeTime = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX =
                    (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * v - particle->SizeX) * invLifeTime;
            }
            else
                particle->DeltaSizeX = 0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate =
                    (nextKeyframe.Rotate + nextKeyframe.RotateVariance * v - particle->Rotate) * invLifeTime;
            }
            else
                particle->DeltaRotate = 0f;

            // This draw is made whether or not the Frame flag is set, so later random values do
            // not depend on that flag.
            var v2 = 1f - random.NextFloat() * 2f;

            // Frame going from 0 to 12 over 0.5 s gives FrameSpeed 24.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed =
                    (nextKeyframe.Frame + nextKeyframe.FrameVariance * v2 - particle->Frame) * invLifeTime;
            }
            else
            {
                // Without the flag, Frame is not held still as SizeX and Rotate are; it keeps
                // running at a fresh speed rolled from the emitter's base.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v2;
            }

            return true;
        }
    }
}
