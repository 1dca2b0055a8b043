/*
 * Advances one particle layer by one frame and spawns its new particles, storing each particle as
 * a raw Particle7585864 record inside the layer's byte buffer. Update first ages and moves the
 * existing particles, advancing or ending them at keyframe boundaries. It then emits burst
 * particles from the layer's emitter contexts, followed by time-based particles at EmissionRate.
 * Every particle kept in this layer also gets an emitter context in layer.BirthLayer, refreshed
 * each frame with the particle's position, velocity, colour and size, so these particles act as
 * emitters for that layer. NextKeyFrame turns the gap to the next keyframe into per-second rates
 * that StepParticle applies, and ProcessLifeTime tells when that gap has run out.
 */
using System;
using System.Linq;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047774701 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update reinterprets layer.ParticlesData as an
        /// array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a fresh record from the emitter settings; delta is the fraction of the frame to
        /// step back toward the emitter's previous position, and 0 means the current position.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D vector, directionVector;
            ref Emitter emitter = ref layer.Emitter;

            // LIFE 
            float rndVar = 1.0f - random.NextFloat() * 2.0f;
            // Each rndVar is 1 - 2r for a random draw r, so r = 0.25 gives 0.5 and adds half of
            // the variance, while r = 0.75 subtracts half.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rndVar;

            // ANIMATION KEY FRAMES
            particle->KeyFrameIndex = 0;
            // ElapsedTime is the particle's age across all keyframes; it is not reset between
            // keyframes, only when NextKeyFrame loops back.
            particle->ElapsedTime = 0.0F;

            // POSITION

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var eDelta);
            // eDelta points from the current to the previous emitter position, so with a 0.016 s
            // frame and a particle born 0.008 s ago, delta is 0.5 and the particle is placed
            // halfway back along the emitter's path.
            Vector2D.Multiply(in eDelta, delta, out var positionOffset);
            Vector2D.Add(in emitterContext.Position, in positionOffset, out particle->EmitPosition);

            // directionVector starts as the shape offset produced by the layer's emitter function,
            // which Update prepares before any call here.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out directionVector);
            vector.X = random.NextFloat();
            // The jitter spans plus or minus PositionVariance on each axis, and then the emitter's
            // offset from origin is added.
            directionVector.X += (vector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            directionVector.X += emitter.EmitterPosition.X - origin.X;
            vector.Y = random.NextFloat();
            directionVector.Y += (vector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            directionVector.Y += emitter.EmitterPosition.Y - origin.Y;
            // Position is the offset from EmitPosition after the 2x2 transform, with A and B on
            // the first row and C and D on the second; the render position is the sum of the two.
            particle->Position.X = transform.A * directionVector.X + transform.B * directionVector.Y;
            particle->Position.Y = transform.C * directionVector.X + transform.D * directionVector.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // DIRECTION
            directionVector.X += emitter.DirectionOrigin.X;
            // The direction reuses the unnormalised position offset, shifted by DirectionOrigin,
            // so particles fly away from that point; for example, an offset of (3,4) with origin
            // (0,0) gives the unit direction (0.6,0.8).
            directionVector.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left as it is rather than normalised, which gives the particle no
            // velocity of its own before inheritance.
            if (directionVector.X != 0 || directionVector.Y != 0)
                Vector2D.Normalize(in directionVector, out directionVector);
            // The transform is applied after normalising, so a scaling transform also scales the
            // speed.
            particle->Direction.X = transform.A * directionVector.X + transform.B * directionVector.Y;
            particle->Direction.Y = transform.C * directionVector.X + transform.D * directionVector.Y;

            // SPEED
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rndVar;
            // From here on, Direction holds the velocity in units per second, not a unit vector.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // RADIAL ACCELERATION
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential strengths are rolled once here and stay fixed for the
            // particle's whole life.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rndVar;

            // TANGENTIAL ACCELERATION
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rndVar;

            // SPEED INHERITANCE
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Part of the parent emitter's velocity is added; a SpeedInheritance of 1 carries it
            // over in full.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // COLOR R
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe 0's colour with the emitter context's colour by ColorInheritance: a
            // keyframe value of 1.0, a context value of 0.0 and an inheritance of 0.25 give 0.75
            // before the variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rndVar;

            // COLOR G
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rndVar;

            // COLOR B
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rndVar;

            // COLOR A
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rndVar;

            // SIZE X
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rndVar;
            // RenderSizeX mirrors SizeX here and in StepParticle; the birth emitter context reads
            // the render value.
            particle->RenderSizeX = particle->SizeX;

            // SIZE Y
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rndVar;
            particle->RenderSizeY = particle->SizeY;

            // FRAME
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            // Frame starts at keyframe 0's frame, shifted by up to FrameVariance either way.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rndVar;

            // INITIAL FRAME SPEED
            rndVar = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndVar;
        }

        /// <summary>
        /// Runs the update phase and then the two emission phases; new particles are written just
        /// past ParticlesCount and count only once ParticlesCount is raised.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so 16 becomes 0.016 seconds. Existing particles are
            // stepped before any are emitted, so new particles are aged only by their own time
            // since birth, not by the full frame.
            float deltaTime = frameTime * 0.001f;
            // delta converts a time since birth into a fraction of this frame for InitParticle.
            float delta = 1.0f / deltaTime;
            layer.ElapsedTime += deltaTime;
            // Pins the buffer so the particle pointers stay valid through both the update and the
            // emission phases; none of them may be kept past this block.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particleData = (Particle7585864*)ptr;
                var birthLayer = layer.BirthLayer;
                // One physics context on the stack, scaled once by TransformPhysicsParameters and
                // shared by every StepParticle call in this update.
                PhysicsEnvironmentContext* givenPhysicsContext = stackalloc PhysicsEnvironmentContext[1];
                givenPhysicsContext->ElapsedTime = layer.ElapsedTime;
                // Calculate physic environment
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, givenPhysicsContext);

                // ParticlesCount can shrink inside the loop, so the bound is read again on each
                // pass.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // While the particle's age is still short of its target keyframe, it is
                    // stepped by the full frame.
                    if (ProcessLifeTime(&particleData[particleIndex], layer.KeyFrames, deltaTime))
                        StepParticle(in layer.PhysicsEnvironment, givenPhysicsContext, &particleData[particleIndex], deltaTime);
                    else
                    {
                        // The target keyframe has been reached, so either the particle ends or new
                        // rates are set for the next segment.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleData[particleIndex]))
                        {
                            // Removal moves the last particle into this slot. The loop reads
                            // birthLayer.EmitterContexts[particleIndex] for particle
                            // particleIndex, so the birth layer's contexts must stay index-aligned
                            // with the particles.
                            birthLayer.RemoveEmitter(particleIndex);
                            layer.ParticlesCount--;
                            particleData[particleIndex] = particleData[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the frame time already added, because the same particle
                            // is processed again and ProcessLifeTime will add it once more.
                            particleData[particleIndex].ElapsedTime -= deltaTime;
                        }
                        // Repeats this index, which now holds either the swapped-in last particle
                        // or the same particle with new keyframe rates; if the removed particle
                        // was the last one, the lowered ParticlesCount ends the loop.
                        particleIndex--;
                        continue;
                    }

                    // Only particles that were stepped reach here. Their birth context keeps the
                    // old position as PrevPosition, so emissions in the birth layer can be spread
                    // along the path moved this frame.
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[particleIndex];
                    // Update birth emitter context
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    // Position takes the render position, which already includes the blend toward
                    // BlendPosition.
                    birthEmitterContext.Position = particleData[particleIndex].RenderPosition;
                    birthEmitterContext.Direction = particleData[particleIndex].Direction;
                    birthEmitterContext.Color.R = particleData[particleIndex].ColorR;
                    birthEmitterContext.Color.G = particleData[particleIndex].ColorG;
                    birthEmitterContext.Color.B = particleData[particleIndex].ColorB;
                    birthEmitterContext.Color.A = particleData[particleIndex].ColorA;
                    birthEmitterContext.Size.X = particleData[particleIndex].RenderSizeX;
                    birthEmitterContext.Size.Y = particleData[particleIndex].RenderSizeY;
                }

                // Called once before the emission phases, ahead of every Emit call made through
                // InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission is capped at the smaller of the layer's particle limit and its
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Emit particle from parent layer
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    // Each context is one emitter from the parent layer, and EmitParticleCount is
                    // the burst of particles still owed to it.
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                    // A burst cut off by the limit keeps its remaining count, and the loop carries
                    // on with it in a later Update once room frees up.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Add Particle
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particleData[layer.ParticlesCount], 0.0f);
                        // Burst particles are born at delta 0, at the emitter's current position,
                        // and this call sets the rates toward their first target keyframe.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]);

                        // Add emitter to birth level
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particleData[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the new birth emitter has no path to
                        // interpolate along on its first frame.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particleData[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particleData[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particleData[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particleData[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particleData[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particleData[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particleData[layer.ParticlesCount].RenderSizeY;
                        // The birth emitter starts with the birth layer's initial burst and no
                        // banked emission time.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        // The birth emitter shares the particle's lifetime, which its start and
                        // end emit percentages are measured against.
                        birthEmitterContext.LifeTime = particleData[layer.ParticlesCount].LifeTime;
                        // This roll decides, once for each birth emitter, whether it will ever
                        // emit over time.
                        birthEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Launch new particle periodically
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the time in seconds between particles for each emitter; zero or
                // less turns periodic emission off.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        // The compound assignment writes the new age back into the context.
                        float elapsedTime = emitterContext.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means no limit; otherwise emission stops once the
                        // context is older than Duration, and EmitCount is left as it was.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // Emit partition filter
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                // Example: a LifeTime of 2 with StartEmitTimePercent 0.25 and
                                // EndEmitTimePercent 0.75 allows emission only while the context's
                                // age is between 0.5 and 1.5 seconds. Outside that window, the
                                // continue also skips saving EmitCount, so the time is not banked.
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount carries the time left over from the previous frame.
                            // Example: a rate of 0.01, an EmitCount of 0.005 and a deltaTime of
                            // 0.016 give 0.021, so two particles are born, 0.011 and 0.001 seconds
                            // ago.
                            float emitTimeElapsed = emitterContext.EmitCount + deltaTime;
                            while (emitTimeElapsed >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // After the subtraction, emitTimeElapsed is the new particle's
                                // age, and emitTimeElapsed * delta is its share of the frame,
                                // which is used to place it back along the emitter's path.
                                emitTimeElapsed -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particleData[layer.ParticlesCount], emitTimeElapsed * delta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]);
                                // The new particle is aged by the time since its birth. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particleData[layer.ParticlesCount], layer.KeyFrames, emitTimeElapsed);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particleData[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A discarded particle leaves ParticlesCount unchanged, so its
                                // slot is overwritten by the next particle.
                                if (kept)
                                {
                                    // Add emitter to birth level
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is the birth point and Position is the point
                                    // after aging, so the birth emitter's first emissions spread
                                    // along that short path.
                                    birthEmitterContext.PrevPosition = particleData[layer.ParticlesCount].RenderPosition;
                                    // Steps the particle by its age only, since the update loop
                                    // above has already run for this frame.
                                    StepParticle(in layer.PhysicsEnvironment, givenPhysicsContext, &particleData[layer.ParticlesCount], emitTimeElapsed);
                                    birthEmitterContext.Position = particleData[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particleData[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particleData[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particleData[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particleData[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particleData[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particleData[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particleData[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Stores the particle's age less the frame time, for example
                                    // -0.005 for a particle 0.011 seconds old in a 0.016 second
                                    // frame.
                                    birthEmitterContext.EmitCount = emitTimeElapsed - deltaTime;
                                    birthEmitterContext.LifeTime = particleData[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the particle limit stopped the loop. The backlog
                            // is cut to less than one interval, so 0.035 with a rate of 0.01
                            // becomes 0.005, and the missed particles are dropped rather than
                            // emitted later.
                            if (emitTimeElapsed >= emissionRate)
                            {
                                emitTimeElapsed %= emissionRate;
                            }
                            // The remainder is saved for the next frame.
                            emitterContext.EmitCount = emitTimeElapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns whether the age is still short of the
        /// start of its target keyframe, the one KeyFrameIndex names after NextKeyFrame has run.
        /// Example: a LifeTime of 2 with keyframe starts of 0, 0.5 and 1 gives targets at 1 and 2
        /// seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by scale once per update, not once per particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies one explicit time step. Colour, size and frame move by the rates NextKeyFrame
        /// set, then velocity is updated from the summed accelerations, and position from the new
        /// velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            // Update Color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // The rates are per second, so each value moves from its start to the keyframe's
            // target just as the target time is reached.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Update Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Update Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Update Physics
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential accelerations need a direction from the emit point, so a
            // particle sitting on that point gets neither, and a zero vector is never normalised.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Radial Acceleration
                Vector2D.Normalize(in particle->Position, out var radialAcceleration);

                // Tangential Acceleration
                var tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);

                // RADIAL ACCELERATION
                radialAcceleration.X *= particle->RadialAccel;
                // The radial direction is the unit offset from EmitPosition, and the tangential
                // one is that direction turned a quarter turn; an offset of (3,4) gives radial
                // (0.6,0.8) and tangential (0.8,-0.6).
                radialAcceleration.Y *= particle->RadialAccel;

                // TANGENTIAL ACCELERATION
                tangentialAcceleration.X *= particle->TangentialAccel;
                tangentialAcceleration.Y *= particle->TangentialAccel;

                // (gravity + radial + tangential)
                acceleration.X = radialAcceleration.X + tangentialAcceleration.X;
                acceleration.Y = radialAcceleration.Y + tangentialAcceleration.Y;
            }
            // Gravity is added whether or not the particle has an offset.
            acceleration.X += context->Gravity.X; // (gravity + radial + tangential)
            acceleration.Y += context->Gravity.Y;

            // Magnetic
            var magnetic = new Vector2D()
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };
            // The magnetic pull grows with the particle's distance from MagneticPoint, measured
            // from EmitPosition plus Position rather than from the blended render position.
            Vector2D.Add(in acceleration, in magnetic, out acceleration);

            // Air Resistance
            var airResistance = new Vector2D()
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            // Air resistance is opposite and proportional to velocity, so it slows faster
            // particles more.
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Position uses the velocity already updated above.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly without entering the velocity, so air resistance
            // does not act on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position on every step, so the blend
            // below never builds up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight is the particle's age as a share of its lifetime, times
            // BlendAlphaMultiplier; at half its lifetime with a multiplier of 1, the weight is
            // 0.5.
            float blendPositionAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPositionAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the following keyframe and sets per-second rates that
        /// bring each flagged value there on time; it returns false when the particle should be
        /// removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last key frame, the particle is removed unless Loopback is set and it has a
            // lifetime. With Loopback, it restarts from key frame 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The Length < 2 check keeps index 1 in range after the reset.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    // Removes a particle from the level
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The UpdateFlags of the keyframe being left decide which values change during the
            // coming segment.
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var keyFrameFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float inverseTimeRemaining;
            float rand;
            float newFrame;
            float newColorR;
            float newColorG;
            float newColorB;
            float newColorA;

            ref KeyFrame2 currentEndKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The rates divide by the time left until the new target, based on the overall age
            // rather than the segment's start. Example: a LifeTime of 2, a target start of 0.5 and
            // an age of 0.5 give 1/(1.0 - 0.5) = 2 per second.
            inverseTimeRemaining = 1.0f / (currentEndKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // COLOR R
            if ((keyFrameFlags & ParticlesFlags.ColorR) != 0)
            {
                // Each flagged value draws a fresh variance for its target, while an unflagged
                // value gets a rate of 0 and holds still for the segment.
                rand = 1.0f - random.NextFloat() * 2.0f;
                newColorR = currentEndKeyFrame.Color.R;
                // Example: a ColorR of 0.2, a target of 1.0, no variance and 0.5 seconds left give
                // a rate of 1.6 per second.
                particle->DeltaColorR = (newColorR + currentEndKeyFrame.ColorVariance.R * rand - particle->ColorR) * inverseTimeRemaining;
            }
            else
                particle->DeltaColorR = 0;

            // COLOR G
            if ((keyFrameFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                newColorG = currentEndKeyFrame.Color.G;
                particle->DeltaColorG = (newColorG + currentEndKeyFrame.ColorVariance.G * rand - particle->ColorG) * inverseTimeRemaining;
            }
            else
                particle->DeltaColorG = 0;

            // COLOR B
            if ((keyFrameFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                newColorB = currentEndKeyFrame.Color.B;
                particle->DeltaColorB = (newColorB + currentEndKeyFrame.ColorVariance.B * rand - particle->ColorB) * inverseTimeRemaining;
            }
            else
                particle->DeltaColorB = 0;

            // COLOR A
            if ((keyFrameFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                newColorA = currentEndKeyFrame.Color.A;
                particle->DeltaColorA = (newColorA + currentEndKeyFrame.ColorVariance.A * rand - particle->ColorA) * inverseTimeRemaining;
            }
            else
                particle->DeltaColorA = 0;

            // SIZE X
            if ((keyFrameFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (currentEndKeyFrame.Size.X + currentEndKeyFrame.SizeVariance.X * rand - particle->SizeX) * inverseTimeRemaining;
            }
            else
                particle->DeltaSizeX = 0;

            // SIZE Y
            if ((keyFrameFlags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (currentEndKeyFrame.Size.Y + currentEndKeyFrame.SizeVariance.Y * rand - particle->SizeY) * inverseTimeRemaining;
            }
            else
                particle->DeltaSizeY = 0;

            // FRAME SPEED
            rand = 1.0f - random.NextFloat() * 2.0f;
            // The random draw is made before the flag check, so one draw is used in either branch.
            // Without the Frame flag, the frame speed is rolled again from the emitter settings
            // instead of aiming at a target frame.
            if ((keyFrameFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (currentEndKeyFrame.Frame + currentEndKeyFrame.FrameVariance * rand - particle->Frame) * inverseTimeRemaining;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;

            // true keeps the particle alive with the new rates.
            return true;
        }
    }
}
