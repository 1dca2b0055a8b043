/*
 * Drives a particle layer whose particles fade in alpha, change one size and step through sprite
 * frames while moving with an initial speed, radial and tangential acceleration and scaled
 * gravity. Update ages live particles and drops the ones whose keyframes run out, then spawns from
 * each emitter context while the particle limit allows. A new particle is set up by InitParticle,
 * given its first keyframe targets by NextKeyFrame and stepped for the part of the frame after its
 * birth. FrameSpeed is either aimed at the next keyframe's frame or redrawn from the emitter,
 * depending on the current keyframe's flags. Results depend on the order of draws from the shared
 * XorshiftRandom.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{

    public unsafe class LayerUpdater5374200 : LayerUpdater
    {
        public override int ParticleSize
        {
            // Byte size of one particle; Update treats ParticlesData as an array of this struct.
            get { return sizeof(Particle5374024); }
        }

        /// <summary>
        /// delta is the frame share elapsed since the particle's spawn moment, used to place it
        /// between the context's previous and current position.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5374024* particle, float delta)
        {

                ref Emitter emitter = ref layer.Emitter;

                // 1 - 2x spreads a draw over the range 1 to -1, so the lifetime lands within one
                // variance of its base.
                var rv = (1.0f - random.NextFloat() * 2);

                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rv;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
                
                Vector2D v = default;
                // EmitPosition = Position + (PrevPosition - Position) * delta, e.g. delta 0.5 puts
                // it halfway back along the emitter's last move.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
                Vector2D.Multiply(in v, delta, out v);
                
                Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);

                // Shape offset, jitter and the emitter's offset from origin are summed in local
                // space before the 2x2 transform.
                layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

                v.X = random.NextFloat();
                pos.X += (v.X * 2 - 1) * emitter.PositionVariance.X;
                pos.X += emitter.EmitterPosition.X - origin.X;

                v.Y = random.NextFloat();
                pos.Y += (v.Y * 2 - 1) * emitter.PositionVariance.Y;
                pos.Y += emitter.EmitterPosition.Y - origin.Y;

                // Without translation, Position remains an offset from EmitPosition, which the
                // radial term in StepParticle relies on.
                particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
                particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                rv = (1.0f - random.NextFloat() * 2);
                // Angle is given in degrees; the unit vector is turned by the same 2x2 transform
                // as the offset.
                MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rv), out float cosValue, out float sinValue);

                particle->Direction.X = transform.A * cosValue + transform.B * sinValue;
                particle->Direction.Y = transform.C * cosValue + transform.D * sinValue;
                // Scaling by speed makes Direction a velocity in units per second, which
                // StepParticle integrates.
                var speed = emitter.Speed + emitter.SpeedVariance * rv;
                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;

                // Radial and tangential accelerations are fixed per particle from here on.
                rv = (1.0f - random.NextFloat() * 2);
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;

                rv = (1.0f - random.NextFloat() * 2);
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                // Start alpha, size and frame come from keyframe 0; the next keyframe's targets
                // are set by the caller's NextKeyFrame call.
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rv;               
                
                rv = (1.0f - random.NextFloat() * 2);
                // This value is replaced when the spawn's NextKeyFrame call returns true, since
                // that method sets FrameSpeed in both branches.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
            
        }
        
        /// <summary>
        /// frameTime is in milliseconds. The live loop runs before spawning, so particles born this
        /// call are not aged twice.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float dt = frameTime * 0.001f;
            // Frame share per second, used to turn a leftover time into InitParticle's delta.
            float odt = 1.0f / dt;
            
            layer.ElapsedTime += dt;

            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5374024*)data;
                
                // Gravity is written once here and read by every StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still short of the current keyframe's start: step by the whole dt.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], dt);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove keeps live particles packed at the front. i-- revisits
                            // slot i, now holding the moved, not yet aged particle; when i was the
                            // last slot the loop simply ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Keeps the elapsed time as it was, because the repeated
                            // ProcessLifeTime call adds dt again; the particle is then tested
                            // against its new keyframe.
                            particles[i].ElapsedTime -= dt;
                        }

                        i--;
                    }
                }
                
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // Never above Capacity, so every spawn slot lies inside ParticlesData.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;

                // Spacing in seconds between spawns; zero or below disables emission for all
                // contexts.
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

                        // -1 means emit for the context's whole life; past Duration the context
                        // only ages.
                        if (emitterEnv.Duration != -1 && elapsedTime > emitterEnv.Duration)
                        {
                            continue;
                        }

                        // Window bounds are fractions of the context's LifeTime, e.g. 0 to 0.2 of
                        // 5 s emits only in the first second.
                        if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // E.g. interval 0.005 s, carried 0.003 s, dt 0.016 s: 0.019 s yields three
                        // spawns with 0.014, 0.009 and 0.004 s left, and 0.004 s is carried on.
                        float timeToEmit = emitterContext.EmitCount + dt;

                        // Checked before each spawn, so reaching the limit stops this context at
                        // once.
                        while (timeToEmit >= emissionRateReversed && layer.ParticlesCount < particleLimit)
                        {
                            timeToEmit -= emissionRateReversed;

                            // timeToEmit * odt is the birth moment as a share of the frame, e.g.
                            // 0.009 s of 0.016 s gives 0.5625.
                            this.InitParticle(random, layer, ref emitterContext, in origin,
                                in transform, particles + layer.ParticlesCount, timeToEmit * odt);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                particles + layer.ParticlesCount);

                            // Catch-up step for the time since the particle's spawn point. If that
                            // time passes a keyframe, the particle moves on to its next keyframe as
                            // a live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeToEmit);
                            // Re-tests the same age against each newly reached keyframe without
                            // adding time.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext,
                                    particles + layer.ParticlesCount, timeToEmit);
                                // An uncounted particle's slot is reused by the next spawn.
                                layer.ParticlesCount++;
                            }
                        }

                        // Happens only after the limit stopped spawning; drops whole intervals so
                        // less than one is carried.
                        if (timeToEmit >= emissionRateReversed)
                        {
                            timeToEmit %= emissionRateReversed;
                        }

                        emitterContext.EmitCount = timeToEmit;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the keyframe at
        /// KeyFrameIndex, whose start is StartTimePercent times LifeTime.
        /// </summary>
        protected bool ProcessLifeTime(Particle5374024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity scaled by the caller's scale, shared by all particles stepped in this
            // Update.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Same motion integration as the other updaters with radial and tangential terms:
        /// Direction first, then Position with the new Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle5374024* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // Frame advances linearly by FrameSpeed per second, e.g. 12 per second over 0.25 s
            // adds 3.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            
            Vector2D totalDirection = Vector2D.Zero;

            Vector2D temp = default;

            // The radial direction is undefined at the emit point itself, so only gravity acts
            // there.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out temp);

                // radial aliases temp, so scaling it overwrites temp; tangential, the
                // perpendicular (y, -x), was copied out first.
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

            // Accelerations change the velocity first; the position step then uses the new
            // velocity.
            particle->Direction.X += totalDirection.X * timeInSeconds;
            particle->Direction.Y += totalDirection.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false to remove the particle: past the last keyframe without Loopback, with
        /// fewer than two keyframes, or with a non-positive LifeTime. Looping restarts at keyframe
        /// 0 with ElapsedTime 0.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5374024* particle)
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
            // Flags of the keyframe being left choose which values change; the targets come from
            // the next keyframe.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // One over the seconds until the next keyframe, so each delta lands its value on the
            // target then. E.g. 0.4 s left gives yearn 2.5; alpha from 0 to 1 rises by 2.5 per
            // second.
            float yearn = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random1;
            float end;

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

            // Drawn whether or not the Frame flag is set, so both branches use up the same number
            // of random values.
            random1 = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                end = next.Frame + next.FrameVariance * random1;
                // Aims Frame at the drawn target, e.g. from 2 to 10 with yearn 2 gives 16 frames
                // per second.
                particle->FrameSpeed = (end - particle->Frame) * yearn;
            }
            else
            {             
                // Without the flag the frame runs at a speed redrawn from the emitter's base and
                // variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
            }

            return true;
        }
    }
}
