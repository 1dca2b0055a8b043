/*
 * Advances one particle layer by a frame and emits new particles into it, for records with R, G, B
 * and A color, SizeX, a speed and radial and tangential accelerations. Update first ages every
 * live particle, advancing its key frame or swap-removing it, and then lets each emitter context
 * spend its banked time on new particles. InitParticle seeds a record, and NextKeyFrame turns the
 * gap to the next key frame into per-second deltas. StepParticle applies those deltas plus radial,
 * tangential and scaled gravity forces.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1294584 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record of the type that Update reads layer.ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1294408);

        /// <summary>
        /// Fills a fresh record in place. delta is the fraction of the frame left after this
        /// particle's spawn moment. Key frame index and elapsed time start at zero, so the caller
        /// must call NextKeyFrame afterwards to set the first deltas.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1294408* particle, float delta)
        {
            Vector2D vector;
            Vector2D localPosition;

            ref Emitter emitter = ref layer.Emitter;

            // Maps a NextFloat sample in [0, 1) to a factor in (-1, 1]. For example, LifeTime 3,
            // LifeTimeVariance 1 and a sample of 0.25 give rnd 0.5 and a lifetime of 3.5 seconds.
            float rnd = 1 - (random.NextFloat() * 2);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D tmp2 = new Vector2D();

            // Blends from the context's current position back toward PrevPosition by delta.
            // Particles spawned earlier in the frame have more leftover time, so they start nearer
            // the old position of a moving emitter.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp2);
            Vector2D.Multiply(in tmp2, delta, out tmp2);
            Vector2D.Add(in emitterContext.Position, in tmp2, out particle->EmitPosition);

            // The emitter function gives the local spawn offset. Each axis then gets up to ±
            // PositionVariance of uniform jitter and a shift by the emitter position relative to
            // origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out localPosition);

            vector.X = random.NextFloat();

            localPosition.X += ((vector.X * 2) - 1) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();

            localPosition.Y += ((vector.Y * 2) - 1) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied here. EmitPosition supplies the
            // translation when RenderPosition is formed.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1 - (random.NextFloat() * 2);

            // Angle and AngleVariance are in degrees. The resulting unit vector is passed through
            // the same 2x2 transform as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float worldA, out float worldB);

            particle->Direction.X = transform.A * worldA + transform.B * worldB;
            particle->Direction.Y = transform.C * worldA + transform.D * worldB;

            rnd = 1 - (random.NextFloat() * 2);

            // Scaling by the sampled speed makes Direction the starting velocity that StepParticle
            // adds to Position every second.
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1 - (random.NextFloat() * 2);
            // Radial and tangential accelerations are drawn once per particle and stay fixed for
            // its whole life.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            rnd = 1 - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            // Starting colors and size come from key frame 0 plus variance. Their deltas are set
            // later by NextKeyFrame.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            rnd = 1 - (random.NextFloat() * 2);

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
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
                Particle1294408* particles = (Particle1294408*)particlesDataPtr;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                // Gravity is scaled once per frame here, before any StepParticle call reads it.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Swap-remove: a dead particle is overwritten by the last one, and i is stepped
                // back so the moved particle is processed in this pass. A particle that only
                // changed key frame is also revisited, with its frame time taken back first, so
                // ElapsedTime is added once and then it steps.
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

                // Called once per frame, after aging and before InitParticle calls Emit.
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

                        // -1 disables the Duration limit. Otherwise the context stops emitting
                        // once its elapsed time exceeds Duration.
                        if (environment.Duration != -1)
                        {
                            if (elapsedTime > environment.Duration)
                            {
                                continue;
                            }
                        }

                        // Limits emission to a window of the context's LifeTime, and the default 0
                        // to 1 skips the check. For example, LifeTime 4, start 0.25 and end 0.5
                        // emit only between 1 and 2 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float aboveTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float underTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < aboveTime || emitterContext.ElapsedTime > underTime)
                            {
                                continue;
                            }
                        }

                        // Banked time pays emissionRate seconds per particle. For example, 0.002
                        // banked plus a 0.02 frame at rate 0.005 gives 0.022, which spawns four
                        // particles and leaves 0.002.
                        emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // In that example the leftovers are 0.017, 0.012, 0.007 and 0.002, so
                            // the deltas are 0.85, 0.6, 0.35 and 0.1 of the frame.
                            float delta = emitCount * perTimeInSecond;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], delta);

                            // This call sets up the first interpolation segment. Its return value
                            // is ignored, so a layer with a single key frame relies on
                            // ProcessLifeTime rejecting the particle.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // This runs only when the particle limit stopped the loop. The modulo
                        // drops whole intervals so a backlog is not emitted later; for example,
                        // 0.022 at rate 0.005 keeps 0.002.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        // Contexts skipped by any continue above keep their earlier EmitCount.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of the key
        /// frame that KeyFrameIndex points at. For example, LifeTime 3 and StartTimePercent 0.4
        /// stay true until 1.2 seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1294408* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the per-second color and size deltas and then builds the force. Direction is
        /// updated before Position, so this step's acceleration already moves the particle.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294408* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D force = Vector2D.Zero;
            Vector2D radius = default;

            // Both extra forces follow the offset from EmitPosition, which cannot be normalized at
            // zero. A particle exactly at its emit point gets only gravity this step.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // tangent is radius turned a quarter turn. For example, Position (3, 4) gives
                // radius (0.6, 0.8) and tangent (0.8, -0.6); RadialAccel 10 with TangentialAccel 0
                // gives a force of (6, 8) that pushes the particle away from its emit point.
                Vector2D.Normalize(in particle->Position, out radius);
                Vector2D tangent = new Vector2D(radius.Y, -radius.X);

                radius.X *= particle->RadialAccel;
                radius.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                force.X = radius.X + tangent.X;
                force.Y = radius.Y + tangent.Y;
            }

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
        /// Advances KeyFrameIndex and gives each value flagged on the key frame being left a delta
        /// that reaches its new target at the next key frame's start. Unflagged values hold still.
        /// At the last key frame it either loops back to key frame 0 with elapsed time reset or
        /// returns false, and the caller then drops the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294408* particle)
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
            // The flags of the frame being left decide which values move during the segment that
            // follows it.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            // The next key frame.
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the inverse of the seconds left until the target key frame. For example,
            // StartTimePercent 1, LifeTime 3 and ElapsedTime 1.2 leave 1.8 seconds, so ColorR
            // moving from 0.1 to 1 gets a delta of 0.5 per second.
            float toTimeScale = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd, nextValue;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.R;
                particle->DeltaColorR = (nextValue + nextKeyframe.ColorVariance.R * rnd - particle->ColorR) * toTimeScale;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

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

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1 - (random.NextFloat() * 2);
                nextValue = nextKeyframe.Color.B;
                particle->DeltaColorB = (nextValue + nextKeyframe.ColorVariance.B * rnd - particle->ColorB) * toTimeScale;
            }
            else
            {
                particle->DeltaColorB = 0;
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

            return true;
        }
    }
}
