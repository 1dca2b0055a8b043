/*
 * Advances one particle layer by a frame and links each live particle to a matching emitter
 * context in a birth layer, and each ended particle to a new emitter context in a death layer.
 * Update converts the millisecond frame time to seconds and ages every particle. Particles that
 * are still short of their target keyframe are stepped by StepParticle, and the others move to a
 * new keyframe or are swap-removed. It then spawns burst particles and rate-based particles from
 * this layer's emitter contexts, capped by ParticleLimit and Capacity. InitParticle samples a
 * particle's starting state from the emitter and keyframe 0, NextKeyFrame sets per-second deltas
 * toward the next keyframe, and StepParticle applies those deltas and the physics environment.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048036863 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle; Update reinterprets layer.ParticlesData as an array of
        /// Particle7848008 records of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle7848008); }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter's base values plus random variance, and from
        /// keyframe 0, blended with the spawning emitter context by the inheritance factors. delta
        /// is the fraction of the frame that has passed since the particle's birth: 0 for bursts,
        /// and leftover time divided by frame time for rate-based spawns.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D vector_2i = default, vector_2j;
            ref Emitter emitter = ref layer.Emitter;

            // Maps NextFloat's value r to 1 - 2r, so r = 0.25 gives 0.5 and a lifetime of LifeTime
            // + 0.5 * LifeTimeVariance; the same pattern scales every variance below.
            float var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D vector_2 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, which moves the birth
            // point back along the context's last motion. With a 0.016 s frame and 0.004 s of
            // leftover time, delta is 0.25, a quarter of the way back.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector_2);
            Vector2D.Multiply(in vector_2, delta, out vector_2);
            Vector2D.Add(in emitterContext.Position, in vector_2, out (*particle).EmitPosition);

            // The local offset is the emitter function's sample, plus a random position variance,
            // plus the emitter position relative to origin. It then goes through the 2x2 transform
            // (A B / C D) with no translation, and is stored relative to EmitPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vector_2j);
            vector_2i.X = random.NextFloat();
            vector_2j.X += (vector_2i.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            vector_2j.X += emitter.EmitterPosition.X - origin.X;
            vector_2i.Y = random.NextFloat();
            vector_2j.Y += (vector_2i.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            vector_2j.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * vector_2j.X + transform.B * vector_2j.Y;
            (*particle).Position.Y = transform.C * vector_2j.X + transform.D * vector_2j.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            var = 1.0f - (random.NextFloat() * 2.0f);
            float cosAngle, sinAngle;
            // The angle is in degrees with random variance; the unit direction is rotated by the
            // same transform before it is scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out cosAngle, out sinAngle);
            (*particle).Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            (*particle).Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            var = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Each channel is a linear blend of keyframe 0 and the context value. For example,
            // keyframe R 1.0, context R 0.2 and ColorInheritance 0.5 give 0.6, before the variance
            // is added.
            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            // Size uses the same blend as color, and RenderSize starts equal to Size.
            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            (*particle).RenderSizeX = (*particle).SizeX;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * var;
            (*particle).RenderSizeY = (*particle).SizeY;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;

            var = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// frameTime is in milliseconds. Particle i is always mirrored by
        /// birthLayer.EmitterContexts[i], so every removal and append of a particle is paired with
        /// RemoveEmitter or AddEmitter on the birth layer.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameTimeInSec = frameTime * 0.001f;
            float invFrameTimeInSec = 1.0f / frameTimeInSec;
            layer.ElapsedTime += frameTimeInSec;

            // Pinning the byte array keeps the particle pointer valid while records are read,
            // written and moved in place.
            fixed (byte* r_ParticlesAddress = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)r_ParticlesAddress;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // A single stack context holds the layer's elapsed time and the scaled gravity and
                // wind; it is computed once here and shared by every StepParticle call in this
                // update.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // cycle through existing particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // frame step
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSec))
                    {
                        // Only particles that are still before their target keyframe's start time
                        // are integrated this frame.
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], frameTimeInSec);
                    }
                    else
                    {
                        // die
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The particle has no keyframe left: its birth-layer context is
                            // removed, and a death-layer emitter is seeded from its final render
                            // state.
                            birthLayer.RemoveEmitter(i);

                            ref var emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so the death emitter's particles
                            // interpolate no motion on their first spawn.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            // The death emitter gets its burst size from the death layer's
                            // InitialParticleCount, which the burst loop of that layer's update
                            // uses.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed EmitProbability roll sets ElapsedTime to float.MinValue,
                            // the most negative float. Adding frame times does not make it
                            // non-negative, so the rate-based loop skips the context, while its
                            // burst count still stands.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-removal: the last particle is copied into slot i, so particle
                            // order is not preserved.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the aging, so the retry through i-- adds frameTimeInSec
                            // back once and checks the particle against its new keyframe without
                            // counting the frame twice.
                            particles[i].ElapsedTime -= frameTimeInSec;
                        }

                        // Slot i is processed again: either the same particle at its new keyframe,
                        // or the particle just moved in from the end. If i was the last slot, the
                        // count has dropped and the loop ends.
                        i--;

                        continue;
                    }

                    // Position becomes PrevPosition before it is updated, so the child layer's
                    // InitParticle can interpolate spawn points along this frame's path.
                    ref var currentEmitterContext = ref birthLayer.EmitterContexts[i];
                    currentEmitterContext.PrevPosition = currentEmitterContext.Position;
                    currentEmitterContext.Position = particles[i].RenderPosition;
                    currentEmitterContext.Direction = particles[i].Direction;
                    currentEmitterContext.Color.R = particles[i].ColorR;
                    currentEmitterContext.Color.G = particles[i].ColorG;
                    currentEmitterContext.Color.B = particles[i].ColorB;
                    currentEmitterContext.Color.A = particles[i].ColorA;
                    currentEmitterContext.Size.X = particles[i].RenderSizeX;
                    currentEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // init existing emitters
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                // These are this layer's own emitter contexts, which spawn particles into this
                // layer.
                var emitterContexts = layer.EmitterContexts;
                // The unchecked cast turns a negative ParticleLimit into a huge unsigned value,
                // for example -1 becomes 4294967295, which the clamp then reduces to Capacity.
                var limitCapacity = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (limitCapacity > layer.Capacity)
                {
                    limitCapacity = layer.Capacity;
                }

                // Bursts: each context emits its remaining EmitParticleCount once, at its current
                // position (delta 0). Particles left over when capacity is full stay counted for
                // later frames.
                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limitCapacity)
                    {
                        // init particle
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // Moves the new particle from keyframe 0 toward keyframe 1 and sets its
                        // deltas; the return value is not checked here.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Appending a birth context for each new particle keeps
                        // birthLayer.EmitterContexts aligned with the particle array.
                        ref var currentEmitterContext = ref birthLayer.AddEmitter();
                        currentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        currentEmitterContext.PrevPosition = currentEmitterContext.Position;
                        currentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        currentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        currentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        currentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        currentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        currentEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        currentEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        currentEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        currentEmitterContext.EmitCount = 0.0f;
                        currentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        currentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the interval in seconds between particles, because
                // accumulated seconds are compared with it and reduced by it.
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // update time of emitter
                        var emitterElapsedTime = (emitterContext.ElapsedTime += frameTimeInSec);
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            // Skipped contexts keep their EmitCount, because the store at the end
                            // of the loop is not reached.
                            continue;
                        }
                        // A Duration of -1 means the context can emit for as long as it lives.
                        if (emitterEnvironment.Duration != -1.0f && emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The emission window is a fraction of the context's LifeTime: with
                        // LifeTime 2, start 0.25 and end 0.5, spawning happens only between 0.5 s
                        // and 1.0 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var emitterStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var emitterEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < emitterStartTime || emitterContext.ElapsedTime > emitterEndTime)
                            {
                                continue;
                            }
                        }

                        // spawn particles in limit of forecast time
                        float currentEmitCount = emitterContext.EmitCount + frameTimeInSec;
                        // With emitRate 0.005, a 0.016 s frame and EmitCount 0, three particles
                        // spawn, with 0.011, 0.006 and 0.001 s of leftover time. The oldest is
                        // spawned first.
                        while (currentEmitCount >= emitRate && layer.ParticlesCount < limitCapacity)
                        {
                            // After the subtraction, currentEmitCount is how long ago in this
                            // frame the particle was born.
                            currentEmitCount -= emitRate;

                            // The leftover time as a fraction of the frame places the birth point
                            // back along the emitter's path; 0.011 / 0.016 gives 0.6875.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], currentEmitCount * invFrameTimeInSec);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, currentEmitCount);
                            // Each retry passes 0, because the leftover age was already added; it
                            // only checks the particle against the keyframe NextKeyFrame just
                            // selected.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept does not increment ParticlesCount and
                            // gets no birth context, so its slot is reused and the arrays stay
                            // aligned.
                            if (kept)
                            {
                                ref var currentEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before and Position after the
                                // leftover-time step, so the birth context records the motion made
                                // so far.
                                currentEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], currentEmitCount);
                                currentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                currentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                currentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                currentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                currentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                currentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                currentEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                currentEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                currentEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Stored as leftover minus a full frame, so adding one frame time
                                // gives back the leftover: 0.004 - 0.016 = -0.012, and -0.012 +
                                // 0.016 = 0.004.
                                currentEmitterContext.EmitCount = currentEmitCount - frameTimeInSec;
                                currentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                currentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // Reached when capacity stopped the loop: whole intervals are dropped so
                        // no backlog builds up, and 0.016 with rate 0.005 keeps 0.001.
                        if (currentEmitCount >= emitRate)
                        {
                            currentEmitCount = currentEmitCount % emitRate;
                        }

                        emitterContext.EmitCount = currentEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before the start time of
        /// keyframes[KeyFrameIndex], the target keyframe. With LifeTime 2 and StartTimePercent 0.5,
        /// it stays true until the age reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer's scale into the shared context; the magnetic and
        /// blend values are read unscaled in StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Applies the keyframe deltas linearly, then integrates motion. Velocity is updated first
        /// from radial, tangential, gravity, magnetic and air-resistance acceleration, then
        /// position moves by the new velocity plus wind.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential acceleration follow Position, which is relative to
            // EmitPosition. They are skipped at exactly the birth point, where there is no
            // direction to normalize.
            Vector2D accelVector = Vector2D.Zero;

            Vector2D pDirection = default;
            if (((*particle).Position.X != 0f) || ((*particle).Position.Y != 0f))
            {
                Vector2D.Normalize(in (*particle).Position, out pDirection);
                // The tangent is the radial direction rotated by -90 degrees: position (1, 0)
                // gives radial (1, 0) and tangent (0, -1).
                Vector2D tangent = new Vector2D(pDirection.Y, -pDirection.X);
                pDirection.X *= (*particle).RadialAccel;
                pDirection.Y *= (*particle).RadialAccel;
                tangent.X *= (*particle).TangentialAccel;
                tangent.Y *= (*particle).TangentialAccel;
                accelVector.X = pDirection.X + tangent.X;
                accelVector.Y = pDirection.Y + tangent.Y;
            }

            accelVector.X += (*context).Gravity.X;
            accelVector.Y += (*context).Gravity.Y;

            Vector2D accelMagnetic;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint.
            accelMagnetic.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            accelMagnetic.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accelVector, in accelMagnetic, out accelVector);

            Vector2D accelAirResist;
            // Air resistance opposes the current velocity in proportion to it.
            accelAirResist.X = (-(*particle).Direction.X) * physicsEnvironment.AirResistance;
            accelAirResist.Y = (-(*particle).Direction.Y) * physicsEnvironment.AirResistance;
            Vector2D.Add(in accelVector, in accelAirResist, out accelVector);

            (*particle).Direction.X += accelVector.X * timeInSeconds;
            (*particle).Direction.Y += accelVector.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // blendFactor is the age fraction times BlendAlphaMultiplier: 1 s of a 2 s lifetime
            // with a multiplier of 0.5 gives 0.25. RenderPosition is rebuilt from EmitPosition +
            // Position on each step, so the pull toward BlendPosition does not build up across
            // frames.
            var blendFactor = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to the next keyframe and sets per-second deltas so that each flagged
        /// property reaches its randomized target value when that keyframe starts. Returns false
        /// only when the last keyframe was reached and looping does not apply.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // A looping particle restarts at keyframe 0 with its age reset, reusing the same
            // lifetime. A particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which properties animate during the
            // coming segment.
            ref KeyFrame2 currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float sign;
            float value;
            float time;

            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The reciprocal of the seconds until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and age 0.2 this is 1 / 0.8 = 1.25, so ColorR going from 1 to 0
            // gets a delta of -1.25 per second.
            time = 1.0f / ((nextKeyFrame.StartTimePercent * (*particle).LifeTime) - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = (value + nextKeyFrame.ColorVariance.R * sign - (*particle).ColorR) * time;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = (value + nextKeyFrame.ColorVariance.G * sign - (*particle).ColorG) * time;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = (value + nextKeyFrame.ColorVariance.B * sign - (*particle).ColorB) * time;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = (value + nextKeyFrame.ColorVariance.A * sign - (*particle).ColorA) * time;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * sign - (*particle).SizeX) * time;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * sign - (*particle).SizeY) * time;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                sign = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * sign - (*particle).Rotate) * time;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // The random sign is drawn before the branch, so both paths use it. With the Frame
            // flag, FrameSpeed is set to reach the target frame; otherwise it takes the emitter's
            // randomized speed.
            sign = 1.0f - (random.NextFloat() * 2.0f);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * sign - (*particle).Frame) * time;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * sign;
            }

            return true;
        }
    }
}
