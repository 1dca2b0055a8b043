/*
 * Spawns, ages and moves the particles of one layer, kept as raw Particle5488712 records in the
 * layer's byte buffer. Update turns the frame time from milliseconds into seconds and ages each
 * live particle. A particle still inside its current keyframe span is moved by StepParticle;
 * otherwise it goes on to its next keyframe or is removed by swapping the last particle into its
 * slot. After that, pending burst particles are emitted for each emitter context, then particles
 * driven by the emission rate. Every new particle goes through InitParticle and then NextKeyFrame,
 * because StepParticle uses the per-second deltas that NextKeyFrame computes.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1062454764 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle record. Update reads layer.ParticlesData as a packed array
        /// of Particle5488712, so the buffer is laid out in steps of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle5488712);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the emitter context.
        /// delta moves the emit point from Position back toward PrevPosition. Bursts pass 0, which
        /// keeps Position. Rate emission passes the leftover fraction of the frame: 0.004 s left of
        /// a 0.016 s frame gives 0.25, so EmitPosition = Position + 0.25 * (PrevPosition -
        /// Position).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D vector, point;

            ref Emitter emitter = ref layer.Emitter;

            // Turns a random draw into a signed factor so each variance applies on both sides of
            // its base value: a draw of 0.25 gives 0.5 and a draw of 0.75 gives -0.5. The same
            // pattern repeats for every randomized property below.
            float tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tmp;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D deltaPosition = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter function returns a local offset in point, using the parameters that
            // Update passed to Prepare earlier in the frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out point);

            // Jitters the offset by PositionVariance on each axis and shifts it by the emitter
            // position relative to origin.
            vector.X = random.NextFloat();
            point.X += (vector.X * 2.0F - 1.0F) * emitter.PositionVariance.X;
            point.X += emitter.EmitterPosition.X - origin.X;
            vector.Y = random.NextFloat();
            point.Y += (vector.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            point.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 linear part of the transform is applied, with no translation, because
            // Position is stored relative to EmitPosition.
            particle->Position.X = transform.A * point.X + transform.B * point.Y;
            particle->Position.Y = transform.C * point.X + transform.D * point.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction points from DirectionOrigin's offset through the spawn point. The zero
            // check avoids normalizing a zero vector; in that case the direction stays zero and
            // only inherited motion moves the particle.
            point.X += emitter.DirectionOrigin.X;
            point.Y += emitter.DirectionOrigin.Y;
            if (point.X != 0.0F || point.Y != 0.0F)
            {
                Vector2D.Normalize(in point, out point);
            }

            // The transform is applied after normalizing, so any scale in it also changes the
            // length of the starting velocity.
            particle->Direction.X = transform.A * point.X + transform.B * point.Y;
            particle->Direction.Y = transform.C * point.X + transform.D * point.Y;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            float speed = emitter.Speed + emitter.SpeedVariance * tmp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tmp;

            // Inherited emitter motion is added after the speed scaling, so SpeedInheritance alone
            // sets its weight.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            // Each color channel blends keyframe 0 with the context color by ColorInheritance and
            // then adds variance. For example, R 1.0 with context R 0.0 and inheritance 0.25 gives
            // 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            // Size is built the same way. RenderSizeX is copied so the particle has a drawable
            // size before its first step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmp;
            particle->RenderSizeX = particle->SizeX;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * tmp;

            tmp = 1.0F - random.NextFloat() * 2.0F;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmp;

        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are updated first and new ones are emitted
        /// after, so burst particles are not stepped in the frame they spawn.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaSeconds = frameTime * 0.001F;
            float invertedDeltaSeconds = 1.0F / deltaSeconds;

            // Layer time keeps accumulating across frames and drives how the turbulence sampling
            // drifts in StepParticle.
            layer.ElapsedTime += deltaSeconds;

            // Pins the managed byte buffer so it can be addressed through particle pointers for
            // the rest of the update.
            fixed (byte* pp = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)pp;

                PhysicsEnvironmentContext physicsEnvironmentContext = new PhysicsEnvironmentContext
                {
                    ElapsedTime = layer.ElapsedTime
                };

                // Gravity and wind are scaled once per frame and shared by every StepParticle
                // call, including those for newly emitted particles.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, &physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // ProcessLifeTime adds this frame's time and reports whether the particle is
                    // still before the start of its target keyframe.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, &physicsEnvironmentContext, particles + i, deltaSeconds);
                    }
                    else
                    {
                        // When NextKeyFrame ends the particle, the last particle is swapped into
                        // slot i and the count shrinks. That particle has not been processed yet
                        // this frame, so --i revisits the slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The revisit caused by --i adds deltaSeconds again, so it is taken
                            // back here first to avoid counting it twice. After a loopback,
                            // ElapsedTime goes 0, then -delta, then back to 0 on the revisit.
                            particles[i].ElapsedTime -= deltaSeconds;
                        }
                        --i;
                    }
                }

                // Lets the emitter function precompute from its parameters before any InitParticle
                // call in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps every write inside the particle buffer whatever
                // ParticleLimit is set to.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission uses up each context's pending EmitParticleCount at delta 0.
                // Whatever the limit blocks stays pending for later frames.
                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0F);
                        // Sets the deltas toward keyframe 1 from the values InitParticle just
                        // wrote.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }


                // EmissionRate works as seconds per particle: EmitCount accumulates seconds and
                // each particle uses up one EmissionRate. A rate of 0.01 with a 0.016 s frame from
                // zero emits one particle and leaves 0.006.
                ref EmitterEnvironment ee = ref layer.EmitterEnvironment;
                float emissionRate = ee.EmissionRate;
                if (emissionRate > 0F)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's age advances even when it emits nothing this frame, so the
                        // emission window check uses its true age.
                        float elapsedTime = emitterContext.ElapsedTime += deltaSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means rate emission never stops.
                        if (ee.Duration == -1 || elapsedTime <= ee.Duration)
                        {
                            // The start and end percents limit emission to a window of the
                            // context's LifeTime. Outside that window EmitCount is not updated, so
                            // no time builds up toward a later burst.
                            if (ee.StartEmitTimePercent != 0.0F || ee.EndEmitTimePercent != 1.0F)
                            {
                                float begin = ee.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = ee.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < begin || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }
                            float emitCount = emitterContext.EmitCount + deltaSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover time as a fraction of the frame places the emit
                                // point along the emitter's path for this frame.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * invertedDeltaSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is pre-aged by the leftover time so it matches
                                // where it would be had it been emitted mid-frame. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                // With zero extra time, each check only compares the particle
                                // against its new target keyframe. The loop stops once the
                                // particle is inside a span or has no keyframe left.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // A particle that is not kept is left uncounted, so the next
                                // emission overwrites its slot.
                                if (kept)
                                {
                                    // Moves the particle forward by the leftover time, using the
                                    // physics context built for this frame.
                                    StepParticle(in layer.PhysicsEnvironment, &physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
                                    ++layer.ParticlesCount;
                                }

                            }
                            // If the particle limit stopped the loop, the backlog is cut to less
                            // than one particle so it cannot burst out later. For example, 0.035
                            // with rate 0.01 becomes 0.005.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe the particle is moving toward, because NextKeyFrame
        /// increments it. With LifeTime 2 and StartTimePercent 0.5, the boundary is 1 s of age.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Per-component scale of the environment gravity and wind into the layer's space.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and frame change linearly by the
        /// deltas from NextKeyFrame, and the forces are then integrated into velocity and position.
        /// Render values are derived last.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle5488712* particle, float timeInSeconds)
        {

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero, point;

            float factor;
            int x, y, xindex, yindex, xAmplifyCount, yAmplifyCount;
            byte* map;
            Vector2D turbulenceBegin = default, tmpv2 = default;
            float turbulenceFactor;
            Vector2D radialPoint = default;

            // Radial and tangential accelerations are measured from the emit point, because
            // Position is relative to it. They are skipped at the exact emit point, where no
            // direction exists. The tangential axis is the radial axis turned a quarter turn.
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                Vector2D.Normalize(in particle->Position, out radialPoint);
                Vector2D tangentialPoint = new Vector2D(radialPoint.Y, -radialPoint.X);

                radialPoint.X *= particle->RadialAccel;
                radialPoint.Y *= particle->RadialAccel;

                tangentialPoint.X *= particle->TangentialAccel;
                tangentialPoint.Y *= particle->TangentialAccel;

                force.X = radialPoint.X + tangentialPoint.X;
                force.Y = radialPoint.Y + tangentialPoint.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            // The magnetic pull grows with the distance between the particle's absolute position
            // and MagneticPoint.
            point.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            point.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in point, out force);

            // Air resistance is a force opposite to the velocity and proportional to it.
            point.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            point.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in point, out force);

            // Velocity is updated before position, so the position step already uses the new
            // velocity.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is never added to the velocity, so it does not
            // build up speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age: at 1 s of a 2 s lifetime with multiplier 0.5,
            // factor is 0.25.
            factor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, factor, out particle->RenderPosition);

            // The turbulence sample point drifts over layer time by TurbulenceEvolution. The int
            // cast truncates toward zero.
            x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored so they index the map like positive ones.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // The map is tiled with every odd tile flipped, so neighboring tiles meet without
            // seams. Width 64 and x = 70 give tile 1 and index 6; tile 1 is odd, so the index
            // becomes 6 + (63 - 12) = 57.
            xAmplifyCount = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            yAmplifyCount = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            xindex = x - xAmplifyCount * physicsEnvironment.TurbulenceMapImageSize.Width;
            yindex = y - yAmplifyCount * physicsEnvironment.TurbulenceMapImageSize.Height;

            xindex += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xindex << 1)) * (xAmplifyCount & 1);
            yindex += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yindex << 1)) * (yAmplifyCount & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime of particle age and is capped
            // at full strength.
            turbulenceFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFactor > 1.0F)
            {
                turbulenceFactor = 1.0F;
            }

            map = (byte*)physicsEnvironment.TurbulenceMapImage;

            // Both components read the same column. X comes from row yindex and Y from the
            // vertically mirrored row, so the two axes get different samples from one byte map.
            turbulenceBegin.X = (map + xindex)[yindex * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulenceBegin.Y = (map + xindex)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yindex) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps a byte from 0..255 to -1..1: 0 becomes -1 and 255 becomes 1.
            Vector2D.Multiply(in turbulenceBegin, 1.0F / 127.5F, out turbulenceBegin);
            Vector2D.Subtract(in turbulenceBegin, 1.0F, out turbulenceBegin);


            // Turbulence offsets only the render position, never Position, so its effect does not
            // pile up from frame to frame.
            Vector2D.Multiply(in turbulenceBegin, physicsEnvironment.TurbulenceAffectPosition * turbulenceFactor, out tmpv2);
            Vector2D.Add(in particle->RenderPosition, in tmpv2, out particle->RenderPosition);

            factor = physicsEnvironment.TurbulenceAffectSize * turbulenceFactor;
            // Only the X sample affects size. The result is clamped at zero so turbulence cannot
            // produce a negative size.
            particle->RenderSizeX += turbulenceBegin.X * factor;

            if (particle->RenderSizeX < 0.0F)
            {
                particle->RenderSizeX = 0.0F;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged
        /// property reaches the new keyframe's randomized target exactly at that keyframe's start
        /// time. Returns false when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, 
            Particle5488712* particle)
        {
            // On the last keyframe the particle dies unless Loopback is set and it has a lifetime,
            // in which case it restarts from keyframe 0 with zero age and keeps its current
            // values.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0F;
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change during the span.
            // An unflagged property gets a zero delta and stays constant.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex += 1;

            float div;
            float tmp;
            float component;
            float component2;
            float component3;
            float component4;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the time left in the span. With LifeTime 2, a next start of 0.5
            // and an age of 0.2, div is 1 / 0.8 = 1.25; ColorR going from 0 to a target of 1 then
            // changes by 1.25 per second and reaches 1 at 1 s.
            div = 1.0F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                tmp = 1.0F - random.NextFloat() * 2.0F;
                component = nextKeyFrame.Color.R;
                particle->DeltaColorR = (component + nextKeyFrame.ColorVariance.R * tmp - particle->ColorR) * div;
            }
            else
            {
                particle->DeltaColorR = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                tmp = 1.0F - random.NextFloat() * 2.0F;
                component2 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (component2 + nextKeyFrame.ColorVariance.G * tmp - particle->ColorG) * div;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                tmp = 1.0F - random.NextFloat() * 2.0F;
                component3 = nextKeyFrame.Color.B;
                particle->DeltaColorB = (component3 + nextKeyFrame.ColorVariance.B * tmp - particle->ColorB) * div;
            }
            else
            {
                particle->DeltaColorB = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                tmp = 1.0F - random.NextFloat() * 2.0F;
                component4 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (component4 + nextKeyFrame.ColorVariance.A * tmp - particle->ColorA) * div;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                tmp = 1.0F - random.NextFloat() * 2.0F;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * tmp - particle->SizeX) * div;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            // The Frame property uses a single draw either way: as variance on the target frame,
            // or as variance on the emitter's frame speed.
            tmp = 1.0F - random.NextFloat() * 2.0F;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * tmp - particle->Frame) * div;
            }
            else
            {
                // Without the Frame flag the particle goes back to the emitter's frame speed and
                // variance instead of aiming at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmp;
            }

            return true;
        }
    }
}
