/*
 * Advances one particle layer by one frame and spawns new particles into it. Update first steps
 * every live particle through its keyframe segments, removing the ones that finish, and copies
 * each survivor's state into the matching emitter context of the birth layer. It then spawns new
 * particles from this layer's own emitter contexts, first any pending burst count and then timed
 * emission. InitParticle sets a new particle's starting values, NextKeyFrame computes per-second
 * rates toward the next keyframe, ProcessLifeTime ages a particle against its current segment, and
 * StepParticle applies those rates plus physics, blending, a Bezier offset and turbulence.
 * Particles live as raw structs in the layer's byte buffer, and particle i is kept paired with
 * emitter context i of the birth layer.
 */
using static System.Math;

using System;
using System.Runtime.CompilerServices;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2138555901 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets the bytes of ParticlesData as Particle7848008 records, so this size
        /// must match the record type used there.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills every field of a fresh particle from the emitter and keyframe 0, and blends in the
        /// spawning context's values by the inheritance factors. The delta argument places the
        /// spawn point along the context's path during this frame. The order of the random draws is
        /// fixed, so the same seed yields the same particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D tmpVector2D, emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            // Maps a draw in [0, 1] to a factor in [-1, 1], so each base value is varied by up to
            // plus or minus its variance. This pattern repeats for every randomized field below.
            float randomVariance = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D delta2D = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
            // particle starts at the context's current position and with delta 1 at its previous
            // one, so particles emitted earlier in the frame trail behind along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2D);
            Vector2D.Multiply(in delta2D, delta, out delta2D);
            Vector2D.Add(in emitterContext.Position, in delta2D, out particle->EmitPosition);

            // The emitter function gives a shape-local offset. Position variance, the emitter
            // position and the origin shift are then added in emitter space, before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

            tmpVector2D.X = random.NextFloat();
            emitPosition.X += (tmpVector2D.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            tmpVector2D.Y = random.NextFloat();
            emitPosition.Y += (tmpVector2D.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is stored as an offset from EmitPosition, put through the 2x2 matrix (A B /
            // C D). StepParticle integrates this offset and always rebuilds RenderPosition as
            // EmitPosition + Position.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomVariance = 1.0f - random.NextFloat() * 2.0f;

            // The angle is in degrees. The unit direction goes through the same matrix as the
            // position, so the layer's rotation or mirroring also turns the emission direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomVariance = 1.0f - random.NextFloat() * 2.0f;

            // Speed scales the transformed direction before the inherited velocity is added, so
            // SpeedInheritance is applied to the context's raw Direction and is not affected by
            // speed.
            float speed = emitter.Speed + emitter.SpeedVariance * randomVariance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;

            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;

            // SpeedInheritance 0 ignores the spawning context's motion. SpeedInheritance 1 adds
            // its full per-second direction vector.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Lerp between the keyframe colour and the spawning context's colour. For example, R
            // 1.0, context R 0.5 and ColorInheritance 0.25 give 1.0 * 0.75 + 0.5 * 0.25 = 0.875,
            // and the variance is added after the blend.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomVariance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomVariance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomVariance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomVariance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size inherits in the same way as colour. RenderSize starts equal to Size because
            // StepParticle resets it from Size and then adds turbulence on top.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;
            particle->RenderSizeX = particle->SizeX;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomVariance;
            particle->RenderSizeY = particle->SizeY;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            // Rotate and Frame take keyframe 0 values directly, with no inheritance from the
            // spawning context.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomVariance;

            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomVariance;


            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            // FrameSpeed is only a starting value. NextKeyFrame, which every spawn path calls
            // next, overwrites it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
        }

        /// <summary>
        /// Runs three phases in order: age and step live particles, then emit bursts, then emit
        /// over time. The spawn phases read the emitter contexts after the previous frame's step of
        /// the parent layer, and spawned particles are appended at index ParticlesCount.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. invTimeInSeconds turns a leftover time within the
            // frame into the 0 to 1 fraction that InitParticle uses as delta.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;


            // The layer clock drives the turbulence drift and is copied into the physics context
            // below.
            layer.ElapsedTime += timeInSeconds;

            // The byte buffer is pinned so it can be walked as Particle7848008 records. All
            // particle reads and writes below go through this pointer.
            fixed (byte* xParticles = layer.ParticlesData)
            {
                Particle7848008* particle = (Particle7848008*)xParticles;

                Layer birthLayer = layer.BirthLayer;
                // One shared context per update holds the scaled gravity, wind and layer time for
                // every StepParticle call in this frame, including the spawn phase.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // ParticlesCount can drop inside the loop, so the bound is re-read on each pass.
                // Only particles that existed before this update are visited here, because
                // spawning comes later.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time even when it returns false. On a keyframe
                    // advance the time is taken back below, added once on the revisit, and the
                    // particle is stepped by the full frame.
                    if (ProcessLifeTime(particle + i, layer.KeyFrames, timeInSeconds))
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particle + i, timeInSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + i))
                        {
                            // Removal moves the last particle into slot i, so the order of
                            // particles is not preserved. The birth layer's emitter i is removed
                            // at the same time so that pairs keep the same index.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;

                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            particle[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is processed again. After a removal it holds the moved particle.
                        // After a keyframe advance it re-checks the same particle against its new
                        // keyframe, adding again the frame time taken back above.
                        i -= 1;
                        continue;
                    }

                    // Each surviving particle acts as emitter i of the birth layer. Its render
                    // state becomes that emitter's position, velocity, colour and size for the
                    // child layer's own update.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    // The old position is kept as PrevPosition, so the child layer can spread this
                    // frame's emissions along the segment the particle just moved through.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particle[i].RenderPosition;
                    emitterContext.Direction = particle[i].Direction;
                    emitterContext.Color.R = particle[i].ColorR;
                    emitterContext.Color.G = particle[i].ColorG;
                    emitterContext.Color.B = particle[i].ColorB;
                    emitterContext.Color.A = particle[i].ColorA;
                    emitterContext.Size.X = particle[i].RenderSizeX;
                    emitterContext.Size.Y = particle[i].RenderSizeY;
                }

                // Called once before any spawn in this update and before both spawn loops.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The spawn limit is the smaller of the environment's ParticleLimit and the buffer
                // capacity. Casting a negative limit to uint gives a large value, so the buffer
                // capacity applies.
                uint capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                // Burst phase: each context drains its pending EmitParticleCount until the limit
                // is reached. Whatever is left stays for later frames. This loop does not check
                // the context's ElapsedTime, so a context that failed its probability roll still
                // emits its burst.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < capacity)
                    {
                        // Delta 0 spawns at the context's current position. NextKeyFrame sets the
                        // rates toward keyframe 1, and its result is not checked here.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particle + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

                        // Every new particle gets a fresh emitter in the birth layer at the same
                        // index, which keeps particle i and emitter i paired.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                        // Setting PrevPosition equal to Position means the child's first emissions
                        // are not spread along a path.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                        // The child emitter is loaded with its own initial burst and an empty
                        // timed-emission accumulator.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                        // A failed roll sets ElapsedTime to Single.MinValue. Adding frame times
                        // never brings it back to zero, so that child never emits over time.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as the interval in seconds between timed emissions. Each
                // emitted particle consumes one interval from the accumulated time.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 means no limit. Otherwise timed emission stops once the
                        // context's ElapsedTime passes Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The emit window is a fraction of the context's LifeTime and is only
                            // checked when it is narrower than 0 to 1. Frames outside the window
                            // leave EmitCount untouched, so time spent outside the window is not
                            // saved up.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Example: EmissionRate 0.01, EmitCount 0.004 and a frame of 0.016
                            // give rate 0.020. Two particles are emitted, with leftover ages 0.010
                            // and 0.000, and 0 is stored.
                            float rate = emitterContext.EmitCount + timeInSeconds;
                            while (rate >= emissionRate && layer.ParticlesCount < capacity)
                            {
                                rate -= emissionRate;

                                // The leftover rate is how long ago in this frame the particle was
                                // born. For example, 0.010 out of 0.016 gives delta 0.625, so it
                                // starts 62.5% of the way back toward PrevPosition.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particle + layer.ParticlesCount, rate * invTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

                                // The new particle is advanced by the leftover time it has existed
                                // within this frame. If that crosses a keyframe, it moves on to
                                // its next keyframe as a live particle does, and it is not added
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, rate);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before and Position after the particle
                                    // is stepped by its leftover age. The child emitter therefore
                                    // spreads its emissions over the path the particle has already
                                    // covered.
                                    birthEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particle + layer.ParticlesCount, rate);
                                    birthEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Pre-charging EmitCount with rate - timeInSeconds makes the
                                    // child's next update, which adds a full frame, count only the
                                    // time the child has existed. For example, 0.010 - 0.016 =
                                    // -0.006, which becomes 0.010 after the next frame of 0.016.
                                    birthEmitterContext.EmitCount = rate - timeInSeconds;
                                    birthEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped emission, whole pending intervals are dropped
                            // and only the phase within one interval is kept. For example, rate
                            // 0.035 with interval 0.01 keeps 0.005, so the backlog does not burst
                            // out later.
                            if (rate >= emissionRate)
                                rate %= emissionRate;

                            emitterContext.EmitCount = rate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of keyframe
        /// KeyFrameIndex, the one it is moving toward. For example, LifeTime 2 and StartTimePercent
        /// 0.5 put that boundary at 1.0 seconds. The time is added even when the result is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are combined with scale once per update through Vector2D.Multiply.
            // The other physics fields are used unscaled.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Colour, size, rotation and frame follow the
        /// linear rates that NextKeyFrame set. Velocity and position use explicit Euler steps.
        /// RenderPosition and RenderSize are then rebuilt from scratch and layered with blend,
        /// Bezier and turbulence offsets.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from Size on every step, so the turbulence size offset added at
            // the end does not build up across frames.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // FrameSpeed is either the per-second rate toward the next keyframe's frame or the
            // emitter's speed, depending on which branch NextKeyFrame took.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            //non-linear

            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along the offset from the emit point, outward when
                // RadialAccel is positive. The zero-offset check above avoids normalizing a zero
                // vector. The tangent (y, -x) is that direction turned by 90 degrees.
                Vector2D norm = default;
                Vector2D.Normalize(in particle->Position, out norm);

                var perpendicularVector = new Vector2D(norm.Y, -norm.X);

                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                perpendicularVector.X *= particle->TangentialAccel;
                perpendicularVector.Y *= particle->TangentialAccel;

                acceleration.X = norm.X + perpendicularVector.X;
                acceleration.Y = norm.Y + perpendicularVector.Y;
            }

            //linear

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticAcceleration;
            // The magnetic pull is proportional to the distance from the MagneticPoint to the
            // unblended position EmitPosition + Position, like a spring, and it adds to gravity.
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticAcceleration, out acceleration);

            Vector2D dragAcceleration;
            // Drag is proportional to the current velocity and opposes it.
            dragAcceleration.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            dragAcceleration.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in dragAcceleration, out acceleration);

            // Velocity is updated first, and the position then moves with the new velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly instead of adding to velocity, so air resistance
            // does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age. For example, at half the lifetime with
            // BlendAlphaMultiplier 0.5 the weight is 0.25 toward BlendPosition. ElapsedTime resets
            // on loopback, so the weight restarts too.
            float rate = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, rate, out particle->RenderPosition);

            // The Bezier curve is sampled at the age fraction and added as an offset on top of the
            // blended position.
            float time = particle->ElapsedTime / particle->LifeTime; ;

            Vector2D position = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, time, out position);

            Vector2D.Add(in particle->RenderPosition, in position, out particle->RenderPosition);

            // Turbulence is sampled at the render position, drifted by TurbulenceEvolution times
            // the layer clock. Truncating to int picks a pixel.
            int xCoord = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int yCoord = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Taking the absolute value mirrors negative coordinates about zero.
            xCoord = xCoord < 0 ? -xCoord : xCoord;
            yCoord = yCoord < 0 ? -yCoord : yCoord;

            // Mirrored tiling: even tiles are read as they are and odd tiles are read flipped. For
            // example, with Width 100, x = 250 is tile 2 and gives 50, while x = 150 is tile 1 and
            // gives 50 + (99 - 100) = 49, which is 99 - 50.
            int xMapRepeat = xCoord / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yMapRepeat = yCoord / physicsEnvironment.TurbulenceMapImageSize.Height;

            xCoord = xCoord - xMapRepeat * physicsEnvironment.TurbulenceMapImageSize.Width;
            yCoord = yCoord - yMapRepeat * physicsEnvironment.TurbulenceMapImageSize.Height;

            xCoord += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xCoord << 1)) * (xMapRepeat & 1);
            yCoord += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yCoord << 1)) * (yMapRepeat & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age and
            // then stays at full strength.
            float turbulenceFadeInRate = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceFadeInRate > 1)
                turbulenceFadeInRate = 1;

            // The map is read as one byte per pixel in rows of Width bytes. The X component comes
            // from (x, y) and the Y component from the vertically flipped row (x, H - 1 - y) of
            // the same map.
            byte* mapImagePixel = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            turbulence.X = mapImagePixel[xCoord + yCoord * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = mapImagePixel[xCoord + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yCoord) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // The bytes are mapped to about [-1, 1]: 0 gives -1, 255 gives 1, and 127.5 would give
            // 0.
            Vector2D.Multiply(in turbulence, 1 / 127.5f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);

            Vector2D turbulencePosition = default;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInRate, out turbulencePosition);
            Vector2D.Add(in particle->RenderPosition, in turbulencePosition, out particle->RenderPosition);

            float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInRate;
            // The size offset can be negative, so the render sizes are clamped at zero.
            particle->RenderSizeX += turbulence.X * turbulenceSize;
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            particle->RenderSizeY += turbulence.Y * turbulenceSize;
            if (particle->RenderSizeY < 0) particle->RenderSizeY = 0;
        }

        /// <summary>
        /// Moves the particle to the segment ending at the next keyframe and sets each per-second
        /// rate so that the property reaches the next keyframe's value, plus variance, exactly when
        /// ElapsedTime reaches that keyframe's start time. It returns false only when the particle
        /// is on the last keyframe and cannot loop back.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // On the last keyframe, a looping emitter restarts the particle's age at keyframe 0.
            // Otherwise false tells the caller to remove the particle. A particle with no lifetime
            // ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // On loopback the age and index restart, but the property values are kept. The new
                // rates therefore lead from the current values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The update flags come from the keyframe being left, not the one being approached.
            // They choose which properties change during this segment.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float randomVariance;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // invAge is 1 / remaining seconds in the segment. For example, LifeTime 2, next
            // StartTimePercent 0.5 and ElapsedTime 0.4 give 1 / 0.6. Colour R moving from 0.2 to
            // 1.0 then gets a rate of 0.8 / 0.6, about 1.33 per second.
            float invAge = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                float colorR = nextKeyFrame.Color.R;
                particle->DeltaColorR = (colorR + nextKeyFrame.ColorVariance.R * randomVariance - particle->ColorR) * invAge;
            }
            else
            {
                // An unflagged property gets a rate of 0, so it holds its value for the whole
                // segment. The same applies to the other properties below.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                float colorG = nextKeyFrame.Color.G;
                particle->DeltaColorG = (colorG + nextKeyFrame.ColorVariance.G * randomVariance - particle->ColorG) * invAge;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                float colorB = nextKeyFrame.Color.B;
                particle->DeltaColorB = (colorB + nextKeyFrame.ColorVariance.B * randomVariance - particle->ColorB) * invAge;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                float colorA = nextKeyFrame.Color.A;
                particle->DeltaColorA = (colorA + nextKeyFrame.ColorVariance.A * randomVariance - particle->ColorA) * invAge;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomVariance - particle->SizeX) * invAge;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * randomVariance - particle->SizeY) * invAge;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randomVariance - particle->Rotate) * invAge;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances by one here in both branches.
            randomVariance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomVariance - particle->Frame) * invAge;
            }
            else
            {
                // Without the Frame flag, the frame runs at the emitter's speed, randomized again
                // at each keyframe, instead of aiming at the keyframe's frame value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
            }
            return true;
        }
    }

}
