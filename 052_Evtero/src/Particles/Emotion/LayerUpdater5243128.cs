/*
 * Advances one particle layer per frame for particles that carry SizeX, an animation Frame with
 * its FrameSpeed, and their own radial and tangential accelerations besides gravity. Update steps
 * or retires the live particles packed in ParticlesData, swapping ended ones out, and then spawns
 * new ones per emitter context after them. InitParticle gives new particles their per-particle
 * values and NextKeyFrame sets their keyframe rates. They are then caught up by the leftover time
 * before being counted. During a keyframe, FrameSpeed either drives Frame toward the next
 * keyframe's frame or is re-rolled from the emitter's values.
 */
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5243128 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle5242952);

        /// <summary>
        /// Fills one slot. Besides position and velocity, it rolls RadialAccel and TangentialAccel
        /// once per particle, so they stay fixed for its whole life while StepParticle applies
        /// them.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242952* particle, float delta)
        {
            Vector2D position;
            ref var emitter = ref layer.Emitter;
            //Lifetime
            var cRandomized = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * cRandomized;
            //KeyFrameIndex
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            //Position
            Vector2D posv;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posv);
            Vector2D.Multiply(in posv, delta, out posv);
            Vector2D.Add(in emitterContext.Position, in posv, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            // Each axis gets an offset of (2r - 1) times its variance, so r = 0.75 with
            // PositionVariance.X = 4 moves X by +2.
            var oRandomized = random.NextFloat();
            position.X += (oRandomized * 2 - 1) * emitter.PositionVariance.X;
            position.X += (emitter.EmitterPosition.X - origin.X);
            oRandomized = random.NextFloat();
            position.Y += (oRandomized * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += (emitter.EmitterPosition.Y - origin.Y);

            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Direction
            cRandomized = 1 - random.NextFloat() * 2;
            var fRadAngle = Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * cRandomized);
            Evtero.Utils.MathHelper.CosSin(fRadAngle, out var xFcosV, out var xFsinV);
            //Transform degrees to 2d vector
            particle->Direction.X = transform.A * xFcosV + transform.B * xFsinV;
            particle->Direction.Y = transform.C * xFcosV + transform.D * xFsinV;
            //Scroll
            cRandomized = 1 - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * cRandomized;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            //RadialAccel
            cRandomized = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * cRandomized;
            //TangentialAccel
            cRandomized = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * cRandomized;
            //Size
            cRandomized = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * cRandomized;
            //Frame
            cRandomized = 1 - random.NextFloat() * 2;
            // Frame starts from keyframe 0 with its own variance, while FrameSpeed comes from the
            // emitter rather than the keyframe.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * cRandomized;
            //FrameSpeed
            cRandomized = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * cRandomized;
        }

        /// <summary>
        /// Runs the frame in two phases that share psContext. Existing particles are aged first, so
        /// particles spawned in this call are not aged a second time by the loop.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameSeconds = frameTime * 0.001f;
            float deltaEmit = 1.0f / frameSeconds;

            layer.ElapsedTime += frameSeconds;

            // ParticlesData is pinned and read as Particle5242952 slots; only the first
            // ParticlesCount slots hold live particles.
            fixed (byte* b = layer.ParticlesData)
            {
                var particles = (Particle5242952*)b;
                var psContext = stackalloc PhysicsEnvironmentContext[1];
                psContext->ElapsedTime = layer.ElapsedTime;
                //Update kinematic properties
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, psContext);
                //Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not reached its target keyframe, so it is simply
                    // stepped by the whole frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, frameSeconds))
                        StepParticle(layer.PhysicsEnvironment, psContext, particles + i, frameSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved to a new keyframe. Removing the frame time and
                            // rerunning it with i-- steps it against the new rates without
                            // counting the time twice.
                            particles[i].ElapsedTime -= frameSeconds;
                        }
                        i--;
                    }
                }
                //Update emitter
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                uint maxParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticleLimit > layer.Capacity)
                    maxParticleLimit = layer.Capacity;
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionPerSecond = emitterEnvironment.EmissionRate;
                if (emissionPerSecond > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        float timeN;
                        emitterContext.ElapsedTime += frameSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        timeN = emitterContext.ElapsedTime;
                        // A Duration of -1 lets the context emit for as long as it runs; otherwise
                        // its elapsed time must not exceed Duration.
                        if (emitterEnvironment.Duration == -1 || timeN <= emitterEnvironment.Duration)
                        {
                            //If we have start and end emit times - perform check
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }
                            // Leftover seconds build up here. Each spawn costs one EmissionRate
                            // interval, and the remainder after it is that particle's age within
                            // this frame.
                            float emitCount = emitterContext.EmitCount + frameSeconds;
                            while (emitCount >= emissionPerSecond && layer.ParticlesCount < maxParticleLimit)
                            {
                                emitCount -= emissionPerSecond;
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * deltaEmit);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // Catches the particle up by the time since it spawned. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Only a kept particle is stepped and counted. Otherwise the
                                    // slot stays free, and the next spawn, if any, overwrites it.
                                    StepParticle(layer.PhysicsEnvironment, psContext, particles + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Drops whole missed intervals when the particle cap ends the loop
                            // early, keeping the carry under one interval.
                            if (emitCount >= emissionPerSecond)
                                emitCount %= emissionPerSecond;
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The target time is StartTimePercent of the keyframe at KeyFrameIndex times LifeTime.
        /// Reaching it returns false, so the caller moves to the next keyframe.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5242952* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Integrates one step. Size and frame change linearly, and acceleration from the radial,
        /// tangential and gravity terms updates Direction. Position then moves with the updated
        /// Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242952* particle, float timeInSeconds)
        {
            //Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            //Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            //Position
            Vector2D tangent2d = Vector2D.Zero;
            Vector2D pdir = default;
            // The radial and tangential parts need a direction from the emit point, so a particle
            // at exactly zero offset skips them and feels gravity alone.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out pdir);
                // (y, -x) is the normalized offset turned a quarter turn. For Position (3, 4),
                // pdir is (0.6, 0.8) and tangent is (0.8, -0.6). RadialAccel 10 and
                // TangentialAccel 5 then give (6, 8) + (4, -3) = (10, 5) before gravity.
                Vector2D tangent = new Vector2D(pdir.Y, -pdir.X);
                pdir.X = pdir.X * particle->RadialAccel;
                pdir.Y = pdir.Y * particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                tangent2d.X = pdir.X + tangent.X;
                tangent2d.Y = pdir.Y + tangent.Y;
            }
            tangent2d.X += context->Gravity.X;
            tangent2d.Y += context->Gravity.Y;
            particle->Direction.X += tangent2d.X * timeInSeconds;
            particle->Direction.Y += tangent2d.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets rates that bring SizeX and Frame to the next keyframe by its start time. Returns
        /// false when the last keyframe is reached and no loopback applies, which ends the
        /// particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242952* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Loopback needs the flag, at least two keyframes and a positive LifeTime. It
                // restarts from keyframe 0 at zero elapsed time.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var particleFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float cRandomized;
            float fDelta;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // This is one over the seconds left to the next keyframe. With LifeTime 4,
            // StartTimePercent 0.5 and 1 second elapsed, it is 1 / (2 - 1) = 1, so SizeX going
            // from 10 to 16 with zero SizeVariance changes by 6 per second.
            fDelta = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((particleFlags & ParticlesFlags.SizeX) != 0)
            {
                cRandomized = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * cRandomized - particle->SizeX) * fDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This draw happens whether or not the Frame flag is set, so the same number of values
            // is consumed either way.
            cRandomized = 1 - random.NextFloat() * 2;
            if ((particleFlags & ParticlesFlags.Frame) != 0)
            {
                // With the flag set, FrameSpeed becomes the rate that lands Frame on the next
                // keyframe's value. Going from Frame 0 to 8 over 2 seconds gives 4 per second.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * cRandomized - particle->Frame) * fDelta;
            }
            else
            {
                // Without the flag, FrameSpeed is re-rolled from the emitter's FrameSpeed and
                // variance, so Frame keeps advancing at that speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * cRandomized;
            }

            return true;
        }
    }
}
