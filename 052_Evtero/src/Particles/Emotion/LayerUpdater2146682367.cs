/*
 * Advances one particle layer per frame and spawns new particles in it, storing the particles as
 * raw structs in the layer's byte buffer. Update first ages each particle with ProcessLifeTime and
 * moves it with StepParticle while it is inside its keyframe segment, or calls NextKeyFrame at a
 * segment boundary. A particle that has no further keyframe is swap-removed, and its final state
 * is copied into a new context in the death layer; surviving particles keep a context in the birth
 * layer at their own index. Each of the layer's emitter contexts then emits its pending burst and
 * its rate-based particles. Each new particle is built by InitParticle and then given to
 * NextKeyFrame, which sets the per-second rates that StepParticle applies.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2146682367 : LayerUpdater
    {

        /// <summary>
        /// Byte size of one particle struct, which is the stride Update uses when it casts
        /// ParticlesData to a typed pointer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a fresh particle from the layer's emitter settings, keyframe 0 and the parent
        /// emitter context. delta, from 0 to 1, places the spawn point between the context's
        /// current and previous position so that particles emitted in one frame spread along the
        /// emitter's path. Each randomized value takes a base plus variance times a fresh draw in
        /// -1..1; for example, a draw of 0.25 gives 1 - 0.5 = 0.5.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // First draw: lifetime jitter. With LifeTime 2, LifeTimeVariance 0.5 and a factor of
            // 0.5, the lifetime is 2.25 s.
            float randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomMinusPlusOne;

            // Keeps the two raw random draws that offset the position, so the same values later
            // pick the color-mask pixel and the spawn spot inside the variance box matches the
            // mask color.
            Vector2D randomImagePosition;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D emitPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 0 gives the
            // current position, 1 the previous one, and 0.25 a point a quarter of the way back.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out (*particle).EmitPosition);

            // Local offset from EmitPosition: the emitter-function shape, plus symmetric variance,
            // plus the emitter's offset from origin. The 2x2 part of transform (no translation)
            // then rotates and scales it, and the result is added to EmitPosition to give
            // RenderPosition.
            Vector2D position;
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            randomImagePosition.X = random.NextFloat();
            // (r * 2 - 1) maps the draw to -1..1, so the jitter spans ±PositionVariance.X around
            // the shape point.
            position.X += (randomImagePosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomImagePosition.Y = random.NextFloat();
            position.Y += (randomImagePosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = (transform.A * position.X) + (transform.B * position.Y);
            (*particle).Position.Y = (transform.C * position.X) + (transform.D * position.Y);

            (*particle).RenderPosition.X =  (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Launch angle in degrees with symmetric variance. The unit direction is passed
            // through the same 2x2 transform as the position.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            float cosinus, sinus;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomMinusPlusOne), out cosinus, out sinus);

            (*particle).Direction.X = (transform.A * cosinus) + (transform.B * sinus);
            (*particle).Direction.Y = (transform.C * cosinus) + (transform.D * sinus);

            // Scales the direction into a velocity. After the accelerations are drawn, the parent
            // context's Direction times SpeedInheritance is added to it.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            float speed = emitter.Speed + emitter.SpeedVariance * randomMinusPlusOne;
            (*particle).Direction.X = (*particle).Direction.X * (speed);
            (*particle).Direction.Y = (*particle).Direction.Y * (speed);

            // Radial and tangential accelerations are fixed per particle here and applied in
            // StepParticle relative to the particle's local offset.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomMinusPlusOne;

            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomMinusPlusOne;

            (*particle).Direction.X += (emitterContext.Direction.X * emitter.SpeedInheritance);
            (*particle).Direction.Y += (emitterContext.Direction.Y * emitter.SpeedInheritance);

            // Turns the position draws into pixel coordinates. For a 64-pixel-wide mask, a draw of
            // 0.5 gives (int)(0.5 * 63) = 31.
            int imageX = (int)(randomImagePosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int imageY = (int)(randomImagePosition.Y * (emitter.ColorMaskImageSize.Height - 1));

            // ColorMaskImage is read as 32-bit ARGB pixels in row-major order, so the pixel sits
            // at imageX + imageY * Width.
            uint* mask = (uint*)emitter.ColorMaskImage;

            mask += imageX + imageY * emitter.ColorMaskImageSize.Width;

            Color maskColor;
            maskColor.Argb = *mask;

            ColorF colorMask;
            // Each mask channel is scaled from 0..255 to 0..1.
            colorMask.R = maskColor.R / 255.0f;
            colorMask.G = maskColor.G / 255.0f;
            colorMask.B = maskColor.B / 255.0f;
            colorMask.A = maskColor.A / 255.0f;

            // For each channel: take keyframe 0's color, keep the mask value for NextKeyFrame,
            // tint by the mask, blend with the parent's color by ColorInheritance, then add
            // variance. With inheritance 0.25, the result is 75% own color and 25% parent color.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * randomMinusPlusOne;
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * randomMinusPlusOne;
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * randomMinusPlusOne;
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomMinusPlusOne;
            // Size follows the same blend with the parent's size, but without the mask. RenderSize
            // starts equal to the size because turbulence only changes it in StepParticle.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomMinusPlusOne;
            (*particle).RenderSizeX = (*particle).SizeX;
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * randomMinusPlusOne;
            (*particle).RenderSizeY = (*particle).SizeY;
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomMinusPlusOne;
            // Both emission paths call NextKeyFrame right after this method, and it assigns
            // FrameSpeed again.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);

            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomMinusPlusOne;
        }

        /// <summary>
        /// Runs in a fixed order: step and retire the existing particles (syncing the birth and
        /// death layers), then emit bursts, then emit at the steady rate. New particles are
        /// appended after the loop, so a particle is never stepped twice in one frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: a value of 16 gives 0.016 s.
            float deltaTime = frameTime * 1E-3f;
            float invDeltaTime = 1.0f / deltaTime;
            // Layer-wide clock, used only to scroll the turbulence map in StepParticle.
            layer.ElapsedTime += deltaTime;

            // Pins the byte array so the particle pointer stays valid for the whole update.
            fixed (byte* particles = layer.ParticlesData)
            {
                Particle15974472* particle = (Particle15974472*)particles;

                // The birth layer holds one context per living particle at the same index. The
                // death layer gets one context for each particle that ends.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // A single context on the stack, passed by pointer, that carries the scaled
                // gravity and wind and the layer time into StepParticle.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // ParticlesCount shrinks inside the loop when particles are removed, so the bound
                // is read again on each pass.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // True while the particle is still before its next keyframe's start time; the
                    // particle is then simply integrated.
                    if (ProcessLifeTime(&particle[particleIndex], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particle[particleIndex], deltaTime);
                    }
                    else
                    {
                        // The boundary has been reached: NextKeyFrame either starts the next
                        // segment or reports that the particle has ended.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[particleIndex]))
                        {
                            // The particle has ended. Its birth-layer context is removed, and a
                            // death-layer context starts from the particle's final position,
                            // velocity, color and size.
                            birthLayer.RemoveEmitter(particleIndex);

                            ref EmitterContext newEmitter = ref deathLayer.AddEmitter();

                            newEmitter.Position = particle[particleIndex].RenderPosition;
                            newEmitter.PrevPosition = newEmitter.Position;
                            newEmitter.Direction = particle[particleIndex].Direction;
                            newEmitter.Color.R = particle[particleIndex].ColorR;
                            newEmitter.Color.G = particle[particleIndex].ColorG;
                            newEmitter.Color.B = particle[particleIndex].ColorB;
                            newEmitter.Color.A = particle[particleIndex].ColorA;
                            newEmitter.Size.X = particle[particleIndex].RenderSizeX;
                            newEmitter.Size.Y = particle[particleIndex].RenderSizeY;
                            // The death context receives the death layer's initial burst count.
                            // Its ElapsedTime is float.MinValue when the EmitProbability roll
                            // fails, which blocks its rate emission.
                            newEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            newEmitter.EmitCount = 0;
                            newEmitter.LifeTime = particle[particleIndex].LifeTime;
                            newEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last particle is moved into this slot, so order is
                            // not kept. When this is the last particle, it is copied onto itself.
                            layer.ParticlesCount--;

                            particle[particleIndex] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved to a new segment. Subtracting deltaTime lets the
                            // repeat pass below add it back in ProcessLifeTime, so the particle is
                            // not aged twice this frame.
                            particle[particleIndex].ElapsedTime -= deltaTime;
                        }

                        // Repeats this index: either the swapped-in particle or the same particle
                        // in its new segment is processed next.
                        particleIndex--;

                        continue;
                    }

                    // Syncs the particle's birth context. PrevPosition keeps last frame's position
                    // so that the child layer can interpolate its spawn points along this frame's
                    // motion.
                    ref EmitterContext emitter = ref birthLayer.EmitterContexts[particleIndex];

                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particle[particleIndex].RenderPosition;
                    emitter.Direction = particle[particleIndex].Direction;
                    emitter.Color.R = particle[particleIndex].ColorR;
                    emitter.Color.G = particle[particleIndex].ColorG;
                    emitter.Color.B = particle[particleIndex].ColorB;
                    emitter.Color.A = particle[particleIndex].ColorA;
                    emitter.Size.X = particle[particleIndex].RenderSizeX;
                    emitter.Size.Y = particle[particleIndex].RenderSizeY;
                }

                // Called once before any Emit call in this frame's two emission loops.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The effective cap is the smaller of ParticleLimit and Capacity, so
                // particle[ParticlesCount] always stays inside the buffer.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }

                // Burst pass: each context emits its pending EmitParticleCount at once, with delta
                // 0 and no aging. Whatever the cap blocks stays pending for the next frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];

                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform, &particle[layer.ParticlesCount], 0);
                        // Sets the new particle's first segment. Its result is not checked here.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                        // Each new particle gets its birth-layer context right away, at the index
                        // ParticlesCount is about to take.
                        ref EmitterContext newEmitter = ref birthLayer.AddEmitter();

                        newEmitter.Position = particle[layer.ParticlesCount].RenderPosition;
                        newEmitter.PrevPosition = newEmitter.Position;
                        newEmitter.Direction = particle[layer.ParticlesCount].Direction;
                        newEmitter.Color.R = particle[layer.ParticlesCount].ColorR;
                        newEmitter.Color.G = particle[layer.ParticlesCount].ColorG;
                        newEmitter.Color.B = particle[layer.ParticlesCount].ColorB;
                        newEmitter.Color.A = particle[layer.ParticlesCount].ColorA;
                        newEmitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                        newEmitter.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                        newEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitter.EmitCount = 0;
                        newEmitter.LifeTime = particle[layer.ParticlesCount].LifeTime;
                        newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        // The count is raised only after the slot is filled, so
                        // particle[ParticlesCount] always refers to the slot being built.
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref readonly EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate is used as the time in seconds between particles. A value of 0 or
                // less turns off steady emission.
                float period = environment.EmissionRate;

                if (period > 0)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[emitterIndex];

                        // Advances the context's own clock. A context set to float.MinValue stays
                        // negative here.
                        float time = emitter.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;

                        // A Duration of -1 means the context emits for its whole life.
                        if (environment.Duration == -1 || time <= environment.Duration)
                        {
                            // The window check is skipped for the default full range of 0..1.
                            // Otherwise, with LifeTime 4 and 0.25..0.5, emission happens only
                            // between 1 s and 2 s.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries the leftover time from earlier frames. For
                            // example, 0.003 + 0.02 gives 0.023 s to spend in periods of 0.005 s.
                            float emitCount = emitter.EmitCount + deltaTime;

                            // In that example, the loop emits at leftovers of 0.018, 0.013, 0.008
                            // and 0.003. Each particle is placed (leftover / deltaTime) of the way
                            // back along the path and aged by that leftover.
                            while (emitCount >= period && layer.ParticlesCount < maxParticles)
                            {
                                emitCount -= period;

                                InitParticle(random, layer, ref emitter, in origin, in transform, &particle[layer.ParticlesCount], emitCount * invDeltaTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                                // The particle is aged by the leftover time. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // An odd-numbered line can hold a comment only if it helps: each
                                // pass moves the particle to its next keyframe and tests it again
                                // with no added time, so a large leftover can cross several
                                // segments.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A rejected particle is not counted, and the next iteration
                                // writes over its slot.
                                if (kept)
                                {
                                    ref EmitterContext newEmitter = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before the leftover step and Position
                                    // after it, so the child context covers the particle's
                                    // sub-frame motion.
                                    newEmitter.PrevPosition = particle[layer.ParticlesCount].RenderPosition;

                                    StepParticle(in layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitCount);
                                    
                                    newEmitter.Position = particle[layer.ParticlesCount].RenderPosition;
                                    newEmitter.Direction = particle[layer.ParticlesCount].Direction;
                                    newEmitter.Color.R = particle[layer.ParticlesCount].ColorR;
                                    newEmitter.Color.G = particle[layer.ParticlesCount].ColorG;
                                    newEmitter.Color.B = particle[layer.ParticlesCount].ColorB;
                                    newEmitter.Color.A = particle[layer.ParticlesCount].ColorA;
                                    newEmitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                                    newEmitter.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                                    newEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The leftover minus one frame, so that when a full deltaTime
                                    // is added to it in a pass like the one above, the context is
                                    // credited only with the leftover time.
                                    newEmitter.EmitCount = emitCount - deltaTime;
                                    newEmitter.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                    newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the cap stopped the loop. Keeping just the
                            // remainder prevents a backlog from coming out as a burst later.
                            if (emitCount >= period)
                            {
                                emitCount %= period;
                            }

                            emitter.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start of the
        /// keyframe it is moving toward. With LifeTime 2 and StartTimePercent 0.5, that boundary is
        /// at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind per axis by scale, once per frame, for all particles.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Color, size and frame advance at their
        /// per-second rates, acceleration updates velocity and velocity updates the local offset;
        /// RenderPosition is then rebuilt from EmitPosition plus blend, curve and turbulence
        /// offsets.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial and tangential forces depend on the direction of the local offset. When the
            // offset is zero, that direction is undefined, so both forces are skipped.
            Vector2D acceleration = Vector2D.Zero;

            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // The normal turned a quarter turn, giving the tangential direction.
                Vector2D perpendicularNormal = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                perpendicularNormal.X *= particle->TangentialAccel;
                perpendicularNormal.Y *= particle->TangentialAccel;

                acceleration.X = normal.X + perpendicularNormal.X;
                acceleration.Y = normal.Y + perpendicularNormal.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetic;
            // A pull toward MagneticPoint, in proportion to the particle's distance from it in
            // absolute coordinates.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magnetic, out acceleration);

            Vector2D resistance;
            // Drag grows with the particle's velocity and opposes it.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in resistance, out acceleration);

            // Velocity is updated first and the new velocity then moves the position. Wind shifts
            // the position directly without changing the velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Pulls the render position toward BlendPosition as the particle ages. With a
            // multiplier of 1, a particle halfway through its life sits halfway there.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float periodicAlpha = particle->ElapsedTime / particle->LifeTime;

            // Adds an offset that follows a cubic Bezier curve, driven by the particle's life
            // fraction.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, periodicAlpha, out Vector2D positionOffset);
            Vector2D.Add(in particle->RenderPosition, in positionOffset, out particle->RenderPosition);

            // Samples the turbulence map at the render position, shifted over layer time by
            // TurbulenceEvolution.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored, so the map lines up with itself across zero.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // Tiles the map and mirrors every odd tile so that edges join. With Width 100: x = 250
            // is tile 2 and pixel 50; x = 130 is tile 1, so pixel 30 becomes 99 - 30 = 69.
            int xCell = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yCell = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            int tx = x - (xCell * physicsEnvironment.TurbulenceMapImageSize.Width);
            int ty = y - (yCell * physicsEnvironment.TurbulenceMapImageSize.Height);

            tx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tx << 1)) * (xCell & 1);
            ty += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ty << 1)) * (yCell & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime, then stays at full strength.
            float turbulenceFadeTime = (particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime);

            if (turbulenceFadeTime > 1)
            {
                turbulenceFadeTime = 1;
            }

            byte* turbulenceImage = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulenceVector;
            // The X component is read from row ty and the Y component from the vertically mirrored
            // row, both in the same column, as one byte per pixel.
            turbulenceVector.X = (turbulenceImage + tx)[ty * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulenceVector.Y = (turbulenceImage + tx)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ty) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps bytes 0..255 to -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulenceVector, 2.0f / 255.0f, out turbulenceVector);
            Vector2D.Subtract(in turbulenceVector, 1, out turbulenceVector);
            Vector2D.Multiply(in turbulenceVector, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeTime, out positionOffset);
            Vector2D.Add(in particle->RenderPosition, in positionOffset, out particle->RenderPosition);

            float turbulenceSizeOffset = (physicsEnvironment.TurbulenceAffectSize * turbulenceFadeTime);

            // Turbulence also changes the render size, and the result is held at zero or above.
            particle->RenderSizeX += turbulenceVector.X * turbulenceSizeOffset;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }

            particle->RenderSizeY += turbulenceVector.Y * turbulenceSizeOffset;

            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Starts the particle's next keyframe segment. It sets per-second rates so that each
        /// channel flagged by the current keyframe reaches the next keyframe's value (plus
        /// variance) when the segment ends. Returns false when the particle has no segment left,
        /// which Update treats as death.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At or past the last keyframe, looping restarts the particle's life from keyframe 0.
            // A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // Looping restarts the particle's life from keyframe 0, which makes the next
                // segment keyframe 0 to keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which channels move during this segment;
            // unflagged channels hold still.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the next keyframe. For example, ColorR
            // going from 0.2 to 0.8 with 0.5 s left gives 0.6 * 2 = 1.2 per second.
            float timeInterval = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float randomMinusPlusOne;
            float target;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                // The color target is tinted by the mask stored at spawn, so masked particles keep
                // their tint across keyframes.
                target = nextKeyframe.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = ((target + nextKeyframe.ColorVariance.R * randomMinusPlusOne) - particle->ColorR) * timeInterval;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                target = nextKeyframe.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = ((target + nextKeyframe.ColorVariance.G * randomMinusPlusOne) - particle->ColorG) * timeInterval;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                target = nextKeyframe.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = ((target + nextKeyframe.ColorVariance.B * randomMinusPlusOne) - particle->ColorB) * timeInterval;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                target = nextKeyframe.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = ((target + nextKeyframe.ColorVariance.A * randomMinusPlusOne) - particle->ColorA) * timeInterval;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                // Size targets are not masked.
                particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randomMinusPlusOne) - particle->SizeX) * timeInterval;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeY = ((nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * randomMinusPlusOne) - particle->SizeY) * timeInterval;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // This draw is made whether or not Frame is flagged, so the random sequence advances
            // by the same amount either way.
            randomMinusPlusOne = (1.0f - random.NextFloat() * 2.0f);


            // When flagged, the frame is interpolated toward the next keyframe's frame. Otherwise
            // it goes back to a fresh emitter FrameSpeed.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextKeyframe.Frame + nextKeyframe.FrameVariance * randomMinusPlusOne) - particle->Frame) * timeInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomMinusPlusOne;
            }

            return true;
        }

    }
}
