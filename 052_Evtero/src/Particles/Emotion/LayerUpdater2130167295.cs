/*
 * Advances one particle layer per frame. It ages and moves the existing particles, spawns new ones
 * from the layer's emitter contexts, and keeps child emitter contexts in other layers in step with
 * each particle. Update converts the millisecond frame time to seconds and runs ProcessLifeTime
 * and StepParticle on each live particle. When a particle passes its keyframe, Update calls
 * NextKeyFrame, which either sets per-second deltas toward the next keyframe or ends the particle
 * and hands its final state to a new death-layer emitter context. New particles come from
 * InitParticle, first as bursts counted by each context's EmitParticleCount and then at a fixed
 * interval set by EmissionRate, and each one gets its own birth-layer emitter context. Particles
 * are raw Particle16236616 records inside layer.ParticlesData: layer.ParticlesCount marks how many
 * are live, and a removed record is filled by moving the last one into its slot.
 */
using Evtero.Utils;
using System;
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167295 : LayerUpdater
    {
        /// <summary>
        /// Reports the unmanaged size of one particle record; Update reads layer.ParticlesData as a
        /// packed array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        /// <summary>
        /// Fills a new particle record from the emitter settings, the layer's first keyframe and
        /// the spawning context. delta is the fraction of the frame to step back toward the
        /// context's previous position: 0 for bursts, and leftover time divided by frame time for
        /// interval emission. The record is left at KeyFrameIndex 0 with no deltas; callers run
        /// NextKeyFrame right after to aim it at keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            float temp;
            Vector2D posRange, pos;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a random value r to 1 - 2r, so r in [0, 1) gives a factor in (-1, 1] that
            // spreads LifeTime evenly around emitter.LifeTime by up to LifeTimeVariance; every
            // other "variance" line below uses the same pattern.
            temp = 1 - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;


            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 it is the
            // context's current position, and with delta 0.25 it lies a quarter of the way back
            // toward where the context was last frame, which spreads particles emitted within one
            // frame along the context's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D temp2);
            Vector2D.Multiply(in temp2, delta, out temp2);
            Vector2D.Add(in emitterContext.Position, in temp2, out particle->EmitPosition);

            // The local offset is built in steps: the emitter function's shape, then a uniform
            // jitter of up to ±PositionVariance on each axis, then the emitter offset relative to
            // origin. Only this offset goes through the 2×2 transform; EmitPosition does not.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
            // posRange is kept because the same random values pick the color-mask pixel below, so
            // the mask color matches where the particle landed inside the variance box.
            posRange.X = random.NextFloat();
            pos.X += (posRange.X * 2 - 1) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            posRange.Y = random.NextFloat();
            pos.Y += (posRange.Y * 2 - 1) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies the matrix to the offset as a 2×2 linear map (A B / C D) with no
            // translation; Position stays relative to EmitPosition for the particle's whole life.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            temp = 1 - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees; the resulting unit direction is rotated by
            // the same transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // The random speed scales the unit direction, so Direction holds a velocity from here
            // on and StepParticle integrates it as one.
            temp = 1 - random.NextFloat() * 2;
            temp = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= temp;
            particle->Direction.Y *= temp;

            temp = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            temp = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            // Inherited velocity is added after the transform, so the parent context's Direction
            // is taken as it is without passing through the matrix.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the same [0, 1) samples onto pixel indices. For example, a width of 64 and
            // posRange.X of 0.5 give (int)(0.5 * 63) = 31. The image is read as row-major 32-bit
            // pixels, so the offset is x + y * width.
            int xMask = (int)(posRange.X * (emitter.ColorMaskImageSize.Width - 1));
            int yMask = (int)(posRange.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskData = (uint*)emitter.ColorMaskImage;
            colorMaskData += xMask + yMask * emitter.ColorMaskImageSize.Width;

            Color colorMask = new Color(*colorMaskData);
            // Scales each 0–255 channel into the 0–1 range by multiplying by 1/255.
            ColorF colorMaskF = new ColorF(colorMask.R * 0.003921569f, colorMask.G * 0.003921569f, colorMask.B * 0.003921569f, colorMask.A * 0.003921569f);

            temp = 1 - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask value is stored per particle because NextKeyFrame multiplies every later
            // keyframe color target by it, so the tint lasts all through the particle's life.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            // Linear blend by ColorInheritance between the masked keyframe color and the parent
            // context's color. For example, inheritance 0.25, masked 0.8 and context 0.4 give 0.8
            // * 0.75 + 0.4 * 0.25 = 0.7; the random variance is added after the blend.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            // Size uses the same inheritance blend as color but no mask. RenderSize starts equal
            // to Size, and StepParticle keeps the two equal.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            particle->RenderSizeX = particle->SizeX;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * temp;
            particle->RenderSizeY = particle->SizeY;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;

            temp = 1 - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }

        /// <summary>
        /// Runs one frame for the layer in three passes over the same particle array: update the
        /// live particles, spend burst counts, then emit at the EmissionRate interval. The first
        /// pass also refreshes each particle's birth-layer context so child emitters follow their
        /// parent particle.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; all lifetimes, rates and deltas below are in seconds.
            float timeInSeconds = frameTime * 0.001f;
            // Used only to turn the leftover emission time into the delta fraction passed to
            // InitParticle.
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* dataPtr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)dataPtr;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // Gravity and wind scaled for this frame live in a one-element stack buffer shared
                // by every StepParticle call in this Update, including the steps given to newly
                // emitted particles.
                PhysicsEnvironmentContext* envContext = stackalloc PhysicsEnvironmentContext[1];
                envContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, envContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A true result means the particle is still before its target keyframe and
                    // moves by the full frame time. A false result means it reached that keyframe
                    // this frame, and it is either advanced or ended below without being stepped
                    // in this pass.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, envContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // The particle ends. The birth-layer context of particle i is removed,
                            // because the loop reads birthLayer.EmitterContexts[i] for particle i
                            // and relies on the two staying aligned by index.
                            birthLayer.RemoveEmitter(i);

                            // The death-layer context starts from the particle's final render
                            // state, with its own burst count and a probability roll that decides
                            // whether it will ever emit over time.
                            ref var deathEmitter = ref deathLayer.AddEmitter();
                            deathEmitter.Position = particles[i].RenderPosition;
                            deathEmitter.PrevPosition = deathEmitter.Position;
                            deathEmitter.Direction = particles[i].Direction;
                            deathEmitter.Color.R = particles[i].ColorR;
                            deathEmitter.Color.G = particles[i].ColorG;
                            deathEmitter.Color.B = particles[i].ColorB;
                            deathEmitter.Color.A = particles[i].ColorA;
                            deathEmitter.Size.X = particles[i].RenderSizeX;
                            deathEmitter.Size.Y = particles[i].RenderSizeY;
                            deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitter.EmitCount = 0;
                            deathEmitter.LifeTime = particles[i].LifeTime;
                            // float.MinValue stays negative after any realistic sum of frame
                            // times, which is what keeps a failed roll from emitting.
                            deathEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last live record is copied into slot i, so order is
                            // not kept and the moved record is handled when i is revisited.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // NextKeyFrame advanced the particle. Taking back this frame's time
                            // lets the revisit of slot i add it once more without counting it
                            // twice and test the new keyframe's start time. Several keyframes can
                            // be passed in one frame this way, until one is still ahead and the
                            // particle is stepped.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Revisits the same slot, which now holds either the moved last particle
                        // or the same particle aimed at its next keyframe; without this, that slot
                        // would be skipped or never stepped.
                        i--;
                        continue;
                    }
                    // Copies the particle's new state into its birth-layer context and keeps the
                    // old position as PrevPosition, which InitParticle uses to spread that
                    // context's own emissions along the movement.
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Called once before any InitParticle call of this frame, since InitParticle calls
                // Emit with the same parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The limit is clamped to the buffer's Capacity because new records are written at
                // index ParticlesCount.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref emitters[i];

                    // Burst emission: each context spends its EmitParticleCount with delta 0, so
                    // all of its burst appears at the context's current position. If the limit
                    // stops the loop, the rest of the count stays on the context and is spent in
                    // later frames.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, 0);
                        // Aims the new particle at keyframe 1; the burst particle keeps its zero
                        // age and is not stepped until the next Update.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        ref var emitterEx = ref birthLayer.AddEmitter();
                        emitterEx.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterEx.PrevPosition = emitterEx.Position;
                        emitterEx.Direction = particles[layer.ParticlesCount].Direction;
                        emitterEx.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterEx.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterEx.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterEx.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterEx.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterEx.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        emitterEx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterEx.EmitCount = 0;
                        emitterEx.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterEx.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;

                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the interval in seconds between emissions: the accumulated
                // time is reduced by it once per particle, and a value of 0 or less turns interval
                // emission off.
                float emitRate = environment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];
                        float nextEmitTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (nextEmitTime < 0) continue;

                        // A Duration of -1 allows emission for the context's whole life; otherwise
                        // emission stops once the context's ElapsedTime passes Duration.
                        if (environment.Duration == -1 || nextEmitTime <= environment.Duration)
                        {
                            // The window is a fraction of the context's LifeTime. For example,
                            // percents 0.2 and 0.8 with LifeTime 2 allow emission only while
                            // ElapsedTime is between 0.4 and 1.6. Skipped frames leave EmitCount
                            // unchanged, so time outside the window does not build up.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float minTime = environment.StartEmitTimePercent * emitter.LifeTime;
                                float maxTime = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < minTime || emitter.ElapsedTime > maxTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount holds leftover time carried over from earlier frames. For
                            // example, with a carry of 0.004, a frame of 0.016 and a rate of 0.01,
                            // localTime is 0.02. Two particles follow, with remaining times 0.01
                            // and 0, which become deltas 0.625 and 0 and a carry of 0.
                            float localTime = emitter.EmitCount + timeInSeconds;
                            while (localTime >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                localTime -= emitRate;

                                // After the subtraction, localTime is how long before the end of
                                // the frame this particle was born, so it also serves as the
                                // particle's age.
                                InitParticle(random, layer, ref emitter, in origin,in transform, particles + layer.ParticlesCount, localTime * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, localTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref var emitterEx = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the particle is stepped by its
                                    // age and Position after, so the child context starts with a
                                    // movement that matches its partial frame.
                                    emitterEx.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    StepParticle(layer.PhysicsEnvironment, envContext, particles + layer.ParticlesCount, localTime);
                                    emitterEx.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterEx.Direction = particles[layer.ParticlesCount].Direction;

                                    emitterEx.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterEx.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterEx.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterEx.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterEx.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterEx.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    emitterEx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starts the child's accumulator at localTime - timeInSeconds,
                                    // so that after one more frame of this length is added it
                                    // equals localTime, the time the particle has already existed.
                                    emitterEx.EmitCount = localTime - timeInSeconds;
                                    emitterEx.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterEx.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // This only happens when the particle limit stopped the loop. The
                            // modulo drops whole intervals, so no backlog is released all at once
                            // later; for example, 0.035 with a rate of 0.01 becomes 0.005.
                            if (localTime >= emitRate)
                            {
                                //overflow
                                localTime %= emitRate;
                            }

                            emitter.EmitCount = localTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before its target keyframe,
        /// which is reached at StartTimePercent * LifeTime. For example, LifeTime 2 and
        /// StartTimePercent 0.5 put it at 1.0 seconds; KeyFrameIndex already points at that target
        /// because NextKeyFrame moves it forward.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Applies the caller's scale to gravity and wind once per Update rather than once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds with explicit Euler steps. Properties change
        /// by the per-second deltas set by NextKeyFrame, acceleration updates the velocity in
        /// Direction, and velocity plus wind update Position. RenderPosition is rebuilt from
        /// EmitPosition + Position on every call, so the blend and curve offsets added at the end
        /// never build up across frames.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D pAccel = Vector2D.Zero;
            // Radial and tangential acceleration act along the offset from EmitPosition; a
            // particle exactly at its emit point has no direction to normalize, so it gets
            // neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // (normal.Y, -normal.X) is normal turned a quarter turn; for example (1, 0)
                // becomes (0, -1).
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                pAccel.X = normal.X + tangential.X;
                pAccel.Y = normal.Y + tangential.Y;
            }
            pAccel.X += context->Gravity.X;
            pAccel.Y += context->Gravity.Y;

            // The pull grows with the distance from the particle's unblended position
            // (EmitPosition + Position) to MagneticPoint, not from RenderPosition.
            Vector2D.Multiply(new Vector2D(physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X, physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y),
                physicsEnvironment.MagneticForce, out Vector2D magForce);
            Vector2D.Add(in pAccel, in magForce, out pAccel);

            // The drag is proportional to the velocity and points against it.
            Vector2D.Multiply(-particle->Direction, physicsEnvironment.AirResistance, out Vector2D airForce);
            Vector2D.Add(in pAccel, in airForce, out pAccel);

            particle->Direction.X += pAccel.X * timeInSeconds;
            particle->Direction.Y += pAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is never added to the velocity, so drag does
            // not slow it down.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the life fraction times BlendAlphaMultiplier; for
            // example, half of its life with a multiplier of 1 gives 0.5.
            var percent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);

            percent = particle->ElapsedTime / particle->LifeTime;
            // The curve point at the life fraction is added as an offset on top of the blended
            // render position.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percent, out Vector2D tempVector);
            Vector2D.Add(in particle->RenderPosition, in tempVector, out particle->RenderPosition);
        }

        /// <summary>
        /// Aims the particle at its next keyframe by setting per-second deltas that reach the
        /// target value when that keyframe's start time is reached. The flags of the keyframe being
        /// left decide which properties change; the others get a delta of 0 and hold their value.
        /// It returns false only when the particle has to end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last keyframe there is no next one to blend toward; with loopback the
            // particle restarts at keyframe 0 with its clock reset. A particle with no lifetime
            // ends even with Loopback.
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
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float percent, tempValue, targetValue, spdOffset;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the seconds left until the next keyframe. For example, LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 seconds, giving 1.25; a ColorR of
            // 0.2 with a target of 1.0 then gets a delta of 0.8 * 1.25 = 1.0 per second.
            percent = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                // Color targets are multiplied by the particle's stored mask, so the tint chosen
                // at spawn stays on every keyframe.
                targetValue = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (targetValue + nextKeyFrame.ColorVariance.R * spdOffset - particle->ColorR) * percent;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                targetValue = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (targetValue + nextKeyFrame.ColorVariance.G * spdOffset - particle->ColorG) * percent;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                targetValue = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (targetValue + nextKeyFrame.ColorVariance.B * spdOffset - particle->ColorB) * percent;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                targetValue = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (targetValue + nextKeyFrame.ColorVariance.A * spdOffset - particle->ColorA) * percent;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * spdOffset - particle->SizeX) * percent;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * spdOffset - particle->SizeY) * percent;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                spdOffset = 1 - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * spdOffset - particle->Rotate) * percent;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Drawn before the branch, so this random value is used whether or not the Frame flag
            // is set, unlike the flagged properties above, which draw only when their flag is on.
            spdOffset = 1 - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * spdOffset - particle->Frame) * percent;
            }
            else
            {
                // Without the Frame flag, the frame advances at a fresh random emitter rate
                // instead of aiming at the keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * spdOffset;
            }

            return true;
        }
    }
}
