/*
 * Runs a particle layer whose particles carry red, green, blue and alpha colour, one size and a
 * rotation, and also move under per-particle radial and tangential acceleration plus scaled
 * gravity. Each Update ages live particles, swaps out the ones whose keyframes run out, then
 * spawns new ones from every emitter context up to the particle limit. A spawned particle gets its
 * start values in InitParticle, its first targets from NextKeyFrame and a catch-up step for the
 * part of the frame after its birth. TransformPhysicsParameters fills the shared stack context
 * once per call before any StepParticle reads it. The order of random draws fixes which value each
 * later particle receives.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{

    public unsafe class LayerUpdater1556696 : LayerUpdater
    {
        public override int ParticleSize
        {
            // The stride Update uses when it casts ParticlesData to this particle type.
            get { return sizeof(Particle1556552); }
        }

        /// <summary>
        /// delta is the share of the frame since this particle's spawn moment; it places
        /// EmitPosition on the line from the context's current position back toward its previous
        /// one.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556552* particle, float delta)
        {

                ref Emitter emitter = ref layer.Emitter;

                // Offsets here and below are base plus variance times a draw mapped to the range 1
                // to -1.
                var rv = (1.0f - random.NextFloat() * 2);

                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rv;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
                
                Vector2D v = default;
                // E.g. current (10,0), previous (0,0) and delta 0.25 give EmitPosition (7.5,0).
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
                Vector2D.Multiply(in v, delta, out v);
                
                Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);

                // The emitter shape gives a local offset; position jitter and the emitter's offset
                // from origin are added before the 2x2 transform.
                layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

                v.X = random.NextFloat();
                pos.X += (v.X * 2 - 1) * emitter.PositionVariance.X;
                pos.X += emitter.EmitterPosition.X - origin.X;

                v.Y = random.NextFloat();
                pos.Y += (v.Y * 2 - 1) * emitter.PositionVariance.Y;
                pos.Y += emitter.EmitterPosition.Y - origin.Y;

                // No translation is applied, so Position stays an offset from EmitPosition;
                // StepParticle's radial term depends on that.
                particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
                particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                rv = (1.0f - random.NextFloat() * 2);
                // Angle is in degrees and converted to radians. The unit vector goes through the
                // same 2x2 transform as the offset, and StepParticle treats the result as the
                // particle's velocity.
                MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rv), out float cosValue, out float sinValue);

                particle->Direction.X = transform.A * cosValue + transform.B * sinValue;
                particle->Direction.Y = transform.C * cosValue + transform.D * sinValue;

                rv = (1.0f - random.NextFloat() * 2);
                // Both accelerations are drawn once here and stay fixed for the particle's life.
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;

                rv = (1.0f - random.NextFloat() * 2);
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                // Start colour, size and rotation come from keyframe 0 with their own variance;
                // the targets on keyframe 1 are drawn by the caller's NextKeyFrame call.
                particle->ColorR = layer.KeyFrames[0].Color.R;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rv;
            
        }
        
        /// <summary>
        /// frameTime arrives in milliseconds; every rate below is per second. Live particles are
        /// updated before any spawning, so new ones get only the catch-up step in the emit loop.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float dt = frameTime * 0.001f;
            // Turns a leftover time into the frame share InitParticle expects.
            float odt = 1.0f / dt;

            layer.ElapsedTime += dt;

            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle1556552*)data;

                // Filled before both loops, so old and new particles in this call share the same
                // gravity.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still inside the span toward the current keyframe: apply deltas and motion
                    // for the whole dt.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], dt);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removes by moving the last particle into slot i; i-- then makes the
                            // loop handle that moved particle, which has not been aged yet this
                            // frame.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the dt that the repeated ProcessLifeTime call will add, so
                            // the particle keeps its elapsed time and is checked against the new
                            // keyframe; a single long frame can pass several keyframes this way.
                            particles[i].ElapsedTime -= dt;
                        }

                        i--;
                    }
                }
                
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // Capped by Capacity so the spawn writes stay within the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;

                // Seconds per particle: each spawn consumes this much of timeToEmit. A value of
                // zero or below spawns nothing.
                float emissionRateReversed = emitterEnv.EmissionRate;

                if (emissionRateReversed > 0)
                {

                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref var emitterContext = ref emitterContexts[j];

                        float elapsedTime = emitterContext.ElapsedTime += dt;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // -1 marks no end; otherwise contexts older than Duration stop emitting
                        // but still age.
                        if (emitterEnv.Duration != -1 && elapsedTime > emitterEnv.Duration)
                        {
                            continue;
                        }

                        // Start and end are fractions of the context's own LifeTime, e.g. 0.5 to 1
                        // of 3 s emits only from 1.5 s on; the check is skipped for 0 and 1.
                        if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // Unspent time from earlier frames plus this frame. E.g. interval 0.01 s,
                        // carried 0.004 s and dt 0.016 s give 0.020 s, two spawns with 0.010 s and
                        // 0 s left.
                        float timeToEmit = emitterContext.EmitCount + dt;

                        // Both conditions are checked for each spawn, so a full layer stops
                        // emitting mid-frame.
                        while (timeToEmit >= emissionRateReversed && layer.ParticlesCount < particleLimit)
                        {
                            timeToEmit -= emissionRateReversed;

                            // timeToEmit * odt is the birth time as a share of the frame; in the
                            // example above 0.010 s of 0.016 s gives 0.625.
                            this.InitParticle(random, layer, ref emitterContext, in origin,
                                in transform, particles + layer.ParticlesCount, timeToEmit * odt);

                            // Fills the deltas for the span toward keyframe 1 before the catch-up
                            // step uses them.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeToEmit);
                            // A zero step re-tests the same age against the new keyframe without
                            // adding time.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext,
                                    particles + layer.ParticlesCount, timeToEmit);
                                // Counting only kept particles means a discarded one is
                                // overwritten by the next spawn.
                                layer.ParticlesCount++;
                            }
                        }

                        // Only true when the limit stopped spawning; keeps the remainder below one
                        // interval so no backlog builds up.
                        if (timeToEmit >= emissionRateReversed)
                        {
                            timeToEmit %= emissionRateReversed;
                        }

                        // Frames skipped by the checks above never write here, so their time is
                        // not stored.
                        emitterContext.EmitCount = timeToEmit;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and returns true while the particle is before the start of the keyframe at
        /// KeyFrameIndex, measured as StartTimePercent times LifeTime.
        /// </summary>
        protected bool ProcessLifeTime(Particle1556552* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity by the caller's scale into the shared context once per Update.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Semi-implicit Euler: accelerations change Direction first, then Position moves by the
        /// updated Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle1556552* particle, float timeInSeconds)
        {
            // Keyframed values change by their constant per-second deltas, set when the current
            // span began.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            
            Vector2D totalDirection = Vector2D.Zero;

            Vector2D temp = default;

            // At exactly the emit point Position has no direction to normalize, so only gravity
            // applies there.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Position is measured from EmitPosition, so radial acceleration acts along the
                // line from the emit point and tangential along its perpendicular. E.g. Position
                // (3,4) gives (0.6,0.8) and tangential unit (0.8,-0.6); RadialAccel 10 gives
                // (6,8).
                Vector2D.Normalize(in particle->Position, out temp);

                // radial refers to temp itself, so scaling it overwrites temp; tangential was
                // built from temp before that.
                ref var radial = ref temp;
                var tangential = new Vector2D(temp.Y, -temp.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                totalDirection.X = radial.X + tangential.X;
                totalDirection.Y = radial.Y + tangential.Y;
            }

            totalDirection.X += context->Gravity.X;
            totalDirection.Y += context->Gravity.Y;

            // E.g. gravity (0,-10) over 0.1 s lowers Direction.Y by 1, and Position then moves by
            // the new Direction times 0.1.
            particle->Direction.X += totalDirection.X * timeInSeconds;
            particle->Direction.Y += totalDirection.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Drawn position is the fixed emit point plus the moving offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false when the particle should be removed: past the last keyframe without
        /// Loopback, with fewer than two keyframes, or with LifeTime zero or below. A looping
        /// particle restarts at keyframe 0 with ElapsedTime 0.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556552* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe the span leaves; targets come from the keyframe it
            // heads to.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // One over the seconds left until the next keyframe. E.g. next at 0.25 of a 4 s life
            // with 0.5 s elapsed leaves 0.5 s, so yearn is 2 and a size from 1 to 3 grows by 4 per
            // second.
            float yearn = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random1;
            float end;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.R + next.ColorVariance.R * random1;
                particle->DeltaColorR = (end - particle->ColorR) * yearn;
            }
            else
            {
                // With the flag cleared the value stays constant for the span.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.G + next.ColorVariance.G * random1;
                particle->DeltaColorG = (end - particle->ColorG) * yearn;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.B + next.ColorVariance.B * random1;
                particle->DeltaColorB = (end - particle->ColorB) * yearn;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.A + next.ColorVariance.A * random1;
                particle->DeltaColorA = (end - particle->ColorA) * yearn;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Size.X + next.SizeVariance.X * random1;
                particle->DeltaSizeX = (end - particle->SizeX) * yearn;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Rotate + next.RotateVariance * random1;
                particle->DeltaRotate = (end - particle->Rotate) * yearn;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
