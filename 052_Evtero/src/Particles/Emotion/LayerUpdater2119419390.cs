/*
 * Simulates one layer of particles per frame: live particles are aged, moved through physics and
 * passed from keyframe to keyframe, and finished ones are removed and handed to the layer's death
 * layer as new emitter contexts. Update pins the layer's raw byte buffer and treats it as an array
 * of Particle5488712, keeping live particles packed in the first ParticlesCount slots. After the
 * aging pass it calls the emitter function's Prepare, emits each context's pending burst, then
 * emits over time at the configured interval. Each new particle goes through InitParticle and then
 * NextKeyFrame, which sets per-second rates toward the next keyframe; StepParticle applies those
 * rates and ProcessLifeTime checks the particle's time against that keyframe.
 */
using System;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119419390 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a new particle from the layer's emitter settings, the emitter context and keyframe
        /// 0. Each "1 - NextFloat * 2" draw turns a value in [0,1) into one in (-1,1], so a value
        /// plus Variance times the draw spreads evenly around the base value. Position is kept
        /// relative to EmitPosition, and RenderPosition is their sum.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            ref Emitter emitterProps = ref layer.Emitter;
            float random0 = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitterProps.LifeTime + emitterProps.LifeTimeVariance * random0;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D displacement = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, a point between where
            // the emitter was last frame and where it is now: delta 0 gives the current position,
            // delta 1 the previous one, 0.5 the midpoint.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out displacement);
            Vector2D.Multiply(displacement, delta, out displacement);
            Vector2D.Add(emitterContext.Position, displacement, out particle->EmitPosition);

            // The emitter function supplies a shape offset; random jitter of up to
            // PositionVariance on each axis and the emitter's position relative to origin are then
            // added to it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D offset);
            
            Vector2D random1 = default;
            random1.X = random.NextFloat();
            offset.X += (random1.X * 2.0f - 1.0f) * emitterProps.PositionVariance.X;
            offset.X += emitterProps.EmitterPosition.X - origin.X;

            random1.Y = random.NextFloat();
            offset.Y += (random1.Y * 2.0f - 1.0f) * emitterProps.PositionVariance.Y;
            offset.Y += emitterProps.EmitterPosition.Y - origin.Y;

            // The offset goes through the 2x2 transform (A B / C D), so rotation or scale in the
            // transform also applies to where particles spawn.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random0 = 1.0f - random.NextFloat() * 2.0f;
            float angle = emitterProps.Angle + emitterProps.AngleVariance * random0;
            // Angle is in degrees. The unit direction gets the same transform as the position, is
            // scaled by a random speed, and later has SpeedInheritance times the emitter's own
            // direction added to it.
            MathHelper.CosSin(MathHelper.ToRadians(angle), out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            random0 = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitterProps.Speed + emitterProps.SpeedVariance * random0;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random0 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitterProps.RadialAccel + emitterProps.RadialAccelVariance * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitterProps.TangentialAccel + emitterProps.TangentialAccelVariance * random0;

            particle->Direction.X += emitterContext.Direction.X * emitterProps.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitterProps.SpeedInheritance;

            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the keyframe color with the emitter context's color by ColorInheritance, then
            // adds variance: keyframe R 1.0, context R 0.0 and inheritance 0.25 give 0.75 before
            // variance. G, B, A and SizeX below follow the same pattern, each with its own random
            // draw.
            particle->ColorR = particle->ColorR * (1.0f - emitterProps.ColorInheritance) + (emitterContext.Color.R * emitterProps.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitterProps.ColorInheritance) + (emitterContext.Color.G * emitterProps.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitterProps.ColorInheritance) + (emitterContext.Color.B * emitterProps.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitterProps.ColorInheritance) + (emitterContext.Color.A * emitterProps.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitterProps.SizeInheritance) + (emitterContext.Size.X * emitterProps.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0;
            // RenderSizeX mirrors SizeX here and after each StepParticle; the death layer reads
            // RenderSizeX when it inherits size.
            particle->RenderSizeX = particle->SizeX;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random0;
            random0 = 1.0f - random.NextFloat() * 2.0f;

            particle->FrameSpeed = emitterProps.FrameSpeed + emitterProps.FrameSpeedVariance * random0;
        }

        /// <summary>
        /// frameTime is in milliseconds: 16 gives deltaInSeconds 0.016 and frameRate 62.5.
        /// frameRate turns leftover seconds into the fraction of a frame that InitParticle uses to
        /// place particles between the emitter's previous and current positions.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaInSeconds = frameTime * 0.001f;
            float frameRate = 1.0f / deltaInSeconds;

            layer.ElapsedTime += deltaInSeconds;

            // Pinning the byte array keeps the particle pointer valid for the whole update,
            // including the emission passes that write past ParticlesCount.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesData;
                Layer deathLayer = layer.DeathLayer;

                // One context on the stack holds the scaled gravity and wind and the layer's
                // elapsed time for this update only, so each particle step reads them without
                // redoing the scaling.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its target keyframe's start time, so
                    // it is moved by this frame's time. Otherwise it either advances to the next
                    // keyframe or is ended.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, deltaInSeconds);
                    }
                    else
                    {
                        // NextKeyFrame returns false only when the last keyframe has been reached
                        // and no loop applies. The particle then seeds an emitter context on the
                        // death layer with its final position, velocity, color, size and lifetime.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            // The death context starts with the death layer's full initial burst
                            // pending and no emission time carried over.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed roll sets ElapsedTime to float.MinValue, the most negative
                            // float, so adding frame times keeps it below zero.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                            // Swap-remove: the last live particle moves into slot i, keeping live
                            // particles packed without shifting the rest.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved to a new keyframe; taking this frame's time back
                            // off means the repeat check below adds it once, not twice.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }
                        // Slot i is handled again: after removal it holds the particle swapped in
                        // from the end, which has not been processed this frame; after a keyframe
                        // change it is checked against the new keyframe's start time.
                        i--;
                    }
                }

                // Called once before any InitParticle in this update, since each InitParticle
                // calls the emitter function's Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to the layer's capacity, so the writes at particles +
                // ParticlesCount below stay within the buffer the layer reserves.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = (uint)layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst emission: each context's pending EmitParticleCount is drained in one
                    // frame at the context's current position (delta 0). Whatever the limit stops
                    // stays pending for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);

                        // The return value is not checked here; this call only sets the rates
                        // toward keyframe 1.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float rate = emitterEnvironment.EmissionRate;
                if (rate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Each context's ElapsedTime advances here as part of the test. A Duration
                        // of -1 keeps the context emitting for as long as it exists.
                        if ((emitterContext.ElapsedTime += deltaInSeconds) <= emitterEnvironment.Duration || emitterEnvironment.Duration == -1.0f)
                        {
                            // A context that failed its probability roll never emits over time.
                            if (emitterContext.ElapsedTime < 0) continue;
                            // With the defaults 0 and 1 the window check is skipped. Otherwise
                            // emission is limited to a slice of the context's lifetime: LifeTime 2
                            // with percents 0.25 and 0.75 emits only between 0.5 s and 1.5 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries unspent seconds between frames, and rate acts as
                            // seconds per particle. EmitCount 0.01 plus delta 0.016 with rate 0.01
                            // gives 0.026: two particles are emitted, with 0.016 and 0.006 left,
                            // and 0.006 is stored.
                            float emitDeltaInSeconds = emitterContext.EmitCount + deltaInSeconds;

                            while (emitDeltaInSeconds >= rate && layer.ParticlesCount < particleLimit)
                            {
                                emitDeltaInSeconds -= rate;

                                // The time still left after a particle's birth is how long before
                                // the end of the frame it was born. In the example above the first
                                // particle gets 0.016 * 62.5 = 1 and spawns at PrevPosition, and
                                // the second spawns closer to the current position.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitDeltaInSeconds * frameRate);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitDeltaInSeconds);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The particle is moved by its leftover time, so particles
                                    // born earlier in the frame have already travelled further.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitDeltaInSeconds);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stops emission, the backlog can exceed one
                            // interval. The modulo keeps only the fraction of an interval, so
                            // 0.035 with rate 0.01 becomes 0.005 instead of a burst later.
                            if (emitDeltaInSeconds >= rate)
                            {
                                emitDeltaInSeconds %= rate;
                            }
                            emitterContext.EmitCount = emitDeltaInSeconds;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before its target keyframe, whose
        /// start is StartTimePercent of the particle's lifetime. With LifeTime 2 and
        /// StartTimePercent 0.5 the segment ends at 1.0 s. KeyFrameIndex is the keyframe being
        /// moved toward, not the one left.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are combined with scale once per update, so each particle step uses
            // the scaled values.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // Color, size and frame change linearly at the per-second rates set by NextKeyFrame,
            // so they reach the target keyframe's values when its start time arrives.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;

            Vector2D target;
            // Radial and tangential acceleration use the direction from the emit point. They are
            // skipped while the particle is exactly at the emit point, where that direction cannot
            // be normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normal = default;
                Vector2D.Normalize(particle->Position, out normal);
                // (normal.Y, -normal.X) is the normal turned a quarter turn, which gives the
                // tangential direction.
                Vector2D perpendicular = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                perpendicular.X *= particle->TangentialAccel;
                perpendicular.Y *= particle->TangentialAccel;

                accel.X = normal.X + perpendicular.X;
                accel.Y = normal.Y + perpendicular.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // Magnetic pull grows with the distance from the particle's position (EmitPosition
            // plus Position) to MagneticPoint, scaled by MagneticForce.
            target.X = ((physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce);
            target.Y = ((physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);
            
            Vector2D.Add(accel, target, out accel);

            Vector2D speedDamping;
            // Air resistance acts against the current velocity and grows with speed.
            speedDamping.X = (-particle->Direction.X * physicsEnvironment.AirResistance);
            speedDamping.Y = (-particle->Direction.Y * physicsEnvironment.AirResistance);

            Vector2D.Add(accel, speedDamping, out accel);

            // Velocity is updated before position, so the position step uses the new velocity.
            // Wind then moves the position directly, so air resistance does not damp it.
            particle->Direction.X += (accel.X * timeInSeconds);
            particle->Direction.Y += (accel.Y * timeInSeconds);
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blendStep grows with the particle's life fraction times BlendAlphaMultiplier:
            // halfway through life with multiplier 0.5 gives 0.25. Blending and the curve offset
            // change only RenderPosition, which is rebuilt from EmitPosition and Position each
            // step, so these offsets do not build up over frames.
            float blendStep = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendStep, out particle->RenderPosition);

            float gStep = particle->ElapsedTime / particle->LifeTime;

            Vector2D interpolation = default;
            // The Bezier curve from StartPoint through CPoint1 and CPoint2 to EndPoint is sampled
            // at the life fraction, and the result is added as an offset.
            Vector2D.CubicBezierInterpolation(
                physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint,
                gStep,
                out interpolation
            );

            Vector2D.Add(particle->RenderPosition, interpolation, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates that carry
        /// its current values to that keyframe's values. It returns false when the particle is
        /// already aiming at the last keyframe and looping is off, there are fewer than two
        /// keyframes, or the lifetime is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                // When looping, the particle restarts its lifetime at keyframe 0 and then targets
                // keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags come from the keyframe being left, so they decide which properties change
            // on the way to the next one.
            ParticlesFlags flags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            float random0;
            float tmp;
            // This is the reciprocal of the seconds left until the target keyframe. LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, giving 1.25; a color going
            // from 0.2 to 1.0 then gets a rate of 0.8 * 1.25 = 1.0 per second.
            float deltaInSeconds = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                tmp = keyFrame.Color.R;
                particle->DeltaColorR = (tmp + keyFrame.ColorVariance.R * random0 - particle->ColorR) * deltaInSeconds;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                tmp = keyFrame.Color.G;
                particle->DeltaColorG = (tmp + keyFrame.ColorVariance.G * random0 - particle->ColorG) * deltaInSeconds;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                tmp = keyFrame.Color.B;
                particle->DeltaColorB = (tmp + keyFrame.ColorVariance.B * random0 - particle->ColorB) * deltaInSeconds;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                tmp = keyFrame.Color.A;
                particle->DeltaColorA = (tmp + keyFrame.ColorVariance.A * random0 - particle->ColorA) * deltaInSeconds;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * random0 - particle->SizeX) * deltaInSeconds;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw is made whichever branch runs: it randomizes either the target frame or
            // the re-rolled FrameSpeed.
            random0 = 1.0f - random.NextFloat() * 2.0f;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * random0 - particle->Frame) * deltaInSeconds;
            }
            else
            {
                // Without the Frame flag, the frame is not moved toward a keyframe value; it runs
                // at a new speed drawn from the emitter settings.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0;
            }

            return true;
        }
    }
}
