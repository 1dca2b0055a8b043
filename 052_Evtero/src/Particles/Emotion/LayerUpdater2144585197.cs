/*
 * Advances one layer of a 2D particle system by one frame and lets each live particle act as an
 * emitter for a second layer, the birth layer. Particles are fixed-size Particle13877320 records
 * in the layer's byte buffer. InitParticle seeds one, NextKeyFrame sets per-second rates toward
 * the next keyframe, ProcessLifeTime ages it and reports whether that keyframe is still ahead, and
 * StepParticle integrates color, size, frame and motion. Update runs them in order: it steps or
 * advances every live particle and copies its state into the birth layer's context of the same
 * index. It then spawns from this layer's own contexts, first each pending burst count and then
 * timed emission.
 */
using Evtero.Particles.Emotion;
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2144585197 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update casts the layer's byte buffer to
        /// Particle13877320*, so this is also the stride between particle slots.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle13877320);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the emitting
        /// context. delta places the birth point between the context's current position (0) and its
        /// previous one (1). Update passes 0 for burst spawns and the leftover fraction of the
        /// frame for timed ones, so particles born earlier in a frame start nearer to where the
        /// emitter was.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D positionVariance, position;
            ref var emitter = ref layer.Emitter;

            // Maps a NextFloat value in 0..1 to 1..-1, so each variance is added in both
            // directions around its base value; the same formula is reused for every randomized
            // property below.
            float scalar = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * scalar;

            // Age and keyframe start at zero; the caller then calls NextKeyFrame, which moves the
            // index to 1 and sets the rates toward it.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D deltaEmitPosition;

            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaEmitPosition);
            Vector2D.Multiply(in deltaEmitPosition, delta, out deltaEmitPosition);
            Vector2D.Add(in emitterContext.Position, in deltaEmitPosition, out particle->EmitPosition);

            // The emitter function supplies an offset local to the emitter; jitter, the emitter's
            // position and the origin are then added to it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // Each jitter draw is kept in positionVariance because it is reused below as the
            // color-mask texture coordinate, which ties a particle's mask color to where it was
            // placed.
            positionVariance.X = random.NextFloat();
            position.X += (positionVariance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Subtracting origin makes the offset relative to origin, because the transform below
            // has no translation part and acts around (0,0).
            position.X += emitter.EmitterPosition.X - origin.X;

            positionVariance.Y = random.NextFloat();
            position.Y += (positionVariance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position stays relative to EmitPosition: only the A B C D matrix is applied here,
            // and RenderPosition adds the two back together.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Shifting by DirectionOrigin before normalizing changes which way particles fly
            // without moving where they appear.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left as it is, so such a particle gets no launch velocity from
            // Speed and moves only by inherited velocity and forces.
            if (position.X != 0.0f || position.Y != 0.0f)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The unit direction goes through the same transform as the position, so any scale in
            // the matrix also scales the speed applied next.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * scalar;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * scalar;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * scalar;

            // SpeedInheritance adds a share of the context's Direction, which Update fills from
            // the feeding particle's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Random 0..1 values scale to pixel indices 0..size-1; e.g. width 64 and 0.5 give
            // column 31 after truncation.
            int colorMaskUIndex = (int)(positionVariance.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskVIndex = (int)(positionVariance.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as 32-bit ARGB pixels in rows of Width pixels, so the pixel sits at
            // u + v * Width.
            var colorMaskPtr = (uint*)emitter.ColorMaskImage;

            colorMaskPtr += colorMaskUIndex + colorMaskVIndex * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *colorMaskPtr;

            // Channels are scaled from 0..255 to 0..1 so they can multiply the keyframe colors
            // directly.
            ColorF colorMaskF;
            colorMaskF.R = colorMask.R / 255.0f;
            colorMaskF.G = colorMask.G / 255.0f;
            colorMaskF.B = colorMask.B / 255.0f;
            colorMaskF.A = colorMask.A / 255.0f;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is the keyframe 0 color times the mask, blended with the context's
            // color by ColorInheritance (0 keeps the particle's own color, 1 takes the context's),
            // then varied. E.g. color 0.8, mask 0.5, inheritance 0.25 and context 1.0 give 0.4 *
            // 0.75 + 0.25 = 0.55. The mask is also stored so that NextKeyFrame can apply it to
            // later targets.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * scalar;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * scalar;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * scalar;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * scalar;

            // Size follows the same inherit-then-vary rule without a mask. RenderSizeX starts
            // equal to SizeX because StepParticle later adds turbulence to RenderSizeX only.
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * scalar;
            particle->RenderSizeX = particle->SizeX;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            // Frame is the starting animation frame and FrameSpeed its advance per second;
            // NextKeyFrame may replace FrameSpeed right after.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * scalar;

            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * scalar;
        }


        /// <summary>
        /// Runs one frame for the layer, with frameTime in milliseconds. Live particles are handled
        /// before any spawning, so particles born this frame are aged only by their own leftover
        /// time and are not stepped twice.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float elapsedTimeInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length, used to turn leftover seconds into the 0..1 fraction
            // InitParticle uses to place a particle along the emitter's path over this frame.
            float deltaTimeInSeconds = 1.0f / elapsedTimeInSeconds;

            // Layer age accumulates across frames and sets how far the turbulence lookup has
            // scrolled.
            layer.ElapsedTime += elapsedTimeInSeconds;

            // Pins the byte array so the raw pointer stays valid while particles are read and
            // written in place.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle13877320*)particlesPtr;

                Layer birthLayer = layer.BirthLayer;

                // Per-frame physics values live on the stack: gravity and wind scaled by scale,
                // plus the layer age.
                var environment2 = stackalloc PhysicsEnvironmentContext[1];
                environment2->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environment2);

                // ParticlesCount is re-read on each pass because removals shrink it during the
                // loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A true result means the particle's next keyframe is still ahead, so it is
                    // simply integrated over the frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, elapsedTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, environment2, &particles[i], elapsedTimeInSeconds);
                    }
                    else
                    {
                        // The next keyframe was reached: NextKeyFrame either ends the particle or
                        // sets new rates toward the keyframe after it.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Expired particles are removed by moving the last particle into slot
                            // i, and RemoveEmitter(i) is called alongside, since birth-layer
                            // context i is read as the state of particle i.
                            birthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is taken back because ProcessLifeTime adds it again
                            // on the retry, leaving the age unchanged; for a looped particle reset
                            // to 0, the age becomes -t and returns to 0.
                            particles[i].ElapsedTime -= elapsedTimeInSeconds;
                        }
                        // Reprocessing slot i handles either the particle moved in from the end,
                        // which has not been visited this frame, or the same particle tested
                        // against its new keyframe; a particle can pass several short keyframes in
                        // one frame this way.
                        i--;
                        continue;
                    }

                    // The birth layer spawns from these contexts; PrevPosition keeps last frame's
                    // position so InitParticle can spread births along the movement.
                    ref var emitterInfo = ref birthLayer.EmitterContexts[i];

                    emitterInfo.PrevPosition = emitterInfo.Position;
                    emitterInfo.Position = particles[i].RenderPosition;
                    emitterInfo.Direction = particles[i].Direction;
                    emitterInfo.Color.R = particles[i].ColorR;
                    emitterInfo.Color.G = particles[i].ColorG;
                    emitterInfo.Color.B = particles[i].ColorB;
                    emitterInfo.Color.A = particles[i].ColorA;
                    emitterInfo.Size.X = particles[i].RenderSizeX;
                }

                // Prepare is called once per frame, before any Emit call below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The limit is capped at Capacity so new particles are written only into slots
                // below it.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst spawning: each context's pending EmitParticleCount is spent at once, at
                // the context's current position (delta 0), until the limit is reached; whatever
                // is left stays pending for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterInfo = ref emitterContexts[i];

                    while (emitterInfo.EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterInfo, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the rates toward keyframe 1; its result is not checked here, so the
                        // particle is counted either way.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets a matching context in the birth layer at the same
                        // index, so the birth layer can later emit from it.
                        ref var emitterInfo2 = ref birthLayer.AddEmitter();

                        emitterInfo2.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the birth layer's first spawns from
                        // this context all start at one point.
                        emitterInfo2.PrevPosition = emitterInfo2.Position;
                        emitterInfo2.Direction = particles[layer.ParticlesCount].Direction;
                        emitterInfo2.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterInfo2.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterInfo2.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterInfo2.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterInfo2.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                        // The child context starts with the birth layer's burst count and a zeroed
                        // accumulator; the probability roll decides whether it emits over time.
                        emitterInfo2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterInfo2.EmitCount = 0.0f;
                        emitterInfo2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterInfo2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterInfo.EmitParticleCount--;
                    }
                }

                ref var emitter = ref layer.EmitterEnvironment;
                // EmissionRate is the time in seconds between timed spawns: EmitCount gathers
                // seconds and one particle is made per EmissionRate. A value of zero or less turns
                // timed emission off.
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterInfo = ref emitterContexts[i];

                        // The context's age is what Duration and the start/end window are measured
                        // against.
                        float elapsedTime = (emitterInfo.ElapsedTime += elapsedTimeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits for its whole life; otherwise
                        // it stops once its age passes Duration.
                        if (emitter.Duration != -1.0f && elapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        // The window check runs only if the start and end percents differ from 0
                        // and 1; e.g. LifeTime 2, start 0.25 and end 0.5 allow emission only
                        // between ages 0.5 and 1.0.
                        if (emitter.StartEmitTimePercent != 0.0f || emitter.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = emitter.StartEmitTimePercent * emitterInfo.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitterInfo.LifeTime;
                            if (emitterInfo.ElapsedTime < startTime || emitterInfo.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // Example: rate 0.01, a stored 0.004 and a 20 ms frame give 0.024; the
                        // loop emits at leftovers 0.014 and 0.004, and 0.004 carries over.
                        float emitCount = emitterInfo.EmitCount + elapsedTimeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            // emitCount is now the new particle's age within this frame, and times
                            // the reciprocal frame length it gives the fraction back along the
                            // emitter's path; e.g. 0.005 s in a 0.02 s frame gives 0.25.
                            InitParticle(random, layer, ref emitterInfo, origin, transform, &particles[layer.ParticlesCount], emitCount * deltaTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var emitterInfo2 = ref birthLayer.AddEmitter();

                                // PrevPosition is taken before the particle is stepped by its
                                // leftover age and Position after, so the child context starts
                                // with that motion.
                                emitterInfo2.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, environment2, &particles[layer.ParticlesCount], emitCount);
                                emitterInfo2.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterInfo2.Direction = particles[layer.ParticlesCount].Direction;
                                emitterInfo2.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterInfo2.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterInfo2.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterInfo2.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterInfo2.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                                emitterInfo2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts the child's accumulator one frame's time below the
                                // leftover age, so adding one frame's time brings it back to that
                                // age.
                                emitterInfo2.EmitCount = emitCount - elapsedTimeInSeconds;
                                emitterInfo2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterInfo2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                // Only kept particles are counted; a particle that ended stays in
                                // the unused slot and is overwritten by the next spawn.
                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stops the loop early, the backlog is cut to under one
                        // interval so it does not flood out later; e.g. 0.047 with rate 0.01
                        // becomes 0.007.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        emitterInfo.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and returns true while the age is before the start of
        /// its target keyframe, StartTimePercent times LifeTime; e.g. LifeTime 2 and 0.5 give 1.0
        /// s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied per axis by scale once per frame, so StepParticle uses
        /// values in the layer's scaled space.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Color, size and frame change at the rates
        /// NextKeyFrame set, then velocity and Position are updated. RenderPosition is rebuilt from
        /// them on each step before the blend, Bezier and turbulence offsets are added, so those
        /// offsets do not accumulate across frames.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var accel = Vector2D.Zero;

            // Radial and tangential forces need a direction from the emit point, so a particle
            // exactly at it gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialAccel = new Vector2D();
                Vector2D tangentialAccel = new Vector2D();

                Vector2D.Normalize(in particle->Position, out radialAccel);

                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel pushes
                // the particle around the emit point.
                tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;

                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                accel.X = radialAccel.X + tangentialAccel.X;
                accel.Y = radialAccel.Y + tangentialAccel.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D diff = new Vector2D();
            // Magnetic pull grows with the distance from the particle's absolute position to
            // MagneticPoint, like a spring, and MagneticForce scales it.
            diff.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            diff.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in accel, in diff, out accel);

            // Air resistance is a drag opposite to the velocity and proportional to speed.
            Vector2D.Add(in accel, new Vector2D(-particle->Direction.X * physicsEnvironment.AirResistance, -particle->Direction.Y * physicsEnvironment.AirResistance), out accel);

            // Velocity is updated before position, so the new velocity moves the particle in the
            // same step.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts position directly and never enters the velocity, so air resistance does
            // not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The age fraction times BlendAlphaMultiplier sets how far RenderPosition is mixed
            // toward BlendPosition.
            float scalar = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, scalar, out particle->RenderPosition);

            scalar = particle->ElapsedTime / particle->LifeTime;

            // The Bezier curve through StartPoint, CPoint1, CPoint2 and EndPoint is sampled at the
            // age fraction and added as an offset that follows the particle's life.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, scalar, out var cpoint);
            Vector2D.Add(in particle->RenderPosition, in cpoint, out particle->RenderPosition);

            // The turbulence lookup point is the render position scrolled by TurbulenceEvolution
            // times layer age, truncated to whole pixels.
            int offsetU = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int offsetV = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            offsetU = offsetU < 0 ? -offsetU : offsetU;
            offsetV = offsetV < 0 ? -offsetV : offsetV;

            // The map is tiled with mirroring: the quotient picks the tile and the remainder the
            // pixel, and odd tiles flip the pixel to size-1-offset. E.g. width 64 and 70 give tile
            // 1 and remainder 6, mirrored to 63 - 6 = 57.
            int indexU = offsetU / physicsEnvironment.TurbulenceMapImageSize.Width;
            int indexV = offsetV / physicsEnvironment.TurbulenceMapImageSize.Height;
            offsetU = offsetU - indexU * physicsEnvironment.TurbulenceMapImageSize.Width;
            offsetV = offsetV - indexV * physicsEnvironment.TurbulenceMapImageSize.Height;

            offsetU += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetU << 1)) * (indexU & 1);
            offsetV += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetV << 1)) * (indexV & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of age, then stays at
            // full strength.
            scalar = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (scalar > 1.0f)
            {
                scalar = 1.0f;
            }

            var turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D offset;
            // The map has one byte per pixel; X is read at (u, v) and Y at the same column in the
            // vertically flipped row, so the two axes get different values from one map.
            offset.X = (turbulenceMapImage + offsetU)[offsetV * physicsEnvironment.TurbulenceMapImageSize.Width];
            offset.Y = (turbulenceMapImage + offsetU)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetV) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Bytes map from 0..255 to -1..1, so 0 pushes one way and 255 the other.
            Vector2D.Multiply(in offset, 2.0f / 255.0f, out offset);
            Vector2D.Subtract(in offset, 1.0f, out offset);

            Vector2D posOffset = new Vector2D();

            Vector2D.Multiply(
                in offset, 
                physicsEnvironment.TurbulenceAffectPosition * scalar, 
                out posOffset);

            Vector2D.Add(in particle->RenderPosition, in posOffset, out particle->RenderPosition);

            float fScale = physicsEnvironment.TurbulenceAffectSize * scalar;

            // Turbulence changes only the drawn size, not SizeX, and the result is clamped so it
            // never goes below zero.
            particle->RenderSizeX += offset.X * fScale;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets how fast each flagged property must
        /// change to reach that keyframe's value at its start time. Returns false only when the
        /// particle is on the last keyframe and cannot loop; Update's live-particle loop then
        /// removes it.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // On the last keyframe, a non-looping particle, or one with no lifetime, expires. A
            // looping particle restarts at keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                // Properties are not reset on looping; the rates below lead from the current
                // values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties are animated toward the
            // next one.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            // timeOffset is one over the seconds left until the next keyframe starts, so each rate
            // times that time equals the needed change; e.g. ColorR 0.2 heading to 0.6 with 0.8 s
            // left gives 0.5 per second.
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // 1.0f / Time
            float timeOffset = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float scalar, color, changePerSecond, nextValue;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                scalar = 1.0f - random.NextFloat() * 2.0f;
                // The target is the next keyframe's color times the particle's stored mask, so the
                // mask chosen at birth keeps tinting every keyframe.
                color = nextKeyFrame.Color.R * particle->ColorMaskR;

                changePerSecond = ((color + nextKeyFrame.ColorVariance.R * scalar) - particle->ColorR) * timeOffset;
                particle->DeltaColorR = changePerSecond;
            }
            else
            {
                // A cleared flag sets the rate to zero, so the channel holds its value until a
                // later keyframe changes it.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                scalar = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.G * particle->ColorMaskG;

                changePerSecond = ((color + nextKeyFrame.ColorVariance.G * scalar) - particle->ColorG) * timeOffset;
                particle->DeltaColorG = changePerSecond;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                scalar = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.B * particle->ColorMaskB;

                changePerSecond = ((color + nextKeyFrame.ColorVariance.B * scalar) - particle->ColorB) * timeOffset;
                particle->DeltaColorB = changePerSecond;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                scalar = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.A * particle->ColorMaskA;

                changePerSecond = ((color + nextKeyFrame.ColorVariance.A * scalar) - particle->ColorA) * timeOffset;
                particle->DeltaColorA = changePerSecond;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                scalar = 1.0f - random.NextFloat() * 2.0f;
                nextValue = nextKeyFrame.Size.X;

                changePerSecond = ((nextValue + nextKeyFrame.SizeVariance.X * scalar) - particle->SizeX) * timeOffset;
                particle->DeltaSizeX = changePerSecond;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw happens whether or not the frame flag is set, so the same number of random
            // values is used either way.
            scalar = 1.0f - random.NextFloat() * 2.0f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                changePerSecond = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * scalar) - particle->Frame) * timeOffset;
                particle->FrameSpeed = changePerSecond;
            }
            else
            {
                // Without the flag, FrameSpeed is redrawn from the emitter's speed and variance
                // instead of aiming at the keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * scalar;
            }

            return true;
        }
    }
}
