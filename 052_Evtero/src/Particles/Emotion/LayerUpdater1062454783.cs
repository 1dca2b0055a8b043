/*
 * Runs one layer of a layered particle system each frame: it ages and moves the layer's particles,
 * retires the ones that end, and spawns new ones from the layer's emitter contexts. Particles are
 * stored as raw Particle5488712 structs in the layer's byte buffer and are reached through a
 * pinned pointer. Update first runs ProcessLifeTime, NextKeyFrame and StepParticle over the live
 * particles, then uses InitParticle and NextKeyFrame for burst emission and for time-based
 * emission. Each live particle keeps an emitter context on the birth layer that is refreshed from
 * it every frame, and a particle that ends passes its final state to a new emitter context on the
 * death layer.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1062454783 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record, taken with sizeof on the struct, which is why the
        /// class is unsafe.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the spawning
        /// emitter context. Each randomized field draws its own random value, in a fixed order, so
        /// changing the order of steps changes the particles a given seed produces. The delta
        /// argument places the spawn point between the context's current and previous positions.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            (Vector2D Position, float RadialAccel, float TangentialAccel, Vector2D Direction, float ColorR, float ColorG, float ColorB, float ColorA, float SizeX, KeyFrame2 FirstKeyframe, float Frame, float FrameSpeed, float LifeTime, float Variance) tmpVar;
            Vector2D ehPos;
            ref Emitter emitter = ref layer.Emitter;
            // A draw r becomes 1 - 2r, so r = 0 gives 1, r = 0.5 gives 0 and r = 1 gives -1; the
            // matching variance is then added on either side of the base value.
            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * tmpVar.Variance);
            // The particle starts at keyframe 0 with age zero; the caller's NextKeyFrame call then
            // moves it to index 1 and sets its per-second deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D temp;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
            // current position, 1 the previous one and 0.5 the midpoint, which spreads particles
            // born within one frame along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The emitter function gives a shape offset; per-axis jitter and the emitter position
            // relative to origin are added before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out ehPos);
            tmpVar.Position.X = random.NextFloat();
            ehPos.X += ((tmpVar.Position.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            ehPos.X += emitter.EmitterPosition.X - origin.X;
            tmpVar.Position.Y = random.NextFloat();
            ehPos.Y += ((tmpVar.Position.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            ehPos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part (A, B, C, D) of the transform is applied, with no translation,
            // because Position is an offset from EmitPosition rather than a world point.
            particle->Position.X = (transform.A * ehPos.X) + (transform.B * ehPos.Y);
            particle->Position.Y = (transform.C * ehPos.X) + (transform.D * ehPos.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            // The angle is in degrees, and the direction vector is rotated by the same 2x2
            // transform, so any scale in the transform also scales the launch speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * tmpVar.Variance)), out float cos, out float sin);
            particle->Direction.X = (transform.A * cos) + (transform.B * sin);
            particle->Direction.Y = (transform.C * cos) + (transform.D * sin);

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            float s = emitter.Speed + (emitter.SpeedVariance * tmpVar.Variance);
            particle->Direction.X *= s;
            particle->Direction.Y *= s;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * tmpVar.Variance);
            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * tmpVar.Variance);

            // The inherited velocity is added after the speed scaling, so SpeedInheritance works
            // directly on the emitter context's velocity and is not multiplied by Speed.
            particle->Direction.X += (emitterContext.Direction.X * emitter.SpeedInheritance);
            particle->Direction.Y += (emitterContext.Direction.Y * emitter.SpeedInheritance);

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // A blend between the keyframe colour and the spawning context's colour: with keyframe
            // R 1.0, context R 0.2 and ColorInheritance 0.5, the result is 0.6 before the variance
            // is added.
            particle->ColorR = (particle->ColorR * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tmpVar.Variance;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tmpVar.Variance;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tmpVar.Variance;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.A *  emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tmpVar.Variance;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1.0f - emitter.SizeInheritance)) + (emitterContext.Size.X *  emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmpVar.Variance;
            // RenderSizeX starts equal to SizeX; later only the render copy receives the
            // turbulence offset.
            particle->RenderSizeX = particle->SizeX;

            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);

            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * tmpVar.Variance);
            tmpVar.Variance = 1.0f - (random.NextFloat() * 2.0f);
            // NextKeyFrame overwrites FrameSpeed whenever it returns true, so this value survives
            // only when that call ends the particle at once, for example with a single keyframe.
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * tmpVar.Variance);
        }

        /// <summary>
        /// Advances the layer by one frame. The order matters: live particles are stepped and their
        /// birth-layer contexts refreshed first, then the burst and time-based emission append new
        /// particles at the end of the buffer.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            (int ParticlesMaxCount, float FrameTime, float InvertedFrameTime, float EmitProbability, float EmitTimeOffset, float Duration, float EmitCount) tmp;
            // frameTime is scaled by 0.001 (16 becomes 0.016); ProcessLifeTime and StepParticle
            // receive this scaled value as timeInSeconds.
            tmp.FrameTime = (frameTime * 0.001f);
            tmp.InvertedFrameTime = 1.0f / tmp.FrameTime;
            layer.ElapsedTime += tmp.FrameTime;

            // The particle array is pinned for the whole update so the raw pointers stay valid
            // while particles are read, written and swapped.
            fixed (byte* ptrParticlesData = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)ptrParticlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One stack-allocated physics context per update holds the scaled gravity and wind
                // and the layer time used for turbulence.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);

                // The loop reads ParticlesCount on every pass because removals shrink it while the
                // loop runs.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not reached its target keyframe yet and only
                    // needs a physics step.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, tmp.FrameTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, environmentContext, &particles[i], tmp.FrameTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            //Remove dead Particle.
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
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue keeps the context's elapsed time negative no matter
                            // how much frame time is added, so a context that fails the
                            // EmitProbability roll is skipped by time-based emission.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability
                                ? 0.0f : float.MinValue;

                            // Removal swaps the last particle into slot i; the i-- below makes the
                            // loop process that moved particle on the next pass.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time; taking it back lets
                            // the repeat pass on the same particle add it once under the new
                            // keyframe. After a loopback reset this gives -FrameTime, which the
                            // repeat pass brings back to zero.
                            particles[i].ElapsedTime -= tmp.FrameTime;
                        }

                        // Both branches repeat index i: after a removal it holds a different
                        // particle, and after a keyframe change the same particle is checked
                        // against its new target.
                        i--;
                        continue;
                    }

                    //Update emitter.
                    ref EmitterContext context = ref birthLayer.EmitterContexts[i];
                    // PrevPosition must be saved before Position is overwritten, because
                    // InitParticle places children between these two points.
                    context.PrevPosition = context.Position;
                    context.Position = particles[i].RenderPosition;
                    context.Direction = particles[i].Direction;
                    context.Color.R = particles[i].ColorR;
                    context.Color.G = particles[i].ColorG;
                    context.Color.B = particles[i].ColorB;
                    context.Color.A = particles[i].ColorA;
                    context.Size.X = particles[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large uint and is then clamped to Capacity;
                // both emit loops stop at this count.
                uint maxParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticleCount > layer.Capacity)
                {
                    maxParticleCount = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];

                    //Step emitter with emit particles
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleCount)
                    {
                        InitParticle(random, layer, ref context, in origin, in transform, 
                            &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets its own emitter context on the birth layer,
                        // seeded from the particle's starting state.
                        ref EmitterContext childEmitter = ref birthLayer.AddEmitter();
                        childEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        childEmitter.PrevPosition = childEmitter.Position;
                        childEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        childEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        childEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        childEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        childEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        childEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        childEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        childEmitter.EmitCount = 0.0f;
                        childEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        childEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability 
                            ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }

                }

                ref EmitterEnvironment env = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: EmitCount collects frame time and
                // each particle costs EmissionRate of it. With rate 0.005, frame 0.016 and no
                // carry, three particles are made with leftovers 0.011, 0.006 and 0.001.
                if (env.EmissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext context = ref emitterContexts[i];

                        context.ElapsedTime += tmp.FrameTime;
                        // A context that failed its probability roll never emits over time.
                        if (context.ElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it exists;
                        // otherwise emission stops once its elapsed time passes Duration.
                        if (env.Duration == -1.0f || context.ElapsedTime <= env.Duration)
                        {
                            // The window check is skipped for the full 0..1 range. With 0.25 and
                            // 0.75 and a lifetime of 2, emission happens only between 0.5 and 1.5
                            // seconds.
                            if (env.StartEmitTimePercent != 0.0f || env.EndEmitTimePercent != 1.0f)
                            {
                                float start = env.StartEmitTimePercent * context.LifeTime;
                                float end = env.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < start || context.ElapsedTime > end)
                                {
                                    // Skipped contexts leave EmitCount unchanged, so time outside
                                    // the window is not saved up for later.
                                    continue;
                                }
                            }

                            tmp.EmitCount = context.EmitCount + tmp.FrameTime;

                            while ((tmp.EmitCount >= env.EmissionRate) && (layer.ParticlesCount < maxParticleCount))
                            {
                                tmp.EmitCount -= env.EmissionRate;

                                // The leftover divided by the frame time is the fraction of the
                                // frame since this particle's moment of birth, for example 0.011 /
                                // 0.016 = 0.6875, which places it that far back toward
                                // PrevPosition.
                                InitParticle(random, layer, ref context, in origin, in transform,
                                    &particles[layer.ParticlesCount], tmp.EmitCount * tmp.InvertedFrameTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Ages the new particle by the leftover time so particles born in
                                // the same frame do not all start at the same age. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, tmp.EmitCount);
                                // Keyframes the leftover time has already passed are advanced one
                                // by one; a zero time step re-checks each new target without
                                // ageing the particle again.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // When the particle is not kept, ParticlesCount is not increased,
                                // so the next particle reuses the slot while the emit time it used
                                // is still spent.
                                if (kept)
                                {
                                    //Create emitter
                                    ref EmitterContext childEmitter = ref birthLayer.AddEmitter();
                                    // PrevPosition is the spawn point and Position is taken after
                                    // the catch-up step, so the child context starts with a path
                                    // covering the particle's first partial frame.
                                    childEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, environmentContext, &particles[layer.ParticlesCount], 
                                        tmp.EmitCount);
                                    childEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    childEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                    childEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    childEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    childEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    childEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    childEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    childEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starts at leftover minus frame time, for example 0.006 -
                                    // 0.016 = -0.010, so once one frame time of 0.016 is added it
                                    // holds 0.006, the particle's age.
                                    childEmitter.EmitCount = tmp.EmitCount - tmp.FrameTime;
                                    childEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    childEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability 
                                        ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }

                            // This holds only when the loop stopped because the layer was full;
                            // the modulo drops the backlog, so 0.016 with rate 0.005 keeps 0.001
                            // instead of releasing a burst later.
                            if (tmp.EmitCount >= env.EmissionRate)
                            {
                                tmp.EmitCount %= env.EmissionRate;
                            }

                            context.EmitCount = tmp.EmitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still short of the start of the keyframe
        /// at KeyFrameIndex. With lifetime 2 and a target start of 0.5, it returns true until the
        /// elapsed time reaches 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Scales gravity and wind by the layer's scale once per update, so StepParticle reads the
        /// scaled values from the context.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, 
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Colour, size and frame follow the per-second
        /// rates set by NextKeyFrame, velocity and position use an Euler step, and blend and
        /// turbulence then change only the render copies.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle5488712* particle, float timeInSeconds)
        {
            //Update color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // The radial and tangential terms are skipped while the particle sits exactly on its
            // emit point, so a zero vector is never normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialAccel, tangentialAccel;

                Vector2D.Normalize(in particle->Position, out radialAccel);
                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel pushes
                // the particle around the emit point.
                Vector2D tangentNormalaized = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentNormalaized.X *= particle->TangentialAccel;
                tangentNormalaized.Y *= particle->TangentialAccel;
                acceleration.X = radialAccel.X + tangentNormalaized.X;
                acceleration.Y = radialAccel.Y + tangentNormalaized.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticPointDirections;
            // The pull grows with the distance from the particle's world position (EmitPosition +
            // Position) to MagneticPoint.
            magneticPointDirections.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X
                - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticPointDirections.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y
                - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticPointDirections, out acceleration);

            //Update direction
            Vector2D airResistances;
            // Drag is proportional to the current velocity and opposes it.
            airResistances.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistances.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistances, out acceleration);

            // Velocity is updated first and the new value then moves the position, in a
            // semi-implicit Euler step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            //Update position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //Update wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position each step, so the blend and
            // turbulence offsets below do not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Apply blend pos
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime)
                * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            //Apply turbulence
            int posX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X *
                context->ElapsedTime);
            int posY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            posX = posX < 0 ? -posX : posX;
            posY = posY < 0 ? -posY : posY;

            // The map is tiled with mirroring: vX is the tile number and tU the offset within it.
            // On odd tiles the offset flips, so with width 64 and posX 70, vX is 1, tU is 6 and
            // becomes 6 + (63 - 12) = 57.
            int vX = posX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int vY = posY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int tU = posX - vX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int tV = posY - vY * physicsEnvironment.TurbulenceMapImageSize.Height;
            tU += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tU << 1)) * (vX & 1);
            tV += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (tV << 1)) * (vY & 1);

            // Turbulence fades in over TurbulenceFadeInTime seconds of particle age and then stays
            // at full strength.
            float turbulenceScale = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceScale > 1.0f)
            {
                turbulenceScale = 1.0f;
            }

            // The map is read as one byte per texel in rows of Width bytes, so it must hold at
            // least Width times Height bytes.
            byte* buffer = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            turbulence.X = buffer[tU + (tV * physicsEnvironment.TurbulenceMapImageSize.Width)];
            // The Y component reads the vertically mirrored row, so the two axes get different
            // samples from one map.
            turbulence.Y = buffer[tU + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tV)
                * physicsEnvironment.TurbulenceMapImageSize.Width)];
            // Together with the subtraction below, byte 0 maps to -1 and byte 255 to about +1.
            Vector2D.Multiply(in turbulence, 0.007843138f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);
            Vector2D turbulenceResult;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceScale, out turbulenceResult);
            Vector2D.Add(in particle->RenderPosition, in turbulenceResult, out particle->RenderPosition);
            float size = physicsEnvironment.TurbulenceAffectSize * turbulenceScale;
            // Size turbulence uses only the X sample, and the render size is kept from going
            // negative.
            particle->RenderSizeX += turbulence.X * size;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each flagged
        /// property reaches its randomized target exactly when that keyframe's start time arrives.
        /// Returns false when the particle should end.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe the particle either dies (false) or wraps to keyframe 0 with
            // its elapsed time reset when Loopback is set. With fewer than two keyframes, or no
            // lifetime, it dies even with Loopback, because the index is advanced below.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which properties change
            // during the coming segment.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the new keyframe starts. With lifetime 2, a
            // start of 0.5 and elapsed time 0, it is 1.0, so ColorR moving from 0.2 to a target of
            // 1.0 gets a rate of 0.8 per second.
            float remainTime = 1.0f / ((keyFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            float pattern, currentValue;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                pattern = 1.0f - (random.NextFloat() * 2.0f);
                currentValue = keyFrame.Color.R;
                particle->DeltaColorR = ((currentValue + (keyFrame.ColorVariance.R * pattern)
                    - particle->ColorR) * remainTime);
            }
            else
            {
                // Properties without a flag get a zero rate and keep their current value through
                // the segment.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                pattern = 1.0f - (random.NextFloat() * 2.0f);
                currentValue = keyFrame.Color.G;
                particle->DeltaColorG = ((currentValue + (keyFrame.ColorVariance.G * pattern)
                    - particle->ColorG) * remainTime);
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                pattern = 1.0f - (random.NextFloat() * 2.0f);
                currentValue = keyFrame.Color.B;
                particle->DeltaColorB = ((currentValue + (keyFrame.ColorVariance.B * pattern)
                    - particle->ColorB) * remainTime);
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                pattern = 1.0f - (random.NextFloat() * 2.0f);
                currentValue = keyFrame.Color.A;
                particle->DeltaColorA = ((currentValue + (keyFrame.ColorVariance.A * pattern)
                    - particle->ColorA) * remainTime);
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                pattern = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (keyFrame.Size.X + (keyFrame.SizeVariance.X * pattern)
                     - particle->SizeX) * remainTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw happens whether or not Frame is flagged, so the number of random draws per
            // call does not depend on that flag.
            pattern = 1.0f - (random.NextFloat() * 2.0f);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + (keyFrame.FrameVariance
                    * pattern) - particle->Frame) * remainTime;
            }
            else
            {
                // Without the Frame flag, the frame rate is redrawn from the emitter settings
                // instead of aiming at the keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * pattern);
            }

            return true;
        }
    }
}
