/*
 * Advances one particle layer per frame and hands particle state on to a birth layer and a death
 * layer. Each particle is born from an emitter context, moves under simple physics, and changes
 * its color, size, rotation and frame linearly between keyframes until they run out. Update drives
 * the whole frame: it steps or retires live particles, then spawns new ones from each context,
 * first as a one-off burst and then at a steady rate. Live particles sit in a pinned byte buffer
 * and are removed by swapping the last one into the gap. The birth layer's context at index i
 * mirrors particle i, so both lists must change together. A new particle needs InitParticle, then
 * NextKeyFrame, before StepParticle, because StepParticle only applies the deltas that
 * NextKeyFrame sets.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2121778687 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle record. Update reads ParticlesData as an array of Particle7848008, so
        /// the buffer is walked in steps of this size.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning context.
        /// delta chooses where along the context's last move the particle appears: 0 puts it at the
        /// context's current Position and 1 at PrevPosition. The random draws come in a fixed
        /// order, so a given seed always yields the same particle, and adding or moving a draw
        /// changes every later value.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            var emitter = layer.Emitter;

            // Maps a NextFloat value in 0..1 onto 1..-1, so each base ± variance pair below
            // scatters evenly around its base. The same mapping is redrawn before every property.
            var factor = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;

            // Keyframe 0 is the start state. The NextKeyFrame call that follows moves the index to
            // 1 and sets deltas toward that keyframe.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            var offset = new Vector2D();
            // offset = (PrevPosition − Position) * delta. Example: Position (10,0), PrevPosition
            // (0,0), delta 0.25 gives an EmitPosition of (7.5,0), a quarter of the way back along
            // the move.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out offset);

            Vector2D.Multiply(offset, delta, out offset);
            // EmitPosition stays fixed for the whole life. Position holds the offset from it, and
            // RenderPosition is rebuilt from the two.
            Vector2D.Add(emitterContext.Position, offset, out *(Vector2D*)&particle->EmitPosition);

            Vector2D emitPosition;
            // Draws a local offset from the layer's emitter shape. Update calls Prepare with the
            // same parameters before any InitParticle.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);


            // position

            var emitPosition2 = new Vector2D();
            emitPosition2.X = random.NextFloat();
            // Adds an even jitter of up to ±PositionVariance on each axis. The next line moves the
            // offset by the emitter's position relative to origin.
            emitPosition.X += (emitPosition2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            emitPosition2.Y = random.NextFloat();
            emitPosition.Y += (emitPosition2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part (A, B, C, D) of the transform is applied, so it rotates and scales
            // the local offset. The translation comes from EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;



            // angle, sin and cos
            factor = 1.0f - random.NextFloat() * 2.0f;
            var angle = emitter.Angle + emitter.AngleVariance * factor;

            float sin, cos;
            // Angle is in degrees and converted to radians here. The result is a unit direction
            // before the transform.
            MathHelper.CosSin(MathHelper.ToRadians(angle), out cos, out sin);

            // The transform is applied before the speed is multiplied in. Any scale in the
            // transform therefore scales the launch speed as well.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // velocity
            factor = 1.0f - random.NextFloat() * 2.0f;
            var velocity = emitter.Speed + emitter.SpeedVariance * factor;

            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;

            // radial
            factor = 1.0f - random.NextFloat() * 2.0f;
            // RadialAccel and TangentialAccel are fixed for the particle's life. StepParticle
            // applies them along and across the particle's local offset.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;

            // tangential
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;

            // inherit speed
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // color: R
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Linear blend between the keyframe color and the context color, and the variance is
            // added after it. Example: keyframe 1.0, context 0.2 and ColorInheritance 0.25 give
            // 0.8 before variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;

            // color: G
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;

            // color: B
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

            // color: A
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

            // size: x
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
            // RenderSizeX and RenderSizeY are what the birth and death contexts copy. They track
            // SizeX and SizeY as StepParticle advances.
            particle->RenderSizeX = particle->SizeX;

            // size: y
            factor = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * factor;
            particle->RenderSizeY = particle->SizeY;

            // rotate
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * factor;

            // frame
            factor = 1.0f - random.NextFloat() * 2.0f;
            // Frame is a float so it can advance by fractions of a frame at FrameSpeed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * factor;

            // frame speed
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
        }

        /// <summary>
        /// frameTime is in milliseconds. The order inside is fixed: existing particles are stepped
        /// or retired first, then new ones are spawned, so newborns are not stepped twice in one
        /// frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {

            float rateTime = frameTime * 0.001f;
            // Inverse frame length in seconds, used to turn leftover time into a fraction of the
            // frame. Example: 16 ms gives 62.5.
            float ratingTime = 1.0f / rateTime;

            layer.ElapsedTime += rateTime;

            fixed (byte* p = layer.ParticlesData)
            {
                // The buffer stays pinned for the whole method. particles must not be used after
                // the fixed block ends.
                var particles = (Particle7848008*)p;

                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;
                EmitterContext[] emitterContexts;
                uint particlesLimit;
                float emitCount;

                // Gravity and wind are scaled once per frame here, so StepParticle reads the
                // scaled values for every particle.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // ParticlesCount shrinks during the loop as particles are swapped out, so the
                // bound is re-read on every pass.
                for (int key = 0; key < layer.ParticlesCount; key++)
                {
                    // True while the particle has not yet reached the start time of its target
                    // keyframe. The call also adds rateTime to the particle's age.
                    if (ProcessLifeTime(&particles[key], layer.KeyFrames, rateTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[key], rateTime);
                    }
                    else
                    {
                        // key frame loop
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[key]))
                        {
                            // move particle to death layer
                            birthLayer.RemoveEmitter(key);

                            // A dying particle becomes an emitter context in the death layer,
                            // which starts with the particle's final position, velocity, color and
                            // size. PrevPosition equals Position, so delta interpolation there
                            // starts with no motion.
                            ref var emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particles[key].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[key].Direction;
                            emitterContext.Color.R = particles[key].ColorR;
                            emitterContext.Color.G = particles[key].ColorG;
                            emitterContext.Color.B = particles[key].ColorB;
                            emitterContext.Color.A = particles[key].ColorA;
                            emitterContext.Size.X = particles[key].RenderSizeX;
                            emitterContext.Size.Y = particles[key].RenderSizeY;

                            // The burst count comes from the death layer's environment. Update
                            // emits it on the death layer's own burst pass.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;

                            emitterContext.LifeTime = particles[key].LifeTime;

                            // One roll decides for good whether this context may emit over time.
                            // float.MinValue keeps its ElapsedTime negative however many frame
                            // times are added.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue);


                            layer.ParticlesCount--;
                            // Swap-remove: the last particle fills the gap. If key was the last
                            // index, the copy is onto itself and the loop ends.
                            particles[key] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the age added by ProcessLifeTime. Re-running the same
                            // slot adds rateTime again, so the frame's time is counted only once.
                            particles[key].ElapsedTime -= rateTime;
                        }

                        // Re-runs this slot. It now holds either the swapped-in particle, which
                        // was not yet processed this frame, or the same particle with its next
                        // keyframe.
                        key--;
                        continue;
                    }


                    // Relies on birth contexts being indexed like particles. The context is
                    // refreshed in place so child emitters follow the particle, with PrevPosition
                    // kept for delta interpolation.
                    ref var birthLayerEmitterContext = ref birthLayer.EmitterContexts[key];

                    birthLayerEmitterContext.PrevPosition = birthLayerEmitterContext.Position;
                    birthLayerEmitterContext.Position = particles[key].RenderPosition;
                    birthLayerEmitterContext.Direction = particles[key].Direction;
                    birthLayerEmitterContext.Color.R = particles[key].ColorR;
                    birthLayerEmitterContext.Color.G = particles[key].ColorG;
                    birthLayerEmitterContext.Color.B = particles[key].ColorB;
                    birthLayerEmitterContext.Color.A = particles[key].ColorA;
                    birthLayerEmitterContext.Size.X = particles[key].RenderSizeX;
                    birthLayerEmitterContext.Size.Y = particles[key].RenderSizeY;
                }

                // Prepare runs once per frame, before any InitParticle below calls Emit with the
                // same parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                emitterContexts = layer.EmitterContexts;
                // The effective cap is the smaller of the configured limit and the buffer's
                // Capacity. This keeps writes at particles[ParticlesCount] inside the buffer.
                particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                // first emit new particles
                for (var key = 0; key < layer.EmittersCount; key++)
                {
                    ref var emitterContext = ref emitterContexts[key];

                    // Burst: each context emits its EmitParticleCount at once, at its current
                    // Position (delta 0). When the cap stops the loop, the rest of the count waits
                    // for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref var birthLayerEmitterContext = ref birthLayer.AddEmitter();

                        birthLayerEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthLayerEmitterContext.PrevPosition = birthLayerEmitterContext.Position;
                        birthLayerEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthLayerEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthLayerEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthLayerEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthLayerEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthLayerEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthLayerEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        // The new birth context gets a burst count and a zeroed rate accumulator,
                        // so child particles start from a clean state.
                        birthLayerEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthLayerEmitterContext.EmitCount = 0.0f;

                        birthLayerEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                        birthLayerEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue);


                        layer.ParticlesCount++;
                        // The remaining count is kept on the context, so a burst cut short by the
                        // cap continues once slots free up.
                        emitterContext.EmitParticleCount--;
                    }
                }

                // then emit leaf particles
                ref var emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is seconds per particle, because it is compared with accumulated
                // seconds. A value of 0 or less turns steady emission off.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var key = 0; key < layer.EmittersCount; key++)
                    {
                        ref var emitterContext = ref emitterContexts[key];

                        // The context ages by the frame time whether or not it emits this frame.
                        var elapsedTime = (emitterContext.ElapsedTime += rateTime);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context has no time limit.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window is a share of the context's LifeTime. With the default 0..1
                        // this check is skipped. Example: 0.2..0.6 with a LifeTime of 5 s allows
                        // emission from 1 s to 3 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // emitCount accumulates seconds, and each whole EmissionRate of it pays
                        // for one particle.
                        emitCount = emitterContext.EmitCount + rateTime;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            // What remains after the subtraction is how long ago, within this
                            // frame, the particle would have been born.
                            emitCount -= emissionRate;

                            // emitCount * ratingTime places the particle along the context's
                            // motion. Example: rate 0.01 s, frame 0.016 s and a carried 0.005
                            // gives 0.021, so the first particle gets leftover 0.011 and delta
                            // 0.6875, the second 0.001 and delta 0.0625, and then the loop stops.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * ratingTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // Each extra keyframe is entered with zero added time, so the
                            // particle's age stays equal to emitCount.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var birthLayerEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the catch-up step, so the birth
                                // context's first interpolation covers the particle's motion since
                                // birth.
                                birthLayerEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                // Catches the particle up by its leftover age, so particles born
                                // earlier in the frame have moved further.
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

                                birthLayerEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthLayerEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthLayerEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthLayerEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthLayerEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthLayerEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthLayerEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                birthLayerEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                birthLayerEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts the child accumulator at emitCount − rateTime. One more
                                // rateTime brings it to emitCount, the particle's age.
                                birthLayerEmitterContext.EmitCount = emitCount - rateTime;

                                birthLayerEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                                birthLayerEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue);


                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the cap stopped emission. The modulo drops the whole
                        // periods that were missed and keeps the fraction. Example: 0.035 with a
                        // rate of 0.01 becomes 0.005.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitterContext.EmitCount = emitCount;
                    }
                }

            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of the keyframe
        /// it is heading for. KeyFrameIndex always names that target keyframe, and its
        /// StartTimePercent times LifeTime gives the switch time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by the layer scale, so forces grow or shrink with the drawn
        /// size.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind,    out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit Euler steps. Attributes move by
        /// their per-second deltas. Velocity gains the summed acceleration before position moves,
        /// so the new velocity is used for the position update.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX and RenderSizeY stay in sync with SizeX and SizeY because the birth and
            // death contexts copy the render fields.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;


            // acceleration
            var currentAcceleration = Vector2D.Zero;

            // radial
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalizedValue;
                // Skipped at a zero offset because a zero vector cannot be normalized. The radial
                // direction points from EmitPosition out to the particle.
                Vector2D.Normalize(particle->Position, out normalizedValue);

                // (y, −x) is the radial direction turned a quarter turn, so tangential
                // acceleration pushes the particle around EmitPosition.
                Vector2D normalVector = new Vector2D(normalizedValue.Y, -normalizedValue.X);

                normalizedValue.X *= particle->RadialAccel;
                normalizedValue.Y *= particle->RadialAccel;

                normalVector.X *= particle->TangentialAccel;
                normalVector.Y *= particle->TangentialAccel;

                currentAcceleration.X = normalizedValue.X + normalVector.X;
                currentAcceleration.Y = normalizedValue.Y + normalVector.Y;
            }

            // gravity
            currentAcceleration.X += context->Gravity.X;
            currentAcceleration.Y += context->Gravity.Y;

            // magnetic
            var magneticVector = new Vector2D();
            // A spring-like pull toward MagneticPoint that grows with distance. It uses the
            // unblended EmitPosition + Position, not RenderPosition.
            magneticVector.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticVector.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(currentAcceleration, magneticVector, out currentAcceleration);


            // air resistance
            Vector2D airResistance;
            // Linear drag opposing the current velocity, scaled by AirResistance.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(currentAcceleration, airResistance, out currentAcceleration);



            // update
            particle->Direction.X += currentAcceleration.X * timeInSeconds;
            particle->Direction.Y += currentAcceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly and is never part of Direction. Drag therefore does not
            // slow it, and it is not passed on to child contexts.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Rebuilt from EmitPosition + Position each step, so the blend and Bezier offset below
            // never build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            // blend position
            var blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out *(Vector2D*)&particle->RenderPosition);

            // Cubic-Bezier interpolation
            var bazierFactor = particle->ElapsedTime / particle->LifeTime;
            var offset = new Vector2D();
            // The offset follows a cubic Bezier from StartPoint through CPoint1 and CPoint2 to
            // EndPoint over the particle's life fraction. It is added to the rendered position
            // only.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, bazierFactor, out offset);
            Vector2D.Add(particle->RenderPosition, offset, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas, so each flagged
        /// value reaches its randomized target just as that keyframe starts. It returns false,
        /// leaving the particle unchanged, when the last keyframe is passed and looping is off,
        /// fewer than two keyframes exist, or LifeTime is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // out of key frame index
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // check loop back status
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    // Looping restarts at keyframe 0 with age 0, so the next target is keyframe 1
                    // measured from the start again.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            // current key frame
            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // flags
            var flags = currentKeyFrame.UpdateFlags;

            // The flags of the keyframe being left decide which values animate toward the next
            // one.
            particle->KeyFrameIndex++;


            // next key frame
            float ratingTime;

            var factor = 0.0f;
            float value;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Inverse of the seconds left until the next keyframe starts. Example: LifeTime 2 s,
            // StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, so ratingTime is 1.25, and
            // ColorA going from 1.0 to 0.0 gets a delta of −1.25 per second.
            ratingTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.R;
                particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * factor - particle->ColorR) * ratingTime;
            }
            else
            {
                // An unflagged value gets a zero delta and holds its current value until the next
                // keyframe.
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.G;
                particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * factor - particle->ColorG) * ratingTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.B;
                particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * factor - particle->ColorB) * ratingTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorA) == ParticlesFlags.ColorA)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                value = nextKeyFrame.Color.A;
                particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * factor - particle->ColorA) * ratingTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }


            if ((flags & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * factor - particle->SizeX) * ratingTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }


            if ((flags & ParticlesFlags.SizeY) == ParticlesFlags.SizeY)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * factor - particle->SizeY) * ratingTime;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }


            if ((flags & ParticlesFlags.Rotate) == ParticlesFlags.Rotate)
            {
                factor = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * factor - particle->Rotate) * ratingTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }


            // Drawn whatever the flag, so both frame branches use the same random draw.
            factor = 1.0f - (random.NextFloat() * 2.0f);

            if ((flags & ParticlesFlags.Frame) == ParticlesFlags.Frame)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * factor - particle->Frame) * ratingTime;
            }
            else
            {
                // Without the Frame flag the frame runs at a fresh emitter speed instead of aiming
                // at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
            }

            return true;
        }


    }

}
