/*
 * Updates and emits particles for a layer whose particles change ColorR, ColorB, ColorA, SizeX and
 * Rotate between keyframes. Movement has no acceleration: StepParticle adds no radial, tangential
 * or gravity term, so each particle keeps the velocity InitParticle gave it.
 * TransformPhysicsParameters leaves the context untouched. Update ages the live particles and
 * moves them through keyframes or removes them, then calls the emitter function's Prepare. It then
 * emits from each context's time backlog, catching each new particle up by its leftover time.
 */
using Evtero.Utils;
using System.Numerics;
using System.Runtime.CompilerServices;

#pragma warning disable CS0809, CS0169

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1523768 : LayerUpdater
    {
        public unsafe override int ParticleSize => sizeof(Particle1523720);

        /// <summary>
        /// Builds a new particle in the given slot. delta is the share of the frame since the
        /// particle's birth and sets where it starts between the emitter's current and previous
        /// positions. The random draws happen in a fixed order, so a seeded run repeats exactly
        /// only if that order stays the same.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1523720* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitOffset = new Vector2D();
            // The start point is interpolated backward along the emitter's movement. With Position
            // (20,10), PrevPosition (12,10) and delta 0.5, EmitPosition is (16,10).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
            Vector2D.Multiply(in emitOffset, delta, out emitOffset);
            Vector2D.Add(in emitterContext.Position, in emitOffset, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);
            rnd = random.NextFloat();
            position.X += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            position.Y += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // ColorR, ColorB, ColorA, SizeX and Rotate are taken from keyframe 0 plus a random
            // share of their variances. NextKeyFrame, called right after this in Update, turns
            // them into rates toward keyframe 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Converts the millisecond frame time to seconds, so 20 ms becomes 0.02 s. The inverse
            // is used to express each new particle's leftover time as a share of the frame.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle1523720* particles = (Particle1523720*)particlesData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // The last live particle fills the freed slot and the count drops, so
                            // the live particles always stay packed at the front of the buffer.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is taken back out because the revisit of this slot
                            // adds it again through ProcessLifeTime. The particle's age therefore
                            // grows by the frame only once, even across several keyframe changes.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Each context has its own clock. Contexts outside their Duration or emit
                        // window are skipped without touching EmitCount, so skipped time never
                        // turns into a burst later.
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime =
                                emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime =
                                emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // With rate 0.01, EmitCount 0.004 and a 0.02 s frame, emittedTime is
                        // 0.024. Two particles are born with leftovers 0.014 and 0.004, and 0.004
                        // carries over.
                        float emittedTime = emitterContext.EmitCount + timeInSeconds;
                        while (emittedTime >= emissionRate &&
                               layer.ParticlesCount < particleLimit)
                        {
                            emittedTime -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emittedTime * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emittedTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emittedTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only a limit-stopped loop leaves emittedTime at or above one interval.
                        // The modulo drops whole missed intervals and keeps the fraction.
                        if (emittedTime >= emissionRate)
                        {
                            emittedTime %= emissionRate;
                        }

                        // EmitCount holds leftover time in seconds, not a particle count; the next
                        // frame adds its time to it.
                        emitterContext.EmitCount = emittedTime;
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle1523720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Returns true while the particle's age is below the start of its target keyframe,
            // which is StartTimePercent times this particle's LifeTime. False means the segment
            // has ended.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Moves the changing values by their rates, then moves the position by the velocity over
        /// timeInSeconds.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1523720* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // radialVector stays zero, so Direction keeps the velocity set at emission and the
            // particle travels in a straight line at constant speed.
            Vector2D radialVector = new Vector2D();

            particle->Direction.X += radialVector.X * timeInSeconds;
            particle->Direction.Y += radialVector.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1523720* particle)
        {
            // Past the last keyframe the particle ends. The exception is when Loopback is set with
            // at least two keyframes and a positive LifeTime: then its index and age reset to 0
            // and it replays from keyframe 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left, read before the index advances, decides through its flags
            // which values get a nonzero rate in the coming segment.
            ParticlesFlags particlesFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            // The rate denominator is the time left until the target keyframe starts. Example: 0.8
            // of a 1 s life minus an age of 0.3 s leaves 0.5 s, so each rate is the value's change
            // times 2.
            float invTimeLeft = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd;
            if ((particlesFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.R;
                // The target is the next keyframe's ColorR plus a random share of its variance.
                // This change divided by the time left gives a rate that reaches the target as the
                // segment ends.
                particle->DeltaColorR = ((value + keyFrame.ColorVariance.R * rnd) - particle->ColorR) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.B;
                particle->DeltaColorB = ((value + keyFrame.ColorVariance.B * rnd) - particle->ColorB) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.A;
                particle->DeltaColorA = ((value + keyFrame.ColorVariance.A * rnd) - particle->ColorA) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                particle->DeltaSizeX = ((keyFrame.Size.X + keyFrame.SizeVariance.X * rnd) - particle->SizeX) * invTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                particle->DeltaRotate = ((keyFrame.Rotate + keyFrame.RotateVariance * rnd) - particle->Rotate) * invTimeLeft;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
