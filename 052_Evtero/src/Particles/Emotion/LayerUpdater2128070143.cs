/*
 * Advances one particle layer by one frame and emits its new particles, keeping every particle as
 * a fixed-size record in the layer's byte buffer. Update first ages and steps each live particle.
 * It moves particles on through their keyframes, removes finished ones, and turns each removed
 * particle into an emitter on the death layer. It then spawns new particles from this layer's
 * emitter contexts, first as an initial burst and then at a timed rate. Each live particle has a
 * birth-layer emitter at the same index, and Update keeps that emitter in step with the particle.
 * A new particle is built by InitParticle and given its per-second deltas by NextKeyFrame before
 * StepParticle ever moves it, while ProcessLifeTime only ages it and tests it against its current
 * keyframe.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particle records live in layer.ParticlesData; the first ParticlesCount of them are live, and
    /// the birth layer's emitter contexts are indexed by the same positions.
    /// </summary>
    public class LayerUpdater2128070143 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);
        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the spawning
        /// emitter context. delta is the fraction of the frame that is left over, and it moves the
        /// spawn point from Position back toward PrevPosition. It leaves the Delta fields, the
        /// FrameSpeed curve and the keyframe timing to the NextKeyFrame call that must follow.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D positionInEmitterSpace, position;
            ref Emitter emitter = ref layer.Emitter;

            // Each randomPercent value spreads a base value by up to its variance in either
            // direction. If NextFloat returns values in [0, 1), this value lies in (-1, 1].
            float randomPercent = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomPercent;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D deltaMovment;

            // With delta 0.25, EmitPosition is a quarter of the way from Position back to
            // PrevPosition, so particles emitted during a frame spread along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaMovment);
            Vector2D.Multiply(in deltaMovment, delta, out deltaMovment);

            Vector2D.Add(in emitterContext.Position, in deltaMovment, out particle->EmitPosition);
            // The emitter function writes the spawn offset; the variance and the emitter offset
            // below are added to it, and origin is subtracted from it.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);


            // This random draw serves twice, as the position jitter and as the horizontal
            // coordinate into the color mask.
            positionInEmitterSpace.X = random.NextFloat();
            position.X += (positionInEmitterSpace.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            positionInEmitterSpace.Y = random.NextFloat();
            position.Y += (positionInEmitterSpace.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The offset is multiplied by the 2×2 matrix (A B; C D) and is kept relative to
            // EmitPosition, which StepParticle also relies on for the radial and tangential
            // forces.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomPercent = 1f - random.NextFloat() * 2f;
            float s, c;
            // The angle is given in degrees. The vector built from its sine and cosine is turned
            // by the same matrix as the offset, then scaled by the speed below.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomPercent), out s, out c);
            particle->Direction.X = transform.A * s + transform.B * c;
            particle->Direction.Y = transform.C * s + transform.D * c;

            randomPercent = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomPercent;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomPercent;

            // The inherited emitter velocity is added after the speed scaling, so it is not
            // multiplied by the particle's speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The random coordinates map onto mask pixels; with X = 0.75 and a width of 64, maskU
            // = (int)(0.75 × 63) = 47.
            int maskU = (int)(positionInEmitterSpace.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskV = (int)(positionInEmitterSpace.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The read assumes ColorMaskImage points to at least Width × Height 32-bit pixels
            // stored row by row.
            uint* pMask = (uint*)(void*)emitter.ColorMaskImage;
            pMask += maskU + maskV * emitter.ColorMaskImageSize.Width;

            Color maskColor;
            maskColor.Argb = *pMask;
            ColorF maskColorF;
            // 0.003921569 is 1/255, so byte channels 0–255 become 0–1.
            maskColorF.R = maskColor.R * 0.003921569f;
            maskColorF.G = maskColor.G * 0.003921569f;
            maskColorF.B = maskColor.B * 0.003921569f;
            maskColorF.A = maskColor.A * 0.003921569f;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColorF.R;
            particle->ColorR *= maskColorF.R;
            // ColorMask is kept so NextKeyFrame can tint later keyframe targets the same way. With
            // ColorInheritance 0.25, the result is 0.75 × keyframe × mask + 0.25 × the emitter's
            // color, plus the variance.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomPercent;

            // Only the X size is produced; RenderSizeX starts equal to it and StepParticle keeps
            // it so.
            randomPercent = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomPercent;
            particle->RenderSizeX = particle->SizeX;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomPercent;

            randomPercent = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomPercent;
        }
        /// <summary>
        /// Each live particle passes its current keyframe start at most once per pass; when it
        /// does, it is advanced or removed and its slot is run again. New particles are added only
        /// after all live particles have been handled, so a particle spawned this frame is not
        /// stepped by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so 16 becomes 0.016 seconds.
            float timeInSeconds = frameTime * 0.001f;
            // panic turns leftover seconds into a fraction of the frame for InitParticle.
            float panic = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* layerData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)layerData;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // One context holds the scaled gravity and wind for the whole layer this frame.
                PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);

                // The loop bound is read again on each pass because removal shrinks
                // ParticlesCount.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // The test is true while the particle has not reached the start time of the
                    // keyframe it is heading toward.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // A false result means the particle has finished its last keyframe without
                        // looping.
                        if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i) == false)
                        {
                            // Removes the birth emitter that pairs with particle i, to match the
                            // particle removal below.
                            birthLayer.RemoveEmitter(i);
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;

                            // The death emitter copies the particle's final render state;
                            // PrevPosition equals Position, so its first emissions are not spread
                            // back along a path.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A death emitter fails the EmitProbability roll by starting at
                            // float.MinValue, so the rate loop skips it below zero and it never
                            // fires by rate; its initial burst still fires.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last record fills slot i, so particle order is not
                            // kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The next pass adds timeInSeconds again in ProcessLifeTime, so the
                            // particle's time is unchanged while it is tested against its new
                            // keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Running slot i again handles either the particle moved in from the end
                        // or the same particle after its keyframe advance.
                        i--;
                        continue;
                    }
                    // Shifting Position into PrevPosition gives the birth emitter this frame's
                    // movement, which InitParticle uses to spread the birth layer's spawns.
                    ref EmitterContext emitterContext1 = ref birthLayer.EmitterContexts[i];
                    emitterContext1.PrevPosition = emitterContext1.Position;
                    emitterContext1.Position = particles[i].RenderPosition;
                    emitterContext1.Direction = particles[i].Direction;
                    emitterContext1.Color.R = particles[i].ColorR;
                    emitterContext1.Color.G = particles[i].ColorG;
                    emitterContext1.Color.B = particles[i].ColorB;
                    emitterContext1.Color.A = particles[i].ColorA;
                    emitterContext1.Size.X = particles[i].RenderSizeX;
                }

                // Prepare runs once before any Emit call in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so new records stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                //synchronize
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];
                    // Initial burst: each context spends its EmitParticleCount with delta 0, so
                    // these particles start at the context's current Position and are not aged.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        // Sets the deltas toward keyframe 1 and moves KeyFrameIndex on, so
                        // ProcessLifeTime next tests against that keyframe's start.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // AddEmitter is called once per new particle, before ParticlesCount grows,
                        // so the birth emitter and the particle take the same index.
                        ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();
                        emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext1.PrevPosition = emitterContext1.Position;
                        emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                        // Birth emitters start with the birth layer's own burst count and draw
                        // their EmitProbability roll in the same way as death emitters.
                        emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext1.EmitCount = 0f;
                        emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                //unsynchronize
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate works as the interval in seconds between emissions, since the code
                // subtracts it from the accumulated time once for each particle emitted.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        float duration = emitterContext.ElapsedTime += (timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (duration < 0) continue;

                        // A Duration of -1 means the context may emit for as long as it lives.
                        if (emitterEnvironment.Duration == -1f || duration <= emitterEnvironment.Duration)
                        {
                            // The emission window is checked only when it differs from the full
                            // 0–1 range. With 0.2 and 0.8 and a LifeTime of 2, the context emits
                            // between 0.4 and 1.6 seconds.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTimeSeconds = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTimeSeconds = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTimeSeconds || emitterContext.ElapsedTime > endEmitTimeSeconds)
                                {
                                    continue;
                                }
                            }

                            // With EmitCount 0.003, a frame of 0.016 and an interval of 0.01, the
                            // sum is 0.019. One particle is emitted with 0.009 left over, which is
                            // also its age; for a 0.016 frame the spawn delta is 0.5625.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // Subtracting first means emitCount now holds how long ago within
                                // this frame the particle was born.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform,
                                    particles + layer.ParticlesCount, emitCount * panic);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();
                                    // PrevPosition is the spawn point and Position is taken after
                                    // the catch-up step, so the birth emitter's first movement
                                    // covers the particle's leftover age.
                                    emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // Steps the particle by its leftover age so it matches
                                    // particles that were emitted earlier in the frame.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, particles + layer.ParticlesCount, emitCount);

                                    emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                                    emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The value starts one frame length below the particle's
                                    // leftover age, so adding one frame of the same length brings
                                    // it to that age.
                                    emitterContext1.EmitCount = emitCount - timeInSeconds;
                                    emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stops the loop early, the backlog is cut
                            // below one interval, so 0.035 with an interval of 0.01 becomes 0.005
                            // instead of bursting later.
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
        /// Adds the time to the particle's age. KeyFrameIndex already points at the keyframe being
        /// approached, so the test is against that keyframe's start as a fraction of LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            float lifetime = keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;

            return particle->ElapsedTime < lifetime;
        }
        /// <summary>
        /// Gravity and wind are multiplied by scale and stored for StepParticle; the layer's
        /// environment itself is left as it was.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Applies the per-second keyframe deltas, then integrates the forces. Velocity is updated
        /// before position, so this frame's position change uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // These deltas are the rates that NextKeyFrame set; here they are applied linearly
            // over time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D forceVector = Vector2D.Zero, tempForce;

            // A zero offset has no direction, so the radial and tangential parts are skipped and
            // the normalization is not given a zero-length vector.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccelVector);
                // (y, -x) is the radial direction turned a quarter turn, so tangential
                // acceleration spins the particle around its emit point.
                Vector2D tangentialAccelVector = new Vector2D(radialAccelVector.Y, -radialAccelVector.X);
                radialAccelVector.X *= particle->RadialAccel;
                radialAccelVector.Y *= particle->RadialAccel;
                tangentialAccelVector.X *= particle->TangentialAccel;
                tangentialAccelVector.Y *= particle->TangentialAccel;

                forceVector.X = radialAccelVector.X + tangentialAccelVector.X;
                forceVector.Y = radialAccelVector.Y + tangentialAccelVector.Y;
            }

            forceVector.X += context->Gravity.X;
            forceVector.Y += context->Gravity.Y;

            // The magnetic pull grows in proportion to the distance from the particle's world
            // position to MagneticPoint.
            tempForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tempForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in forceVector, in tempForce, out forceVector);

            // Drag opposes the current velocity in proportion to its size.
            tempForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tempForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in forceVector, in tempForce, out forceVector);

            // The accumulated force is treated as an acceleration and applied over timeInSeconds.
            particle->Direction.X += (forceVector.X) * timeInSeconds;
            particle->Direction.Y += (forceVector.Y) * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not change Direction, so it does not build
            // up speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // relLifetime is measured from the last loop restart, because NextKeyFrame resets
            // ElapsedTime when it loops back.
            float relLifetime = particle->ElapsedTime / particle->LifeTime;
            float blendAlpha = relLifetime * physicsEnvironment.BlendAlphaMultiplier;

            // With ElapsedTime 1, LifeTime 4 and a multiplier of 0.5, blendAlpha is 0.125.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            relLifetime = particle->ElapsedTime / particle->LifeTime;

            // The Bézier point is added as an offset to the render position only; Position and
            // Direction do not change, so the offset does not build up from frame to frame.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, relLifetime, out tempForce);
            Vector2D.Add(in particle->RenderPosition, in tempForce, out particle->RenderPosition);
        }
        /// <summary>
        /// Moves the particle on to its next keyframe and sets per-second rates that reach that
        /// keyframe's randomized targets at its start time. It returns false only when the particle
        /// is finished.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // On the last keyframe: without Loopback, or with no lifetime, the particle is
            // finished; with it, time and index restart at the first keyframe.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The update flags come from the keyframe being left, so they decide which values
            // change during the segment that follows.
            ref KeyFrame2 currentKeyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = currentKeyframe.UpdateFlags;

            // After this increment, ProcessLifeTime tests against the new target keyframe's start.
            particle->KeyFrameIndex++;

            float reversedFrameTime, randomPercent;
            float colorR, colorG, colorB, colorA;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // 1 / remaining seconds. With LifeTime 2, a next start of 0.5 and 0.2 seconds elapsed,
            // this is 1.25, so moving color from 0.2 to 0.6 gives a rate of 0.5 per second.
            reversedFrameTime = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);


            // Color targets are tinted by the mask values saved in InitParticle. A value whose
            // flag is off keeps its current amount for the whole segment.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                colorR = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (colorR + next.ColorVariance.R * randomPercent - particle->ColorR) * reversedFrameTime;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                colorG = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (colorG + next.ColorVariance.G * randomPercent - particle->ColorG) * reversedFrameTime;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                colorB = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (colorB + next.ColorVariance.B * randomPercent - particle->ColorB) * reversedFrameTime;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                colorA = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (colorA + next.ColorVariance.A * randomPercent - particle->ColorA) * reversedFrameTime;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * randomPercent - particle->SizeX) * reversedFrameTime;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomPercent = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * randomPercent - particle->Rotate) * reversedFrameTime;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This value is drawn whether or not the Frame flag is set, so the same number of
            // random values is used either way. Without the flag, FrameSpeed is drawn afresh from
            // the emitter's settings.
            randomPercent = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * randomPercent - particle->Frame) * reversedFrameTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomPercent;
            }

            return true;
        }
    }
}
