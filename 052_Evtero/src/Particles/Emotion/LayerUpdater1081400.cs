/*
 * Advances one particle layer each frame, tracking a green colour channel and a horizontal size,
 * with nothing acting on velocity. Update first ages every live particle in the packed
 * ParticlesData buffer, hands it to NextKeyFrame when its current segment ends, and drops it when
 * no keyframe is left. It then runs each emitter context's time accumulator to add new particles
 * at the end of the buffer. A new particle passes through InitParticle, NextKeyFrame and
 * ProcessLifeTime in that order, and reaches StepParticle only if it is kept. All of these work on
 * the particle in place through a pointer.
 */
using Evtero.Utils;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1081400 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle; Update reinterprets ParticlesData as a packed array of
        /// this struct.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1081352);

        /// <summary>
        /// Fills a new particle at keyframe 0. Each random term turns a draw r into 1 - 2r, so r =
        /// 0.25 gives 0.5, and LifeTime 2 with LifeTimeVariance 0.4 then gives 2.2 seconds. delta
        /// is the fraction of this frame that passed after the particle was emitted.
        /// layer.KeyFrames needs at least one entry, because index 0 is read.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1081352* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float t = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            // Calculate the real emit position (lerped with delta)
            Vector2D emitPosition, tmp;
            // EmitPosition = Position + (PrevPosition - Position) * delta, which spreads the
            // emitter's movement this frame over the particles: delta 0.25 puts the particle a
            // quarter of the way back toward last frame's position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);
            // Calculate the position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out tmp);
            emitPosition.X = random.NextFloat();
            tmp.X += (emitPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            tmp.X += emitter.EmitterPosition.X - origin.X;
            emitPosition.Y = random.NextFloat();
            tmp.Y += (emitPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            tmp.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the offset goes through the 2x2 transform [A B; C D], so rotation and scale
            // affect where the particle spawns around EmitPosition but not EmitPosition itself.
            particle->Position.X = transform.A * tmp.X + transform.B * tmp.Y;
            particle->Position.Y = transform.C * tmp.X + transform.D * tmp.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Calculate the direction
            t = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The unit direction is rotated by the same transform and then
            // scaled by the random speed, so Direction is a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            t = 1.0f - random.NextFloat() * 2.0f;
            float velocity = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;

            t = 1.0f - random.NextFloat() * 2.0f;
            // The starting colour and size are keyframe 0's values plus variance; NextKeyFrame
            // later sets the rates that move them toward keyframe 1.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;
            // Calculate original size
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // Convert the frameTime from milliseconds to seconds
            float timeInSeconds = frameTime * 0.001f;
            // Reciprocal used to turn a new particle's leftover seconds into a fraction of this
            // frame for InitParticle.
            float invtimeInSeconds = 1.0f / timeInSeconds;
            // Increase the layer total elapsed time
            layer.ElapsedTime += timeInSeconds;

            // Pins the byte array so the particle pointer stays valid for the whole update.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle1081352* buffer = (Particle1081352*)pParticlesData;

                // Calculate the physic parameters
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                // A single context built once here is shared by every StepParticle call in this
                // frame.
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);
                // Step particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and returns true while the particle has
                    // not yet reached its target keyframe; only such a particle is moved.
                    if (ProcessLifeTime(&buffer[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[i]))
                        {
                            // Swap-remove: the last particle fills the freed slot, so buffer order
                            // is not kept, and the i-- below processes the moved particle in this
                            // same pass.
                            layer.ParticlesCount--;
                            buffer[i] = buffer[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time that ProcessLifeTime added, so the retry adds it
                            // once. Example: LifeTime 2 and keyframe percents 0, 0.5, 1. At 0.99 s
                            // a 0.016 s frame reaches 1.006, which is past 1.0, so the particle
                            // moves on to the 2.0 s keyframe, goes back to 0.99, and the retry
                            // reaches 1.006 and steps. After a loopback this leaves -0.016, and
                            // the retry brings it back to 0.
                            buffer[i].ElapsedTime -= timeInSeconds;
                        }
                        // Reruns this slot: after a removal it holds a different particle, and
                        // after a keyframe change the same particle is checked against its new
                        // target.
                        i--;
                    }
                }
                // Emit the new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The cap is the smaller of ParticleLimit and Capacity; the uint cast turns a
                // negative ParticleLimit into a very large value, so Capacity applies then.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // EmissionRate is seconds per particle. A rate of zero or less ends Update here,
                // after existing particles were already stepped, so only emission stops.
                if (emissionRate <= 0.0f)
                {
                    return;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0)
                    {
                        continue;
                    }
                    // Check the total elapsed time
                    if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                    {
                        // A Duration of -1 means no end; otherwise the context stops emitting
                        // after Duration seconds. A skipped context keeps its EmitCount as it was.
                        continue;
                    }
                    // Check the emit time
                    if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                    {
                        // The window is a share of the context's own LifeTime: with LifeTime 4 and
                        // percents 0.25 and 0.75, the context emits only from 1 s to 3 s.
                        float startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
                        {
                            continue;
                        }
                    }

                    // EmitCount carries leftover seconds between frames. Example: rate 0.005,
                    // carried 0.002 and a 0.016 s frame give 0.018. Three particles come out, with
                    // 0.013, 0.008 and 0.003 s left, and 0.003 is stored.
                    float countOfEmits = emitterContext.EmitCount + timeInSeconds;
                    while (countOfEmits >= emissionRate && layer.ParticlesCount < particleLimit)
                    {
                        countOfEmits -= emissionRate;
                        // Init a new particle
                        InitParticle(random, layer, ref emitterContext, origin, transform, &buffer[layer.ParticlesCount], countOfEmits * invtimeInSeconds);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, countOfEmits);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            // Step the partiicle
                            StepParticle(layer.PhysicsEnvironment, environmentContext, &buffer[layer.ParticlesCount], countOfEmits);
                            // A particle that is not kept leaves the count unchanged, so the next
                            // emission overwrites the same slot.
                            layer.ParticlesCount++;
                        }
                    }

                    if (countOfEmits >= emissionRate)
                    {
                        // Reached only when the limit stopped the loop. The modulo drops whole
                        // waiting intervals so they do not burst out in a later frame; for
                        // example, 0.018 % 0.005 keeps 0.003.
                        countOfEmits %= emissionRate;
                    }

                    emitterContext.EmitCount = countOfEmits;
                }
            }
        }

        /// <summary>
        /// Compares the particle's time with the absolute end of its segment, which is the target
        /// keyframe's StartTimePercent times the particle's LifeTime; true means it is still inside
        /// the segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1081352* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        { }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1081352* particle, float timeInSeconds)
        {
            // Colour and size change linearly at the per-second rates that NextKeyFrame set.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Step velocity
            Vector2D acceleration = Vector2D.Zero;

            // Acceleration stays zero in this layer, so Direction keeps its launch velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // Step position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // RenderPosition is the emit point plus the offset travelled so far.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves to the next keyframe and sets per-second rates that bring each flagged property to
        /// the target value plus a random variance exactly when the target time is reached. The
        /// flags come from the keyframe being left, not from the target. Returns false when the
        /// particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1081352* particle)
        {
            // Past the last keyframe the particle ends unless Loopback is on. With fewer than two
            // keyframes, or no lifetime, it ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    // Loopback starts again from keyframe 0 with time reset. Properties keep their
                    // current values, so the next segment begins where the last one ended.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 start = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = start.UpdateFlags;
            particle->KeyFrameIndex++;

            float t, variance, targetColor;
            ref KeyFrame2 target = ref keyframes[particle->KeyFrameIndex];
            // t is the reciprocal of the seconds left to the target. Example: target at 1.0 s and
            // elapsed 0.2 s give t = 1.25, so SizeX going from 10 to 20 gets DeltaSizeX 12.5 per
            // second and reaches 20 after 0.8 s.
            t = 1.0f / (target.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                targetColor = target.Color.G;
                particle->DeltaColorG = (targetColor + target.ColorVariance.G * variance - particle->ColorG) * t;
            }
            else
            {
                // A property without its flag stays constant through this segment.
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (target.Size.X + target.SizeVariance.X * variance - particle->SizeX) * t;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
