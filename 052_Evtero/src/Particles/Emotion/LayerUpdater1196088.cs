/*
 * Advances one layer of keyframed particles each frame and emits new ones, each particle carrying
 * ColorR, ColorA and SizeX and moving at a constant velocity. Update first ages every live
 * particle through ProcessLifeTime. It steps those still inside their keyframe span with
 * StepParticle and passes the rest to NextKeyFrame, which either aims them at the next keyframe or
 * ends them. It then turns each emitter context's accumulated time into new particles through
 * InitParticle, and each new particle is aged by the part of the frame left after its birth.
 * Particles are raw structs packed at the front of the pinned layer.ParticlesData buffer up to
 * ParticlesCount, and every random value comes from the shared XorshiftRandom in a fixed order.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1196088 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update indexes ParticlesData as Particle1196040
        /// pointers, so records sit at this stride.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1196040);

        /// <summary>
        /// Fills a fresh particle record for one emitter context. delta is the fraction of the
        /// frame by which the particle was born early, and it is used only to place its emit point
        /// between the context's Position and PrevPosition.
        /// </summary>
        protected void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1196040* particle,
            float delta
            )
        {
            Vector2D val1, temp1;
            ref Emitter _emitter = ref layer.Emitter;
            float gen;

            // gen maps a NextFloat value in [0, 1) to (-1, 1], so LifeTime lands within
            // LifeTimeVariance of the emitter's LifeTime; every varied value below uses the same
            // mapping.
            gen = 1.0F - random.NextFloat() * 2.0F;
            particle->LifeTime = _emitter.LifeTime + (_emitter.LifeTimeVariance * gen);

            // Index 0 with zero age is the state NextKeyFrame expects; the NextKeyFrame call made
            // right after this in Update aims the particle at keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;

            Vector2D val2 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, a 0.016 s
            // frame with 0.004 s left over gives delta 0.25, so the particle starts a quarter of
            // the way from Position toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out val2);
            Vector2D.Multiply(in val2, delta, out val2);
            Vector2D.Add(in emitterContext.Position, in val2, out particle->EmitPosition);

            // The emitter function supplies a shape offset in temp1. Jitter within
            // PositionVariance and the emitter's offset from origin are added to it before the
            // transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out temp1);

            val1.X = random.NextFloat();

            temp1.X += ((val1.X * 2.0F) - 1.0F) * _emitter.PositionVariance.X;
            temp1.X += _emitter.EmitterPosition.X - origin.X;

            val1.Y = random.NextFloat();

            temp1.Y += ((val1.Y * 2.0F) - 1.0F) * _emitter.PositionVariance.Y;
            temp1.Y += _emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
            // but not translated. Position stays relative to EmitPosition, and RenderPosition is
            // their sum.
            particle->Position.X = (transform.A * temp1.X) + (transform.B * temp1.Y);
            particle->Position.Y = (transform.C * temp1.X) + (transform.D * temp1.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            gen = 1.0F - random.NextFloat() * 2.0F;

            // Angle and AngleVariance are in degrees. The unit direction goes through the same
            // transform as the offset and is then multiplied by the varied speed, so the
            // transform's scale also changes the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(_emitter.Angle + (_emitter.AngleVariance * gen)), out var cos, out var sin);

            particle->Direction.X = (transform.A * cos) + (transform.B * sin);
            particle->Direction.Y = (transform.C * cos) + (transform.D * sin);

            gen = 1.0F - random.NextFloat() * 2.0F;

            var speed = _emitter.Speed + (_emitter.SpeedVariance * gen);

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Starting values come from keyframe 0 plus variance, and NextKeyFrame later sets the
            // rates that move them. Each value takes its own random draw, so reordering these
            // lines changes every following particle for a given seed.
            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * gen;

            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * gen;

            gen = 1.0F - random.NextFloat() * 2.0F;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * gen;
        }

        /// <summary>
        /// frameTime is in milliseconds. framerate is the reciprocal of the frame length in seconds
        /// and turns leftover emission time into a fraction of the frame.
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

            // Pinning keeps the pointer valid for the whole update; live particles occupy slots 0
            // to ParticlesCount - 1.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle1196040*)particlesPtr;

                // One physics context lives on the stack for this call and is shared by every
                // StepParticle call below, for both live and new particles.
                PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];
                physicsCtx->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsCtx);

                // A particle whose age is still before its target keyframe's start is stepped.
                // Otherwise it moves to its next keyframe, or it is removed by copying the last
                // live particle into its slot, so particle order is not preserved.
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
                            // This frame's time is taken back because ProcessLifeTime adds it
                            // again when the slot is re-examined.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Stepping back revisits this slot, which now holds either the particle
                        // swapped in from the end or the same particle aimed at its next keyframe.
                        // A particle that has passed that keyframe too advances again. If the
                        // removed particle was the last, i then equals the new count and the loop
                        // ends.
                        i--;
                    }
                }

                // Prepare runs once per update, before any Emit call made through InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit wraps to a large unsigned value in this cast and is
                // then capped to Capacity, so emission never lifts ParticlesCount past Capacity.
                uint currLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (currLimit > layer.Capacity)
                {
                    currLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnv.EmissionRate;

                // EmissionRate is the interval in seconds between particles of one context; zero
                // or less disables emission for the whole layer.
                if (emissionRate > 0.0F)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime;

                        elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 lets the context emit without a time limit; otherwise
                        // it stops once its ElapsedTime passes Duration.
                        if (emitterEnv.Duration != -1.0F &&
                            elapsedTime > emitterEnv.Duration)
                        {
                            continue;
                        }

                        // The window is checked only when it is not the full span 0 to 1. For
                        // example, with a context LifeTime of 4, StartEmitTimePercent 0.25 and
                        // EndEmitTimePercent 0.5, the context emits only while its ElapsedTime is
                        // between 1 s and 2 s.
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

                        // EmitCount holds time carried over from earlier frames that did not yet
                        // add up to one interval; it is not a particle count.
                        var elapsedEmissionTime = emitterContext.EmitCount + timeInSeconds;

                        // Each pass spends one interval, and what remains is how long the particle
                        // has existed within this frame. For example, with EmissionRate 0.005,
                        // 0.002 carried and a 0.016 s frame, the total of 0.018 yields particles
                        // aged 0.013, 0.008 and 0.003, and 0.003 is carried over.
                        while (elapsedEmissionTime >= emissionRate &&
                               layer.ParticlesCount < currLimit)
                        {
                            elapsedEmissionTime -= emissionRate;

                            // The particle is built directly in the first free slot. It becomes
                            // live only when ParticlesCount is incremented below, so a particle
                            // that is not kept is overwritten by the next one.
                            InitParticle(
                               random,
                               layer,
                               ref emitterContext,
                               in origin,
                               in transform,
                               &particles[layer.ParticlesCount],
                               elapsedEmissionTime * framerate
                               );

                            // This sets the particle's first target keyframe and the rates toward
                            // it; its result is not checked here.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedEmissionTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Stepping by the leftover time puts the particle where it would
                                // be had it been born mid-frame.
                                StepParticle(
                                    in layer.PhysicsEnvironment,
                                    physicsCtx,
                                    &particles[layer.ParticlesCount],
                                    elapsedEmissionTime
                                    );

                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stopped emission early, the backlog is cut below one
                        // interval so it is not released later as a burst; for example, 0.018 with
                        // EmissionRate 0.005 becomes 0.003.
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
        /// Adds the time to the particle's age and reports whether the particle is still before the
        /// start of the keyframe it is heading to. That start is StartTimePercent of the particle's
        /// own LifeTime: LifeTime 2 and StartTimePercent 0.5 put the boundary at 1 s. The age
        /// changes even when the result is false.
        /// </summary>
        protected bool ProcessLifeTime(
            Particle1196040* particle,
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
        /// Advances one particle by the given seconds. The animated values move at the rates
        /// NextKeyFrame set, then velocity and position are integrated, with velocity updated
        /// before it moves the position. The render fields are rewritten from the working values.
        /// </summary>
        protected void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle1196040* particle,
            float timeInSeconds
            )
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D grav;

            grav = Vector2D.Zero;

            particle->Direction.X += grav.X * timeInSeconds;
            particle->Direction.Y += grav.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle's target to the following keyframe and sets each per-second delta so
        /// that the value reaches that keyframe's target, with variance, at the keyframe's start
        /// time. It returns false, leaving the particle unchanged, when no keyframe follows and
        /// looping is not possible.
        /// </summary>
        protected bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1196040* particle
            )
        {
            // When the last keyframe has been reached, either stop or loop back to keyframe 0 with
            // the clock reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }
                else
                {
                    // Looping does not reset the animated values; they continue from where they
                    // are toward keyframe 1.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0F;
                }
            }

            // UpdateFlags come from the keyframe being left, while the targets come from the
            // keyframe being entered, so a keyframe's flags decide what animates during the span
            // after it.
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            var updateFlags = nextKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            float diffTime, gen, endVal, startVal;

            // diffTime is the reciprocal of the seconds left until the new keyframe starts. For
            // example, LifeTime 2, StartTimePercent 0.5 and age 0.2 leave 0.8 s, so diffTime is
            // 1.25, and moving ColorA from 1 toward 0 gives DeltaColorA of -1.25 per second.
            diffTime = 1.0F / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                gen = 1.0F - random.NextFloat() * 2.0F;

                endVal = keyFrame.Color.R;

                particle->DeltaColorR = (endVal + (keyFrame.ColorVariance.R * gen) - particle->ColorR) * diffTime;
            }
            else
            {
                // A cleared flag holds the value constant through this span.
                particle->DeltaColorR = 0.0F;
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

            return true;
        }
    }
}
