/*
 * Simulates one particle layer per frame over a raw byte buffer that it reads as packed
 * Particle15974472 records. Update ages and steps each live particle and moves it through the
 * layer's keyframes. Expired particles are removed by swapping the last record into their slot,
 * and each one's final state becomes a new emitter context in the death layer. Update then spawns
 * particles for each emitter context: first any pending burst count, then timed emission driven by
 * a per-context time accumulator, up to the particle limit. InitParticle sets a new particle's
 * lifetime, position, velocity and keyframe-0 look, and NextKeyFrame follows it to set per-second
 * deltas toward the next keyframe. StepParticle applies those deltas together with forces,
 * blending and turbulence, and times arrive in milliseconds but are used as seconds throughout.
 */
using System;
using Evtero.Utils;
using Debug=System.Diagnostics.Debug;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1072940526: LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as a packed
        /// array of these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a new particle in place. delta is a fraction of the frame that places its emit
        /// point between the context's current and previous position: 0 for bursts, and for timed
        /// emission the share of the frame left after this particle's spawn time.
        /// </summary>
        unsafe protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472 *particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            Vector2D tmp, emitPosition;

            // Maps a draw r to 1 - 2r, a symmetric factor: r = 0.25 gives 0.5, so LifeTime 2 with
            // variance 0.4 becomes 2.2. Every variance below uses the same pattern with a fresh
            // draw.
            float variance = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D deltaPosition;
            // Moves from Position toward PrevPosition by delta. With a 0.1 s frame and 0.025 s
            // left after spawn, delta is 0.25 and the emit point sits a quarter of the way back
            // along the emitter's last move, so particles from a moving emitter spread along its
            // path.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(deltaPosition, delta, out deltaPosition);
            Vector2D.Add(emitterContext.Position, deltaPosition, out particle->EmitPosition);

            // EmitterFunction.Prepare runs once per Update before any call here; the function
            // supplies the shape offset.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            // Both raw draws are kept in tmp because they are reused below to choose the color
            // mask pixel, which ties each particle's mask color to where it landed in the variance
            // box.
            tmp.X = random.NextFloat();
            emitPosition.X += (tmp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Expresses the offset about origin before the matrix is applied.
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            tmp.Y = random.NextFloat();
            emitPosition.Y += (tmp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, because Position is an offset from
            // EmitPosition, the world point taken from the emitter context.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction uses the untransformed offset plus DirectionOrigin. A zero vector is
            // left unnormalized, so the speed scales it to zero and only inherited velocity
            // remains.
            emitPosition.X += emitter.DirectionOrigin.X;
            emitPosition.Y += emitter.DirectionOrigin.Y;

            if(emitPosition.X != 0.0f || emitPosition.Y != 0.0f)
            {
                Vector2D.Normalize(emitPosition, out emitPosition);
            }

            particle->Direction.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Direction.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            variance = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Adds a share of the emitting context's own velocity; for death-layer contexts that
            // is the dead particle's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Reuses the position draws to pick a pixel: with a 64-pixel-wide mask and tmp.X = 0.5
            // the column is (int)(0.5 * 63) = 31. The mask is read as one 32-bit ARGB word per
            // pixel, with rows Width words apart.
            int colorX = (int)(tmp.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorY = (int)(tmp.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint *colorMaskData = (uint *)emitter.ColorMaskImage.ToPointer();
            colorMaskData += colorX + colorY * emitter.ColorMaskImageSize.Width;
            Color colorMask;

            colorMask.Argb = *colorMaskData;
            ColorF colorMaskF;

            // 0.003921569 is 1/255, so each byte channel maps to 0 to 1 and 255 becomes 1.0.
            colorMaskF.R = colorMask.R * 0.003921569f;
            colorMaskF.G = colorMask.G * 0.003921569f;
            colorMaskF.B = colorMask.B * 0.003921569f;
            colorMaskF.A = colorMask.A * 0.003921569f;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // The keyframe-0 color is scaled by the mask, then blended with the context color by
            // ColorInheritance, then the unmasked variance is added. With inheritance 0.25, own
            // 0.8 and context 0.4, the blend gives 0.7. The mask factor is stored because
            // NextKeyFrame applies it to later keyframe colors.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same steps as color but without a mask, blending with the context
            // size by SizeInheritance.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed lasts only until NextKeyFrame reaches its frame step, which
            // overwrites it on both of its branches.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Moves the particle onto its next keyframe and sets per-second deltas so that each
        /// flagged attribute reaches that keyframe's value, plus variance, at the keyframe's start
        /// time.
        /// </summary>
        unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2 []keyframes, Particle15974472 *particle)
        {
            // On the last keyframe the particle either expires (false) or, with Loopback, restarts
            // from keyframe 0 with its elapsed time reset. A particle with no lifetime expires
            // even with Loopback.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With a single keyframe there is no segment to loop over, so the particle expires
                // as well.
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                // Time restarts at 0, so ProcessLifeTime measures keyframe start times from the
                // beginning of the lifetime again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 pkeyframe = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left, so each keyframe's UpdateFlags decide which
            // attributes animate on the segment that starts at it.
            var flags = pkeyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float diffTimeReciprocal, fivariance, tmp;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the time left until the target keyframe starts. A target at 50% of a 2
            // s lifetime with 0.25 s elapsed gives 1 / 0.75.
            diffTimeReciprocal = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            do
            {
                if((flags & ParticlesFlags.ColorR) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    tmp = keyframe.Color.R * particle->ColorMaskR;
                    // The target is the masked keyframe color plus variance, and the rate times
                    // the remaining time closes the gap exactly: from 0.2 to 1.0 over 0.75 s gives
                    // about 1.067 per second.
                    particle->DeltaColorR = ((tmp + keyframe.ColorVariance.R * fivariance) - particle->ColorR) * diffTimeReciprocal;
                }
                else
                {
                    // An unflagged channel gets no delta and holds its current value over this
                    // segment.
                    particle->DeltaColorR = 0.0f;
                }

                if((flags & ParticlesFlags.ColorG) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    tmp = keyframe.Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = ((tmp + keyframe.ColorVariance.G * fivariance) - particle->ColorG) * diffTimeReciprocal;
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }

                if((flags & ParticlesFlags.ColorB) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    tmp = keyframe.Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = ((tmp + keyframe.ColorVariance.B * fivariance) - particle->ColorB) * diffTimeReciprocal;
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }

                if((flags & ParticlesFlags.ColorA) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    tmp = keyframe.Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = ((tmp + keyframe.ColorVariance.A * fivariance) - particle->ColorA) * diffTimeReciprocal;
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }

                if((flags & ParticlesFlags.SizeX) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    particle->DeltaSizeX = ((keyframe.Size.X + keyframe.SizeVariance.X * fivariance) - particle->SizeX) * diffTimeReciprocal;
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }

                if((flags & ParticlesFlags.SizeY) != 0)
                {
                    fivariance = 1.0f - (random.NextFloat() * 2.0f);
                    particle->DeltaSizeY = ((keyframe.Size.Y + keyframe.SizeVariance.Y * fivariance) - particle->SizeY) * diffTimeReciprocal;
                }
                else
                {
                    particle->DeltaSizeY = 0.0f;
                }

                // One draw is taken for the frame step on both branches, so the number of draws
                // does not depend on the Frame flag.
                fivariance = 1.0f - (random.NextFloat() * 2.0f);

                if((flags & ParticlesFlags.Frame) != 0)
                {
                    particle->FrameSpeed = ((keyframe.Frame + keyframe.FrameVariance * fivariance) - particle->Frame) * diffTimeReciprocal;
                }
                else
                {
                    // Without the Frame flag the frame is not interpolated; FrameSpeed is
                    // re-rolled from the emitter instead.
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * fivariance;
                }
            }
            while(false);
            return true;
        }

        unsafe public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // timeRate turns leftover seconds into a fraction of this frame for InitParticle's
            // emit-point interpolation.
            float timeRate = 1.0f / timeInSeconds;

            // Layer time reaches StepParticle through the physics context and drives turbulence
            // evolution.
            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned for the whole update because every particle access below
            // goes through raw pointers.
            fixed(byte *particleBaseData = layer.ParticlesData)
            {
                Particle15974472 *particles = (Particle15974472 *)particleBaseData;
                Layer deathLayer;
                PhysicsEnvironmentContext *physenveCtx = stackalloc PhysicsEnvironmentContext[1];

                deathLayer = layer.DeathLayer;

                physenveCtx->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per update here, not once per particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physenveCtx);

                for(int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and returns false once the particle
                    // reaches its current target keyframe.
                    if(ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physenveCtx, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // A particle with no further keyframe dies and seeds a new emitter context
                        // in the death layer.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            // The death emitter starts at the dead particle's rendered position,
                            // including blend and turbulence. PrevPosition is set equal, so its
                            // spawn points are not spread along a path.
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;

                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;

                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;

                            // Queues the death layer's burst for that layer's emission and starts
                            // its time accumulator empty.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;

                            // The particle's lifetime becomes the context's lifetime, against
                            // which StartEmitTimePercent and EndEmitTimePercent are measured.
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue marks a failed probability roll. The burst count set
                            // above is still emitted; only timed emission is skipped.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into slot i, and the i-- below
                            // makes the loop process that moved particle, which has not been
                            // updated yet this frame.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time so the rerun, which adds it again in
                            // ProcessLifeTime, tests the same elapsed time against the new
                            // keyframe; this lets one frame cross several keyframes.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                // Lets the emitter function set up its parameters once before all InitParticle
                // calls of this update.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The configured limit is capped at layer.Capacity; new particles are written at
                // index ParticlesCount, which stays below this cap.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for(int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst pass: pending particles of each context are emitted now with delta 0.
                    // If the limit is hit, the rest of EmitParticleCount stays on the context and
                    // is tried again next update.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        // Moves the new particle toward keyframe 1 and sets its first deltas.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate is the interval in seconds between particles; 0 or less turns off
                // timed emission.
                if(emissionRate > 0.0f)
                {
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if(elapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means emission has no time limit.
                        if(emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped for the default 0 to 1 range. Otherwise a
                        // context with a 2 s lifetime and a window of 0.25 to 0.5 emits only while
                        // its ElapsedTime is between 0.5 s and 1 s.
                        if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if(emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries leftover seconds between updates. With rate 0.03 s, a
                        // carry of 0.01 s and a 0.05 s frame, the total of 0.06 s emits two
                        // particles, left with 0.03 s and then 0 s.
                        float deltaTimeInSeconds = emitterContext.EmitCount + timeInSeconds;

                        while(deltaTimeInSeconds >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After subtracting, deltaTimeInSeconds is how long ago in this frame
                            // the particle was born, so earlier particles are placed further back
                            // along the emitter path and aged more.
                            deltaTimeInSeconds -= emissionRate;

                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, deltaTimeInSeconds * timeRate);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, deltaTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if(kept)
                            {
                                // Only a kept particle is stepped by its leftover time and
                                // counted; a discarded one is overwritten by the next spawn.
                                StepParticle(layer.PhysicsEnvironment, physenveCtx, particles + layer.ParticlesCount, deltaTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped the loop. The backlog is
                        // cut to under one interval, so 0.1 s with rate 0.03 s becomes 0.01 s and
                        // a full layer does not burst later.
                        if(deltaTimeInSeconds >= emissionRate)
                        {
                            deltaTimeInSeconds %= emissionRate;
                        }

                        emitterContext.EmitCount = deltaTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before its target keyframe's start,
        /// StartTimePercent times LifeTime. ElapsedTime counts from birth or the last loopback, not
        /// from the last keyframe.
        /// </summary>
        unsafe protected bool ProcessLifeTime(Particle15974472 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            if(particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scales gravity and wind by the layer's scale into the per-update context that
        /// StepParticle reads.
        /// </summary>
        unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: linear attribute deltas first, then forces into
        /// velocity, velocity and wind into position, and finally render-only blending and
        /// turbulence.
        /// </summary>
        unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle15974472 *particle, float timeInSeconds)
        {
            float tmp;

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize restarts from Size every step, so the turbulence added to it below does
            // not build up.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D forces = Vector2D.Zero, deltaPosition;

            // Radial and tangential acceleration act along the particle's offset from its emit
            // point and perpendicular to it. With zero offset there is no direction, so both are
            // skipped.
            if(particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D position, tangential;

                Vector2D.Normalize(particle->Position, out position);

                tangential = new Vector2D(position.Y, -position.X);

                position.X *= particle->RadialAccel;
                position.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                forces.X = position.X + tangential.X;
                forces.Y = position.Y + tangential.Y;
            }

            forces.X += context->Gravity.X;
            forces.Y += context->Gravity.Y;

            // Magnetic pull grows linearly with the distance from the particle's unblended world
            // position to MagneticPoint.
            deltaPosition.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            deltaPosition.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(forces, deltaPosition, out forces);

            // Air resistance is a drag proportional to velocity.
            deltaPosition.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            deltaPosition.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(forces, deltaPosition, out forces);

            // Velocity is updated first, and the new velocity then moves the position.
            particle->Direction.X += forces.X * timeInSeconds;
            particle->Direction.Y += forces.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts position directly rather than adding to velocity, so it gives a steady
            // drift that neither builds up speed nor is damped by air resistance.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // From here on only RenderPosition changes, so the blend and turbulence offsets are
            // recomputed each step and never feed back into Position or Direction.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age: at half the lifetime with BlendAlphaMultiplier 1 it
            // is 0.5.
            tmp = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, tmp, out particle->RenderPosition);

            // Turbulence is sampled at the rendered position shifted by layer time times
            // TurbulenceEvolution, so the field drifts over time.
            int turbX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored about 0 before tiling.
            turbX = turbX < 0 ? -turbX : turbX;
            turbY = turbY < 0 ? -turbY : turbY;

            // Tiles the map with mirrored copies: the offset inside a tile is kept on even tiles
            // and flipped on odd ones, so neighbouring tiles meet edge to edge. With width 64,
            // turbX 70 falls in tile 1 at offset 6, which flips to 64 - 1 - 6 = 57.
            int tileX = turbX / (physicsEnvironment.TurbulenceMapImageSize.Width);
            int tileY = turbY / (physicsEnvironment.TurbulenceMapImageSize.Height);

            turbX -= tileX * (physicsEnvironment.TurbulenceMapImageSize.Width);
            turbY -= tileY * (physicsEnvironment.TurbulenceMapImageSize.Height);

            turbX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbX << 1)) * (tileX & 1);
            turbY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbY << 1)) * (tileY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // is capped at full strength.
            tmp = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if(tmp > 1.0f)
            {
                tmp = 1.0f;
            }

            byte *turbulenceData = (byte *)physicsEnvironment.TurbulenceMapImage.ToPointer();
            Vector2D turbulence;

            // One byte per pixel: X reads row turbY and Y reads the vertically flipped row, so one
            // map yields two different components.
            turbulence.X = turbulenceData[turbX + (turbY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = turbulenceData[turbX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Together with the subtraction below, this maps each byte from 0..255 to -1..1, so 0
            // gives -1 and 255 gives 1.
            Vector2D.Multiply(turbulence, 2.0f / byte.MaxValue, out turbulence);

            Vector2D.Subtract(turbulence, 1.0f, out turbulence);
            Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * tmp, out deltaPosition);

            // Turbulence offsets only RenderPosition.
            Vector2D.Add(particle->RenderPosition, deltaPosition, out particle->RenderPosition);

            // The same fade scales the size effect, and render sizes are clamped at 0 so negative
            // turbulence cannot flip them.
            tmp *= physicsEnvironment.TurbulenceAffectSize;
            particle->RenderSizeX += turbulence.X * tmp;

            if(particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }

            particle->RenderSizeY += turbulence.Y * tmp;

            if(particle->RenderSizeY < 0.0f)
            {
                particle->RenderSizeY = 0.0f;
            }
        }
    }
}
