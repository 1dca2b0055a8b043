/*
 * Advances one particle layer by one frame: it ages, moves and recolours the live particles, moves
 * each one through the layer's keyframes, and spawns new particles from the layer's emitter
 * contexts, first as an initial burst and then at a steady rate. Particles live in the layer's
 * byte buffer, read as Particle13877320 records; a dead one is overwritten by the last record.
 * Each live particle's state is copied into the birth layer's emitter context at the same index,
 * and a particle that runs out of keyframes hands a new context to the death layer. Each new
 * particle needs InitParticle followed by NextKeyFrame, which sets its per-second rates toward the
 * next keyframe.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054066159 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// these records.
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                unsafe
                {
                    return sizeof(Particle13877320);
                }
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the parent context and keyframe 0,
        /// drawing from random in a fixed order, so reordering the steps changes the results for a
        /// given seed. The delta places the spawn point between the context's current and previous
        /// positions: with Position (10,0), PrevPosition (0,0) and delta 0.25, posInterp is
        /// (-2.5,0) and EmitPosition is (7.5,0); a delta of 0 spawns at Position and 1 at
        /// PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D normalizedPositionVariance;
            Vector2D direction;

            ref Emitter emitter = ref layer.Emitter;

            // Maps NextFloat to a signed factor: 0 gives 1, 0.5 gives 0 and 1 gives -1, so each
            // variance applies on both sides of its base value.
            float actualSpawnRandom = 1.0f - random.NextFloat() * 2f;

            // For example, LifeTime 2, LifeTimeVariance 0.5 and a factor of -1 give a lifetime of
            // 1.5.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * actualSpawnRandom;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Interpolate position between frames
            Vector2D posInterp = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posInterp);
            Vector2D.Multiply(in posInterp, delta, out posInterp);
            Vector2D.Add(in emitterContext.Position, in posInterp, out particle->EmitPosition);

            // The emitter function's output serves first as the spawn offset and later, after the
            // DirectionOrigin shift, as the heading.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out direction);

            normalizedPositionVariance.X = random.NextFloat();
            // Adds jitter in the range plus or minus PositionVariance, then the emitter's position
            // relative to origin: a draw of 0.75 with variance 4 adds (0.75*2-1)*4 = +2. The draws
            // are kept in normalizedPositionVariance because the colour mask lookup reuses them.
            direction.X = direction.X + (normalizedPositionVariance.X * 2f - 1f) * emitter.PositionVariance.X + (emitter.EmitterPosition.X - origin.X);
            normalizedPositionVariance.Y = random.NextFloat();
            direction.Y = direction.Y + (normalizedPositionVariance.Y * 2f - 1f) * emitter.PositionVariance.Y + (emitter.EmitterPosition.Y - origin.Y);

            // Applies only the 2x2 part (A, B, C, D) of the transform, with no translation,
            // because Position is an offset from EmitPosition and not an absolute point.
            ref Vector2D pos = ref particle->Position;
            pos.X = transform.A * direction.X + transform.B * direction.Y;
            pos.Y = transform.C * direction.X + transform.D * direction.Y;

            ref Vector2D renderPosition = ref particle->RenderPosition;
            unsafe
            {
                renderPosition.X = particle->EmitPosition.X + pos.X;
                renderPosition.Y = particle->EmitPosition.Y + pos.Y;
            }

            // The heading is the unit vector of offset plus DirectionOrigin: an offset of (3,4)
            // with a zero DirectionOrigin gives (0.6,0.8).
            direction.X += emitter.DirectionOrigin.X;
            direction.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left unnormalized. It then stays zero, so the particle gets no
            // speed from Speed and moves only by inherited velocity and forces.
            if (direction.X != 0f || direction.Y != 0f)
            {
                Vector2D.Normalize(in direction, out direction);
            }
            // The transformed unit heading is scaled by a randomized speed below, and the parent's
            // velocity, weighted by SpeedInheritance, is added afterwards.
            particle->Direction.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Direction.Y = transform.C * direction.X + transform.D * direction.Y;

            actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
            float speed = (emitter.Speed + emitter.SpeedVariance * actualSpawnRandom);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * actualSpawnRandom;

            actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * actualSpawnRandom;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Picks the mask pixel from the same draws used for the position jitter, so a
            // particle's colour matches its place inside the variance box: a draw of 0.75 on a
            // width of 5 gives column (int)(0.75*4) = 3. ColorMaskImage must hold Width*Height
            // 32-bit pixels in row-major order.
            int maskX = (int)(normalizedPositionVariance.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(normalizedPositionVariance.Y * (emitter.ColorMaskImageSize.Height - 1));

            unsafe
            {
                uint* colorMaskPtr = (uint*)emitter.ColorMaskImage;
                colorMaskPtr += maskX + maskY * emitter.ColorMaskImageSize.Width;

                Color maskColor;
                maskColor.Argb = *colorMaskPtr;

                ColorF colorMask;
                // 0.003921569 is 1/255, which turns each 0..255 byte channel into a 0..1 factor.
                colorMask.R = (float)maskColor.R * 0.003921569f;
                colorMask.G = (float)maskColor.G * 0.003921569f;
                colorMask.B = (float)maskColor.B * 0.003921569f;
                colorMask.A = (float)maskColor.A * 0.003921569f;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                // Each channel is the keyframe 0 colour times the mask, blended toward the
                // parent's colour by ColorInheritance, plus variance. With Color.R 1, mask 0.5,
                // inheritance 0.25 and a parent R of 0, the result is 0.375 before variance. The
                // mask is also stored so that NextKeyFrame applies it to later keyframe colours.
                particle->ColorR = layer.KeyFrames[0].Color.R;
                particle->ColorMaskR = colorMask.R;
                particle->ColorR *= colorMask.R;
                particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * actualSpawnRandom;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorMaskG = colorMask.G;
                particle->ColorG *= colorMask.G;
                particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * actualSpawnRandom;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorMaskB = colorMask.B;
                particle->ColorB *= colorMask.B;
                particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * actualSpawnRandom;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorMaskA = colorMask.A;
                particle->ColorA *= colorMask.A;
                particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * actualSpawnRandom;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                // Size follows the same inheritance blend as colour but ignores the mask;
                // RenderSizeX starts equal to SizeX.
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * actualSpawnRandom;
                particle->RenderSizeX = particle->SizeX;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * actualSpawnRandom;

                actualSpawnRandom = 1.0f - random.NextFloat() * 2f;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * actualSpawnRandom;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds and becomes seconds. frameDuration is its reciprocal and
        /// turns leftover emission time into a fraction of the frame for InitParticle's position
        /// interpolation.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float frameDuration = 1.0f / (float)(frameTime * 0.001f);

            // The layer's running time goes into the physics context.
            layer.ElapsedTime += timeInSeconds;

            // Pins the particle buffer for the whole update so the raw pointers stay valid while
            // particles are read, moved and created.
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle13877320* particlesPtr = (Particle13877320*)particlesDataPtr;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // A single stack-allocated context carries gravity and wind, scaled by scale once
                // per frame, into every StepParticle call.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // While ProcessLifeTime says the particle has not reached its target keyframe, it
                // is stepped. Otherwise it either moves to the next keyframe and is checked again,
                // or it dies and the last particle takes its slot.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particlesPtr[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlesPtr[i], timeInSeconds);
                    }
                    else
                    {
                        // A dying particle's birth context is removed, and a death-layer context
                        // starts from the particle's final position, velocity, colour, size and
                        // lifetime.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[i]))
                        {
                            // Move this emitter context to the death layer.
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particlesPtr[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particlesPtr[i].Direction;
                            emitterContext.Color.R = particlesPtr[i].ColorR;
                            emitterContext.Color.G = particlesPtr[i].ColorG;
                            emitterContext.Color.B = particlesPtr[i].ColorB;
                            emitterContext.Color.A = particlesPtr[i].ColorA;
                            emitterContext.Size.X = particlesPtr[i].RenderSizeX;
                            // This initial burst count is set whatever the probability roll below
                            // gives; the roll only decides the time-based emission.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particlesPtr[i].LifeTime;
                            // float.MinValue stays negative however much frame time is added, so
                            // the rate loop always skips such a context.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // The last record overwrites the dead one, so particle order is not
                            // kept. The moved particle has not been processed yet this frame and
                            // is handled by the retry at this index.
                            --layer.ParticlesCount;
                            particlesPtr[i] = particlesPtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time just added, because the retry calls
                            // ProcessLifeTime again with the same timeInSeconds. After a loopback
                            // ElapsedTime was reset to 0, so this makes it negative and the retry
                            // brings it back to 0.
                            particlesPtr[i].ElapsedTime -= timeInSeconds;
                        }
                        // Runs the same index again, either for the moved-in particle or for the
                        // same particle against its new target keyframe, until it is stepped or
                        // removed.
                        --i;
                        continue;
                    }

                    // Mirrors the live particle into birth-layer context i. The old Position
                    // becomes PrevPosition, so spawns from that context can be spread along the
                    // particle's path over this frame.
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = particlesPtr[i].RenderPosition;
                    birthEmitterContext.Direction = particlesPtr[i].Direction;
                    birthEmitterContext.Color.R = particlesPtr[i].ColorR;
                    birthEmitterContext.Color.G = particlesPtr[i].ColorG;
                    birthEmitterContext.Color.B = particlesPtr[i].ColorB;
                    birthEmitterContext.Color.A = particlesPtr[i].ColorA;
                    birthEmitterContext.Size.X = particlesPtr[i].RenderSizeX;
                }

                // Called once per frame before any Emit call in either emission loop.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // becomes a large uint in the cast and is then limited by Capacity.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;

                // The burst uses up each context's pending EmitParticleCount at its current
                // position (delta 0) until the cap is hit. Burst particles are not stepped this
                // frame, and each gets its own birth-layer context.
                for (uint i1 = 0; i1 < layer.EmittersCount; ++i1)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i1];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesPtr[layer.ParticlesCount], 0.0f);
                        // Moves KeyFrameIndex from 0 to 1 and sets the rates toward keyframe 1;
                        // the result is ignored here.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);

                        ref EmitterContext emitterContextBack = ref birthLayer.AddEmitter();
                        emitterContextBack.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
                        emitterContextBack.PrevPosition = emitterContextBack.Position;
                        emitterContextBack.Direction = particlesPtr[layer.ParticlesCount].Direction;
                        emitterContextBack.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
                        emitterContextBack.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
                        emitterContextBack.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
                        emitterContextBack.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
                        emitterContextBack.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
                        emitterContextBack.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContextBack.EmitCount = 0f;
                        emitterContextBack.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
                        emitterContextBack.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as the time between spawns in seconds, not as a count per
                // second, because emitCount gathers seconds and each spawn takes one interval
                // away.
                float frequency = emitterEnvironment.EmissionRate;
                if (frequency > 0f)
                {
                    for (uint i1 = 0; i1 < layer.EmittersCount; ++i1)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i1];

                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window is given as fractions of the context's lifetime: with
                        // LifeTime 2, start 0.25 and end 0.5, the context emits only while its
                        // elapsed time is between 0.5 and 1.0. The default 0..1 skips the check.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startPercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endPercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startPercent || emitterContext.ElapsedTime > endPercent)
                            {
                                continue;
                            }
                        }

                        // With frequency 0.1, a stored 0.05 and a 0.16 s frame, emitCount is 0.21.
                        // Two particles spawn, leaving 0.11 and then 0.01, and 0.01 is stored.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= frequency && layer.ParticlesCount < maxParticles)
                        {
                            emitCount -= frequency;

                            // After the subtraction, emitCount is how long ago this particle was
                            // born within the frame. Dividing by the frame time gives the fraction
                            // back toward PrevPosition: 0.11 of 0.16 s gives 0.6875.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesPtr[layer.ParticlesCount], emitCount * frameDuration);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);

                            // Ages the new particle by its time since birth. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();
                                // PrevPosition records the birth point and Position the point
                                // after stepping by the particle's age, so the child context
                                // starts with motion to interpolate along.
                                emitterContext1.PrevPosition = particlesPtr[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particlesPtr[layer.ParticlesCount], emitCount);
                                emitterContext1.Position = particlesPtr[layer.ParticlesCount].RenderPosition;
                                emitterContext1.Direction = particlesPtr[layer.ParticlesCount].Direction;
                                emitterContext1.Color.R = particlesPtr[layer.ParticlesCount].ColorR;
                                emitterContext1.Color.G = particlesPtr[layer.ParticlesCount].ColorG;
                                emitterContext1.Color.B = particlesPtr[layer.ParticlesCount].ColorB;
                                emitterContext1.Color.A = particlesPtr[layer.ParticlesCount].ColorA;
                                emitterContext1.Size.X = particlesPtr[layer.ParticlesCount].RenderSizeX;
                                emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Set so that adding one frame's timeInSeconds, as the rate loop
                                // does, gives back emitCount, the particle's age.
                                emitterContext1.EmitCount = emitCount - timeInSeconds;
                                emitterContext1.LifeTime = particlesPtr[layer.ParticlesCount].LifeTime;
                                emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                ++layer.ParticlesCount;
                            }
                        }

                        // When the cap stopped emission, whole intervals of backlog are dropped
                        // and only the remainder is kept, so a later frame does not release a
                        // burst: 0.35 with frequency 0.1 becomes 0.05.
                        if (emitCount >= frequency)
                        {
                            emitCount %= frequency;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and returns true while the age is still short of the
        /// target keyframe's start, StartTimePercent times LifeTime. KeyFrameIndex already points
        /// at the target because NextKeyFrame increments it. With LifeTime 2 and StartTimePercent
        /// 0.5, it returns false from age 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            ref float particleElapsedTime = ref particle->ElapsedTime;
            particleElapsedTime += timeInSeconds;
            return particleElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale through Vector2D.Multiply and stores the
        /// results in the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves colour, size and frame linearly by their per-second rates, then integrates motion.
        /// The acceleration updates velocity first, and the new velocity then moves the position.
        /// Wind shifts the position directly and never builds up velocity.
        /// </summary>
        protected unsafe  void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;
            // Radial acceleration points along the unit offset from EmitPosition, and tangential
            // along that vector turned to (y, -x). A zero offset has no direction, so both are
            // skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D absolutePosition = new Vector2D();
                Vector2D.Normalize(in particle->Position, out absolutePosition);
                Vector2D radial = absolutePosition;

                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The magnetic pull uses the particle's absolute position, EmitPosition plus Position,
            // and grows with its distance from MagneticPoint.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magnetic, out accel);

            Vector2D airResistance;
            // Air resistance grows with velocity and acts against it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistance, out accel);

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight is the fraction of lifetime used, times BlendAlphaMultiplier: age 1 of
            // lifetime 4 with multiplier 1 gives 0.25, passed to Vector2D.Mix with BlendPosition.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Returns false at the last keyframe unless Loopback is set, there are at least two
        /// keyframes and LifeTime is positive. A loopback restarts at keyframe 0 with age 0. Flags
        /// come from the keyframe being left. Each rate is the remaining change divided by the time
        /// left until the target keyframe: target StartTimePercent 0.5, LifeTime 2 and age 0.2 give
        /// 1/0.8 = 1.25, so ColorR moving from 0.2 to 1.0 changes by 1.0 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags keyFrameUpdateFlags = currentKeyFrame.UpdateFlags;

            ++particle->KeyFrameIndex;

            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            float frameInterval = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float actualSpawnRandom;
            if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;
                // Target colours are multiplied by the mask stored at spawn, so the mask tint
                // lasts through every keyframe; size targets are not masked.
                float nextColorR = nextKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((nextColorR + (nextKeyframe.ColorVariance.R * actualSpawnRandom)) - particle->ColorR) * frameInterval;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;
                float nextColorG = nextKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((nextColorG + (nextKeyframe.ColorVariance.G * actualSpawnRandom)) - particle->ColorG) * frameInterval;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;
                float nextColorB = nextKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((nextColorB + (nextKeyframe.ColorVariance.B * actualSpawnRandom)) - particle->ColorB) * frameInterval;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;
                float nextColorA = nextKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((nextColorA + (nextKeyframe.ColorVariance.A * actualSpawnRandom)) - particle->ColorA) * frameInterval;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((nextKeyframe.Size.X + (nextKeyframe.SizeVariance.X * actualSpawnRandom)) - particle->SizeX) * frameInterval;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            // One factor is drawn on every call and used by whichever Frame branch runs. Without
            // the flag, FrameSpeed is drawn again from the emitter's base speed and variance.
            actualSpawnRandom = 1.0f - random.NextFloat() * 2.0f;

            if ((keyFrameUpdateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextKeyframe.Frame + (nextKeyframe.FrameVariance * actualSpawnRandom)) - particle->Frame) * frameInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * actualSpawnRandom;
            }

            return true;
        }
    }
}
