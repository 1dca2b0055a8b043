/*
 * Advances one layer of keyframed particles per frame and emits new ones, each particle carrying
 * ColorB, ColorA, SizeX, an animation frame and its own radial and tangential acceleration. Update
 * first ages the live particles. It steps those still inside their keyframe span and passes the
 * rest to NextKeyFrame, which either aims them at the next keyframe or ends them. It then turns
 * each emitter context's accumulated time into new particles through InitParticle, and each new
 * particle gets the part of the frame left after its birth. Particles are raw structs packed at
 * the front of the pinned layer.ParticlesData buffer up to ParticlesCount, and all random values
 * come from the shared XorshiftRandom in a fixed order.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater5439608 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData as
        /// Particle5439560 pointers.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5439560);

        /// <summary>
        /// Fills a fresh particle in place for one emitter context. delta is the fraction of the
        /// frame by which the particle was born early and only places its emit point between the
        /// context's Position and PrevPosition.
        /// </summary>
        protected void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle5439560* particle,
            float delta
            )
        {
            Vector2D val1, temp1;
            ref Emitter _emitter = ref layer.Emitter;
            float gen;

            // gen maps a NextFloat value in [0, 1) to (-1, 1], so each varied value lands within
            // its variance of the base; the same mapping repeats below.
            gen = 1.0F - random.NextFloat() * 2.0F;
            particle->LifeTime = _emitter.LifeTime + (_emitter.LifeTimeVariance * gen);

            // Keyframe index 0 at age zero is the state the following NextKeyFrame call in Update
            // turns into a target of keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;

            Vector2D val2 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; a 0.016 s frame with
            // 0.008 s left over gives delta 0.5, halfway between the two.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out val2);
            Vector2D.Multiply(in val2, delta, out val2);
            Vector2D.Add(in emitterContext.Position, in val2, out particle->EmitPosition);

            // The shape offset from the emitter function gets jitter within PositionVariance and
            // the emitter's offset from origin before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out temp1);

            val1.X = random.NextFloat();

            temp1.X += ((val1.X * 2.0F) - 1.0F) * _emitter.PositionVariance.X;
            temp1.X += _emitter.EmitterPosition.X - origin.X;

            val1.Y = random.NextFloat();

            temp1.Y += ((val1.Y * 2.0F) - 1.0F) * _emitter.PositionVariance.Y;
            temp1.Y += _emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform applies, so the offset is rotated and scaled but
            // not moved. Position stays relative to EmitPosition, and RenderPosition is their sum.
            particle->Position.X = (transform.A * temp1.X) + (transform.B * temp1.Y);
            particle->Position.Y = (transform.C * temp1.X) + (transform.D * temp1.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            gen = 1.0F - random.NextFloat() * 2.0F;

            // The degree angle becomes a unit direction, goes through the same transform and is
            // scaled by the varied speed, so the transform's scale also affects velocity.
            MathHelper.CosSin(MathHelper.ToRadians(_emitter.Angle + (_emitter.AngleVariance * gen)), out var cos, out var sin);

            particle->Direction.X = (transform.A * cos) + (transform.B * sin);
            particle->Direction.Y = (transform.C * cos) + (transform.D * sin);

            gen = 1.0F - random.NextFloat() * 2.0F;

            var speed = _emitter.Speed + (_emitter.SpeedVariance * gen);

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // RadialAccel and TangentialAccel are fixed for the particle's whole life;
            // StepParticle applies them along and across its offset from EmitPosition.
            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->RadialAccel = _emitter.RadialAccel + (_emitter.RadialAccelVariance * gen);

            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->TangentialAccel = _emitter.TangentialAccel + (_emitter.TangentialAccelVariance * gen);

            // Starting values come from keyframe 0 with variance, and NextKeyFrame sets the rates
            // that change them. Each value uses its own draw, so the order of these lines fixes
            // the random sequence.
            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * gen;

            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * gen;

            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * gen;

            gen = 1.0F - random.NextFloat() * 2.0F;

            // Frame starts from keyframe 0 with variance. FrameSpeed is the per-second rate
            // StepParticle adds to it until NextKeyFrame replaces the rate.
            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * gen);
            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->FrameSpeed = _emitter.FrameSpeed + (_emitter.FrameSpeedVariance * gen);
        }

        /// <summary>
        /// frameTime is in milliseconds; framerate, the reciprocal of the frame length in seconds,
        /// turns leftover emission time into a fraction of the frame.
        /// </summary>
        public override void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime
            )
        {
            var timeInSeconds = (frameTime * 0.001F);
            var framerate = 1.0F / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the pointer valid through the update; live particles fill slots 0 to
            // ParticlesCount - 1.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle5439560*)particlesPtr;

                // A single stack context serves every StepParticle call in this update, for live
                // and newly emitted particles alike.
                PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];
                physicsCtx->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsCtx);

                // A particle still before its target keyframe's start is stepped. Otherwise it
                // advances a keyframe or is removed by copying the last live particle over it, so
                // order is not kept.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsCtx, &particles[i], timeInSeconds);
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

                        // Stepping back re-examines this slot, either the swapped-in particle or
                        // the same particle against its new keyframe, which receives no extra time
                        // because this frame's time was taken back before ProcessLifeTime adds it again.
                        i--;
                    }
                }

                // Prepare runs once per update, before any Emit call made during emission.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit wraps to a large unsigned value here and is then capped
                // to Capacity, so emission cannot push ParticlesCount beyond Capacity.
                uint currLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (currLimit > layer.Capacity)
                {
                    currLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnv.EmissionRate;

                // EmissionRate is the interval in seconds between a context's particles; a value
                // of zero or less turns off emission for the layer.
                if (emissionRate > 0.0F)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime;

                        elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means no time limit; otherwise a context stops emitting
                        // after its ElapsedTime exceeds Duration.
                        if (emitterEnv.Duration != -1.0F &&
                            elapsedTime > emitterEnv.Duration)
                        {
                            continue;
                        }

                        // The window applies only when it is narrower than 0 to 1. With a context
                        // LifeTime of 4 and percents 0.25 and 0.5, emission happens only between 1
                        // s and 2 s of the context's ElapsedTime.
                        if (emitterEnv.StartEmitTimePercent != 0.0F ||
                            emitterEnv.EndEmitTimePercent != 1.0F)
                        {
                            float st = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float et = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < st ||
                                emitterContext.ElapsedTime > et)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries the time, not a count, that earlier frames left short
                        // of one interval.
                        var elapsedEmissionTime = emitterContext.EmitCount + timeInSeconds;

                        // Each pass spends one interval, and the remainder is the new particle's
                        // age within this frame. For example, EmissionRate 0.005 with 0.002
                        // carried and a 0.016 s frame gives 0.018, which yields particles aged
                        // 0.013, 0.008 and 0.003 and carries 0.003.
                        while (elapsedEmissionTime >= emissionRate &&
                               layer.ParticlesCount < currLimit)
                        {
                            elapsedEmissionTime -= emissionRate;

                            // The particle is written into the first free slot and only becomes
                            // live when ParticlesCount is incremented, so a particle that is not
                            // kept is overwritten by the next.
                            InitParticle(
                               random,
                               layer,
                               ref emitterContext,
                               in origin,
                               in transform,
                               &particles[layer.ParticlesCount],
                               elapsedEmissionTime * framerate
                               );

                            // Sets the first target keyframe and the rates toward it; the result
                            // is ignored here.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedEmissionTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Stepping by the leftover time moves the particle to where a
                                // mid-frame birth would have put it.
                                StepParticle(
                                    in layer.PhysicsEnvironment,
                                    physicsCtx,
                                    &particles[layer.ParticlesCount],
                                    elapsedEmissionTime
                                    );

                                layer.ParticlesCount++;
                            }
                        }

                        // If the limit cut emission short, the backlog is trimmed below one
                        // interval so it does not burst out later; 0.018 with EmissionRate 0.005
                        // becomes 0.003.
                        if (elapsedEmissionTime >= emissionRate)
                        {
                            elapsedEmissionTime %= emissionRate;
                        }

                        emitterContext.EmitCount = elapsedEmissionTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and reports whether it is still before its target
        /// keyframe's start, measured as StartTimePercent of its LifeTime; LifeTime 2 and
        /// StartTimePercent 0.5 give 1 s. The age changes even when the result is false.
        /// </summary>
        protected bool ProcessLifeTime(
            Particle5439560* particle,
            KeyFrame2[] keyFrames,
            float timeInSeconds
            )
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context
            )
        {
        }

        /// <summary>
        /// Advances one particle by the given seconds. Colors, size and frame move at their rates,
        /// then acceleration is added to velocity before velocity moves the position, and the
        /// render fields are rewritten.
        /// </summary>
        protected void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle5439560* particle,
            float timeInSeconds
            )
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D grav;
            Vector2D edgeStep;
            Vector2D normPos = default;

            grav = Vector2D.Zero;

            // Acceleration is built from the unit offset from EmitPosition: RadialAccel along it
            // and TangentialAccel along it turned to (y, -x). At zero offset there is no direction
            // to normalize, so that step has no acceleration. For example, Position (3, 4) gives
            // unit (0.6, 0.8) and tangent (0.8, -0.6), and RadialAccel 10 with TangentialAccel 5
            // gives (10, 5).
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                Vector2D.Normalize(in particle->Position, out normPos);

                edgeStep = new Vector2D(normPos.Y, -normPos.X);

                normPos.X *= particle->RadialAccel;
                normPos.Y *= particle->RadialAccel;

                edgeStep.X *= particle->TangentialAccel;
                edgeStep.Y *= particle->TangentialAccel;

                grav.X = normPos.X + edgeStep.X;
                grav.Y = normPos.Y + edgeStep.Y;
            }

            particle->Direction.X += grav.X * timeInSeconds;
            particle->Direction.Y += grav.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Aims the particle at the following keyframe and sets each rate so its value reaches that
        /// keyframe's target, with variance, at the keyframe's start. It returns false, leaving the
        /// particle unchanged, when it is already at the last keyframe and cannot loop.
        /// </summary>
        protected bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle5439560* particle
            )
        {
            // At the last keyframe, the particle can loop only with Loopback on, at least two
            // keyframes and a positive LifeTime; looping restarts its clock but keeps its current
            // values.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0F;
                }
            }

            // Flags are read from the keyframe being left and targets from the one being entered,
            // so a keyframe's flags govern the span that follows it.
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            var updateFlags = nextKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            float diffTime, gen, endVal, startVal;

            // diffTime is one over the seconds remaining until the new keyframe. LifeTime 2,
            // StartTimePercent 0.5 and age 0.2 leave 0.8 s, so diffTime is 1.25, and ColorA going
            // from 1 to 0 gets DeltaColorA -1.25 per second.
            diffTime = 1.0F / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                gen = 1.0F - random.NextFloat() * 2.0F;

                endVal = keyFrame.Color.B;

                particle->DeltaColorB = (endVal + (keyFrame.ColorVariance.B * gen) - particle->ColorB) * diffTime;
            }
            else
            {
                // With the flag clear, the value stays constant during this span.
                particle->DeltaColorB = 0.0F;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                gen = 1.0F - random.NextFloat() * 2.0F;

                startVal = keyFrame.Color.A;

                particle->DeltaColorA = (startVal + (keyFrame.ColorVariance.A * gen) - particle->ColorA) * diffTime;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                gen = 1.0F - random.NextFloat() * 2.0F;

                particle->DeltaSizeX = (keyFrame.Size.X + (keyFrame.SizeVariance.X * gen) - particle->SizeX) * diffTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            // This draw is taken whether or not the Frame flag is set, so every keyframe change
            // consumes the same number of random values.
            gen = 1.0F - random.NextFloat() * 2.0F;

            // With the Frame flag set, FrameSpeed becomes the rate that reaches the target frame
            // at the keyframe's start. Without it, FrameSpeed resets to a fresh emitter speed
            // rather than stopping.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + (keyFrame.FrameVariance * gen) - particle->Frame) * diffTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * gen);
            }

            return true;
        }
    }
}
