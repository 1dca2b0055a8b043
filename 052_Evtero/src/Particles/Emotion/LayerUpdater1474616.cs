/*
 * Advances one particle layer by a frame and emits new particles into it, for records whose G and
 * A color, SizeX and Rotate change between key frames. Update ages live particles first, calling
 * NextKeyFrame at each key frame boundary and swap-removing a particle when it reports the end. It
 * then spends each emitter context's banked time on new particles set up by InitParticle. No force
 * acts on these particles: TransformPhysicsParameters is empty and StepParticle adds a zero force,
 * so each particle keeps its emitted velocity.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1474616 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record of the type that Update reads layer.ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1474568);

        /// <summary>
        /// Fills a fresh record in place. delta is the fraction of the frame left after the spawn
        /// moment, and it places the particle between the context's current and previous positions.
        /// The caller must then call NextKeyFrame, since no deltas are set here.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1474568* particle, float delta)
        {
            Vector2D vector;
            Vector2D localPosition;

            ref Emitter emitter = ref layer.Emitter;

            // A NextFloat sample in [0, 1) becomes a factor in (-1, 1], so each variance spreads
            // to both sides of its base.
            float rnd = 1 - (random.NextFloat() * 2);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D tmp2 = new Vector2D();

            // With delta 0.5 the emit position lies halfway between Position and PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp2);
            Vector2D.Multiply(in tmp2, delta, out tmp2);
            Vector2D.Add(in emitterContext.Position, in tmp2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out localPosition);

            vector.X = random.NextFloat();

            localPosition.X += ((vector.X * 2) - 1) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();

            localPosition.Y += ((vector.Y * 2) - 1) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2x2 transform rotates or scales the offset, and EmitPosition adds the
            // translation in RenderPosition.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1 - (random.NextFloat() * 2);

            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float worldA, out float worldB);

            particle->Direction.X = transform.A * worldA + transform.B * worldB;
            particle->Direction.Y = transform.C * worldA + transform.D * worldB;

            rnd = 1 - (random.NextFloat() * 2);

            // Speed ± SpeedVariance scales the transformed direction into a velocity. With no
            // force here, that velocity stays the same for the particle's whole life.
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            // Rotate starts from key frame 0 plus variance. Its rate, DeltaRotate, is set only by
            // NextKeyFrame.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;
        }

        /// <summary>
        /// Aging runs before emission, so new particles are aged only by their own leftover time.
        /// frameTime arrives in milliseconds.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float perTimeInSecond = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle1474568* particles = (Particle1474568*)particlesDataPtr;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // A removed particle is replaced by the last record, and i is stepped back so that
                // record is processed too. After a key frame change the frame time is taken off
                // before the revisit adds it again, so the particle ages once.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps ParticlesCount, the write index for new records,
                // inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; ++e)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];

                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        float emitCount;

                        // -1 means the context emits with no time limit.
                        if (environment.Duration != -1)
                        {
                            if (elapsedTime > environment.Duration)
                            {
                                continue;
                            }
                        }

                        // The default window of 0 to 1 skips the check. Otherwise emission happens
                        // only between those fractions of the context's LifeTime.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float aboveTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float underTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < aboveTime || emitterContext.ElapsedTime > underTime)
                            {
                                continue;
                            }
                        }

                        // Each emissionRate seconds of banked time yields one particle. For
                        // example, 0.03 banked plus a 0.016 frame at rate 0.02 gives 0.046, which
                        // spawns two particles with leftovers 0.026 and 0.006.
                        emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // Leftover time over frame time, for example 0.026 / 0.016 = 1.625.
                            // That is more than one frame back, so the blend in InitParticle
                            // reaches past PrevPosition.
                            float delta = emitCount * perTimeInSecond;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], delta);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle ages by its leftover time and moves through any key
                            // frames it has passed. If NextKeyFrame runs out, the slot is not
                            // counted and is reused.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit ended the loop. The modulo keeps
                        // less than one interval so a backlog is not emitted later.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        // Skipped contexts keep their earlier EmitCount.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of its target
        /// key frame. The target is the key frame KeyFrameIndex points at after NextKeyFrame.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1474568* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Nothing is set here, and StepParticle in this updater never reads the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Applies the per-second color, size and rotation deltas. It then moves Position by
        /// Direction, so motion is in a straight line at constant speed.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1474568* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // Rotate changes at a constant rate within a segment. For example, DeltaRotate 90 over
            // 0.016 seconds adds 1.44.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // force stays zero, so the two Direction updates below leave it unchanged.
            Vector2D force = Vector2D.Zero;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Advances KeyFrameIndex and gives each value flagged on the key frame being left a delta
        /// that reaches its new target at the next key frame's start. Unflagged values hold still.
        /// At the last key frame it loops back to key frame 0 when allowed; otherwise it returns
        /// false.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1474568* particle)
        {
            // Check the last KeyFrame.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs two or more key frames and a positive lifetime, because key frame
                // times are fractions of that lifetime.
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            // The next key frame.
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the inverse of the seconds left until the target key frame. For example,
            // StartTimePercent 0.5, LifeTime 2 and ElapsedTime 0.5 leave 0.5 seconds, so the
            // factor is 2.
            float toTimeScale = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd, nextValue;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.G;
                particle->DeltaColorG = (nextValue + nextKeyframe.ColorVariance.G * rnd - particle->ColorG) * toTimeScale;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.A;
                particle->DeltaColorA = (nextValue + nextKeyframe.ColorVariance.A * rnd - particle->ColorA) * toTimeScale;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rnd - particle->SizeX) * toTimeScale;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Continuing that example, Rotate moving from 0 to 45 with no variance gets
            // DeltaRotate 90 per second.
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * rnd - particle->Rotate) * toTimeScale;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
