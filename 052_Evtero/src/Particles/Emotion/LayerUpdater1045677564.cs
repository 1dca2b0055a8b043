/*
 * Advances one layer's particles each frame and emits new ones, keeping each particle as a packed
 * Particle5488712 record in the layer's byte buffer. Update first ages each live particle:
 * ProcessLifeTime adds the frame time, StepParticle integrates motion and attribute changes, and
 * NextKeyFrame gives a particle a new target or ends it once it reaches its current keyframe. It
 * then emits queued bursts for each emitter context, and after that runs timed emission, where
 * InitParticle places each new particle along the emitter's path by how early in the frame it was
 * born. Every call draws from one shared XorshiftRandom, so the order of the draws decides the
 * results for a given seed.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045677564 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle record; Update reads the layer's ParticlesData as a packed array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the layer's first keyframe and the
        /// emitting context. delta is the fraction of the frame between the particle's birth and
        /// the frame's end: 0 places it at the context's current position and 1 at its previous
        /// one. Rates toward the next keyframe are not set here, so each caller runs NextKeyFrame
        /// right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw x to 1 - 2x, so x = 0.25 gives 0.5 and x = 0.75 gives -0.5; each
            // variance below is scaled by such a signed factor, giving the base value plus or
            // minus the variance.
            float rnd = 1f - (random.NextFloat() * 2f);
            // Example: LifeTime 2 and LifeTimeVariance 0.5 with rnd -0.5 give 1.75 seconds.
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rnd);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta, a linear blend back
            // along the context's path; with delta 0.25 it sits a quarter of the way from the
            // current position toward the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);;
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);;
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);;

            // The emitter function gives a point on its shape; variance, the emitter offset and
            // the origin shift are added to it before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);;
            
            float seedPosX = random.NextFloat();
            // Jitter of plus or minus PositionVariance.X, using the same 1 - 2x mapping as rnd.
            position.X += ((seedPosX * 2 - 1) * emitter.PositionVariance.X);
            position.X += emitter.EmitterPosition.X - origin.X;

            float seedPosY = random.NextFloat();
            position.Y += ((seedPosY * 2 - 1) * emitter.PositionVariance.Y);
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix (A, B over C, D) is applied; Position stays an
            // offset from EmitPosition, which carries the placement.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is EmitPosition plus Position; StepParticle keeps this relation
            // before it blends.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1f - (random.NextFloat() * 2f);
            // Angle and AngleVariance are in degrees; the unit vector goes through the same
            // matrix, so the launch direction turns with the layer.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * rnd)), out var cosVal, out var sinVal);;
            particle->Direction.X = transform.A * cosVal + transform.B * sinVal;
            particle->Direction.Y = transform.C * cosVal + transform.D * sinVal;

            rnd = 1f - (random.NextFloat() * 2f);
            // Direction becomes a velocity: the transformed unit direction scaled by the
            // randomized speed.
            float speed = emitter.Speed + (emitter.SpeedVariance * rnd);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1f - (random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * rnd);

            rnd = 1f - (random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * rnd);

            // The context's velocity is added after the speed scaling, so SpeedInheritance alone
            // sets its share.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            rnd = 1f - (random.NextFloat() * 2f);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // ColorInheritance blends keyframe and context colour: keyframe R 1.0, context R 0.2
            // and inheritance 0.25 give 1.0 * 0.75 + 0.2 * 0.25 = 0.8, before the variance is
            // added.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same blend with SizeInheritance; RenderSizeX starts equal to SizeX.
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
            
            rnd = 1f - (random.NextFloat() * 2f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// Runs one frame for the layer. Live particles are aged and removed before any emission,
        /// so slots freed this frame can be refilled in the same frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime in milliseconds becomes seconds: 16 gives 0.016.
            float ms = frameTime * 0.001f;
            // Reciprocal used to turn leftover seconds into the fraction of the frame passed to
            // InitParticle.
            float rms = 1f / ms;
            layer.ElapsedTime += ms;

            // Pinning keeps the byte array in place while pointers into it are used; every pointer
            // use must stay inside this block.
            fixed (byte* @fixed = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)@fixed;
                // One context per call, on the stack, shared by every StepParticle this frame; it
                // holds the layer's elapsed time and the scaled gravity and wind.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still short of its target keyframe after this frame's time: integrate it and
                    // go on.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, ms))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, ms);
                        continue;
                    }

                    // Target reached. An ending particle is removed by moving the last live record
                    // into slot i, so order is not kept and the moved record is handled next.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // The particle has a new target; ms is taken back so the repeated
                        // ProcessLifeTime adds it only once, and a particle can pass several
                        // keyframes in one frame.
                        particles[i].ElapsedTime -= ms;
                    }
                    // Revisits slot i, which now holds either the moved-in record or the
                    // retargeted one. If i was the last slot, the count drops and the loop ends.
                    i--;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);;

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is the smaller of the environment's ParticleLimit and Capacity, so new
                // records written at index ParticlesCount stay within Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];

                    // Bursts emit at the context's current position (delta 0), and counts stay
                    // queued while the layer is full. Each burst particle is counted whatever
                    // NextKeyFrame returns.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;

                // Timed emission; a rate of zero or less turns it off.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[i];
                        // The context's own clock moves forward here even in frames where it emits
                        // nothing.
                        float elapsedTime = emitter.ElapsedTime += ms;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // Duration -1 means the context emits for as long as it lives.
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                            continue;

                        // With the default window of 0 to 1 this check is skipped; otherwise
                        // emission is held to a slice of the context's lifetime, e.g. 0.2 to 0.5
                        // of a 10 second lifetime emits only between 2 and 5 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;

                            if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // EmitCount stores unused seconds, so EmissionRate is seconds per
                        // particle. Example: rate 0.01, stored 0.005 and ms 0.016 give 0.021,
                        // which emits two particles with 0.011 and 0.001 left over.
                        float emitCount = emitter.EmitCount + ms;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            // The time left after this particle's share is its age at frame end;
                            // 0.011 of a 0.016 frame gives delta 0.6875, placing it most of the
                            // way back along the path.
                            InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, emitCount * rms);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // A particle that is not kept leaves its slot free, and the next
                            // emission writes over it.
                            if (kept)
                            {
                                // Physics for the leftover time only, matching the age given
                                // above.
                                StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the limit stopped emission; dropping the backlog, e.g.
                        // 0.035 % 0.01 = 0.005, keeps a burst from following once slots free up.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start of the
        /// keyframe it is heading to (KeyFrameIndex), taken as StartTimePercent of its lifetime;
        /// StartTimePercent 0.5 and LifeTime 2 stay true while the age is under 1. Passing 0 only
        /// rechecks.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by scale once per frame into the context that StepParticle
        /// reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Colour and size move linearly at the rates
        /// NextKeyFrame set, so they reach their targets at the target keyframe's time. Velocity is
        /// updated from acceleration first, and position then uses the new velocity.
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

            Vector2D accel = Vector2D.Zero;

            // At exactly zero offset the normalize is skipped and no radial or tangential force
            // applies, since the zero vector has no direction.
            if ((particle->Position.X != 0) || (particle->Position.Y != 0))
            {
                Vector2D normal;
                Vector2D.Normalize(particle->Position, out normal);;

                // The tangent is the radial unit vector turned by a right angle, so tangential
                // acceleration circles the emit point.
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);;

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = (normal.X + tangential.X);
                accel.Y = (normal.Y + tangential.Y);
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D delta;
            // The pull toward MagneticPoint grows with the distance from the unblended position
            // EmitPosition + Position.
            delta.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            delta.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(accel, delta, out accel);;

            Vector2D air;
            // Drag opposes the velocity in proportion to it.
            air.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            air.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(accel, air, out accel);;

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly rather than velocity, so it neither builds up nor is
            // damped by air resistance.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Fraction of life, counted from the last loop since looping resets ElapsedTime, times
            // BlendAlphaMultiplier; RenderPosition is blended toward BlendPosition by it while
            // Position is left alone.
            float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);;
        }

        /// <summary>
        /// Points the particle at its next keyframe and sets per-second rates for each flagged
        /// attribute. Returns false only when no next target exists, and then leaves the particle's
        /// rates unchanged.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // Being on the last index means no further target exists. Looping restarts the
            // timeline at keyframe 0, but the current attribute values are kept. A particle with
            // no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            // The flags of the keyframe being left pick which attributes change on the way to the
            // next one.
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags uFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float invDui;
            float seed;
            float value;
            float valueR, valueG, valueB, valueA;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the target's start time. Each rate is (target +
            // variance * seed - current) * invDui; e.g. ColorA 1 heading to 0 with 0.5 seconds
            // left gives -2 per second.
            invDui = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((uFlags & ParticlesFlags.ColorR) != 0)
            {
                seed = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.R;
                particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * seed - particle->ColorR) * invDui;
            }
            else
            {
                // With the flag off, the attribute holds its value until the next keyframe.
                particle->DeltaColorR = 0;
            }

            if ((uFlags & ParticlesFlags.ColorG) != 0)
            {
                seed = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.G;
                particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * seed - particle->ColorG) * invDui;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((uFlags & ParticlesFlags.ColorB) != 0)
            {
                seed = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.B;
                particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * seed - particle->ColorB) * invDui;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((uFlags & ParticlesFlags.ColorA) != 0)
            {
                seed = 1f - random.NextFloat() * 2f;
                value = nextKeyFrame.Color.A;
                particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * seed - particle->ColorA) * invDui;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((uFlags & ParticlesFlags.SizeX) != 0)
            {
                seed = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * seed - particle->SizeX) * invDui;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This seed is drawn whether or not Frame is set, while each earlier seed is drawn
            // only when its flag is set.
            seed = 1f - random.NextFloat() * 2f;
            if ((uFlags & ParticlesFlags.Frame) != 0)
            {
                // With Frame set, FrameSpeed is the rate that reaches the target frame on time;
                // otherwise it is the emitter's randomized base speed.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * seed - particle->Frame) * invDui;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * seed;
            }
            return true;
        }
    }
}
