/*
 * Advances one layer of 2D particles by a frame and spawns new ones into the layer's byte buffer,
 * which Update pins and treats as an array of Particle5488712 records. Each live particle moves
 * linearly toward a target keyframe: ProcessLifeTime advances its clock, StepParticle integrates
 * color, size, frame and motion, and NextKeyFrame picks the next target or ends the particle. New
 * particles come first from each emitter context's pending burst count and then from a time-based
 * emission rate. Each new particle is built by InitParticle and then passed at once to
 * NextKeyFrame, so its per-second deltas exist before its first step. All randomness comes from
 * the passed XorshiftRandom, so the order of draws fixes the outcome for a given seed.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for a particle record that animates RGBA color, one X size and a sprite frame
    /// along keyframes, under radial, tangential, gravity, magnetic, air-resistance and wind
    /// physics.
    /// </summary>
    public class LayerUpdater1045677548 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update indexes ParticlesData in strides of this size,
        /// so the buffer must hold Capacity records of it.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle5488712);
            }
        }

        /// <summary>
        /// Fills the record at particle with keyframe 0 values; delta is the fraction of the frame
        /// to step back along the emitter's last move, 0 for bursts and local / deltaTime for rate
        /// emission. Position is kept relative to EmitPosition, and only their sum goes into
        /// RenderPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D temp, position;
            ref Emitter emitter = ref layer.Emitter;
            float variance;

            // Each variance is 1 - 2r for a draw r, so with r in [0, 1] it spans -1 to 1; e.g.
            // LifeTime 2 and LifeTimeVariance 0.5 give 1.5 to 2.5 seconds.
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // Index 0 and clock 0; the caller's NextKeyFrame then moves the target to keyframe 1
            // and computes the deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. delta 0.25 lands a
            // quarter of the way back to PrevPosition, so particles emitted in one frame spread
            // along the emitter's path instead of stacking.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // Jitter within PositionVariance per axis, then shift by the emitter position relative
            // to origin, all before the transform so the jitter is rotated and scaled too.
            temp.X = random.NextFloat();
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part A, B, C, D is applied; translation comes from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction comes from the untransformed offset shifted by DirectionOrigin, so
            // particles fly away from that point; a zero vector stays unnormalized and gives no
            // launch speed beyond inherited speed.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0.0f || position.Y != 0.0f)
            {
                Vector2D.Normalize(in position, out position);
            }
            // The transform is applied after normalization, so any scaling in it also scales the
            // launch speed.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
            
            variance = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // SpeedInheritance adds a share of the emitter's own motion; e.g. 0.5 with emitter
            // direction (10, 0) adds (5, 0).
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // Each channel blends keyframe 0 with the emitter context by ColorInheritance, then
            // adds variance; e.g. R 1.0, context R 0.0 and inheritance 0.25 give 0.75 before
            // variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Size uses SizeInheritance the same way; RenderSizeX mirrors SizeX here and after
            // every step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// One frame: advance or retire live particles, then burst emission, then rate emission,
        /// with new particles capped at the smaller of ParticleLimit and Capacity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; e.g. 16 becomes 0.016 seconds. invDeltaTime turns
            // leftover emission time into a frame fraction for InitParticle.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1.0f / deltaTime;
            layer.ElapsedTime += deltaTime;
            // Pinning keeps the managed buffer in place while raw pointers into it are in use;
            // every pointer use stays inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesData;
                // One context per call, holding gravity and wind already multiplied by scale, so
                // StepParticle doesn't recompute them for each particle.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not reached its target keyframe yet, so it is
                    // stepped by the full frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, deltaTime);
                    }
                    else
                    {
                        // Removal moves the last particle into slot i, so order is not kept; the
                        // later i-- makes the loop visit the moved particle, which has not been
                        // updated this frame.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The same particle is rerun against its new target; subtracting
                            // deltaTime cancels the time ProcessLifeTime will add again. On
                            // loopback the clock was reset to 0, so it goes to -deltaTime and back
                            // to 0.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps ParticlesCount from ever exceeding Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Each context's pending burst is spent until it reaches zero or the limit is
                    // hit; any remainder waits for a later frame. Burst particles use delta 0 and
                    // get no step this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                // EmissionRate is the number of seconds between particles; zero or less turns rate
                // emission off.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's clock advances even when it then skips emitting, so
                        // Duration and the emission window are measured from the context's start.
                        float time = (emitterContext.ElapsedTime += deltaTime);
                        // A context that failed its probability roll never emits over time.
                        if (time < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means no end; otherwise emission stops once the clock
                        // passes Duration.
                        if (environment.Duration != -1.0f && time > environment.Duration)
                        {
                            continue;
                        }

                        float local;
                        // The window is a share of the context's LifeTime; e.g. 0.2 to 0.8 with
                        // LifeTime 5 emits only between 1 and 4 seconds. The values 0 and 1 skip
                        // the check.
                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            float percentLocal = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float percentRemote = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < percentLocal || emitterContext.ElapsedTime > percentRemote)
                            {
                                continue;
                            }
                        }
                        // EmitCount carries leftover time between frames. Example: rate 0.02,
                        // EmitCount 0.005 and deltaTime 0.016 give local 0.021; one particle is
                        // emitted and local drops to 0.001, its catch-up time and a frame fraction
                        // of 0.0625.
                        local = emitterContext.EmitCount + deltaTime;
                        while (local >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            local -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, local * invDeltaTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle catches up by local seconds. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, local);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, local);
                                layer.ParticlesCount++;
                            }
                        }

                        // local stays at or above the rate only when the limit stopped the loop;
                        // the modulo then cuts the backlog below one interval, so freed space does
                        // not release a pent-up burst.
                        if (local >= emissionRate)
                        {
                            local %= emissionRate;
                        }

                        emitterContext.EmitCount = local;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's clock and reports whether it is still before
        /// StartTimePercent * LifeTime of its target; e.g. LifeTime 2 and StartTimePercent 0.5 stay
        /// true until 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Writes gravity and wind multiplied by scale into the context; the environment itself is
        /// not changed.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds: properties move by their per-second deltas,
        /// velocity takes the summed forces, then position takes the new velocity and wind.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial and tangential forces are measured from the emission point, since Position is
            // the offset from EmitPosition; at that point both are zero. The tangent (y, -x) is
            // the radial direction turned a quarter turn.
            Vector2D forces = Vector2D.Zero;
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialDirection = default, tangentialDirection;
                Vector2D.Normalize(in particle->Position, out radialDirection);
                tangentialDirection = new Vector2D(radialDirection.Y, -radialDirection.X);
                radialDirection.X *= particle->RadialAccel;
                radialDirection.Y *= particle->RadialAccel;
                tangentialDirection.X *= particle->TangentialAccel;
                tangentialDirection.Y *= particle->TangentialAccel;
                forces.X = radialDirection.X + tangentialDirection.X;
                forces.Y = radialDirection.Y + tangentialDirection.Y;
            }
            forces.X += context->Gravity.X;
            forces.Y += context->Gravity.Y;

            Vector2D delta;
            // The magnetic pull grows with the gap between the particle's absolute position and
            // MagneticPoint; e.g. a gap of 10 with MagneticForce 0.5 adds 5.
            delta.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            delta.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in forces, in delta, out forces);

            Vector2D airResistance;
            // Air resistance opposes velocity in proportion to it, so with no other force the
            // speed decays toward zero.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in forces, in airResistance, out forces);

            // Velocity is updated before position, so the position step already uses this step's
            // velocity.
            particle->Direction.X += forces.X * timeInSeconds;
            particle->Direction.Y += forces.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves position directly rather than velocity, so air resistance never slows it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // alpha grows with the share of LifeTime elapsed times BlendAlphaMultiplier and pulls
            // RenderPosition toward BlendPosition; Position stays unblended, so the physics is
            // unaffected. The clock restarts on loopback, so alpha does too.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the target to the next keyframe, returning false when there is none, which Update
        /// treats as the particle's end. Each animated property gets a per-second delta that
        /// reaches the new keyframe's value plus variance when ProcessLifeTime first fails.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping past the last keyframe needs Loopback, at least two keyframes and a
                // positive LifeTime; it restarts index and clock, so the next target is keyframe
                // 1.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left; a cleared flag holds that property
            // still until the next change.
            ParticlesFlags particlesFlags = lastKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the new keyframe; e.g. LifeTime 2,
            // StartTimePercent 0.75 and clock 1 give 1 / 0.5 = 2, so ColorA going from 1 to 0 gets
            // -2 per second.
            float deltaTime = 1.0f / (currentKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float newValue, variance;
            if ((particlesFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                newValue = currentKeyFrame.Color.R;
                particle->DeltaColorR = (newValue + currentKeyFrame.ColorVariance.R * variance - particle->ColorR) * deltaTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                newValue = currentKeyFrame.Color.G;
                particle->DeltaColorG = (newValue + currentKeyFrame.ColorVariance.G * variance - particle->ColorG) * deltaTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                newValue = currentKeyFrame.Color.B;
                particle->DeltaColorB = (newValue + currentKeyFrame.ColorVariance.B * variance - particle->ColorB) * deltaTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                newValue = currentKeyFrame.Color.A;
                particle->DeltaColorA = (newValue + currentKeyFrame.ColorVariance.A * variance - particle->ColorA) * deltaTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (currentKeyFrame.Size.X + currentKeyFrame.SizeVariance.X * variance - particle->SizeX) * deltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            // This draw is taken whether or not Frame is flagged, so that flag alone does not
            // change how many draws the call uses.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((particlesFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (currentKeyFrame.Frame + currentKeyFrame.FrameVariance * variance - particle->Frame) * deltaTime;
            }
            else
            {
                // Without the flag, FrameSpeed is re-rolled from the emitter's base and variance,
                // so frames play at a free rate.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            return true;
        }
    }
}
