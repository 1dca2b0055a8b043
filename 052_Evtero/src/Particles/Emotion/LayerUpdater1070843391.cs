/*
 * Simulates one layer of a 2D particle system each frame. It moves live particles through their
 * keyframes and physics, retires the ones that end, and emits new ones from the layer's emitter
 * contexts. Update drives everything: ProcessLifeTime checks whether a particle is still before
 * its current keyframe, StepParticle advances motion, color, size and frame, NextKeyFrame sets
 * per-second rates toward the next keyframe, and InitParticle fills a fresh record. The particle
 * at index i owns the birth layer's emitter context at index i, which is refreshed from the
 * particle each frame, and an ending particle adds a death-layer context with its final state.
 * Particles live in a raw byte buffer pinned during Update, and a removed particle's slot is
 * filled by moving the last record into it.
 */
using System;
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1070843391 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as a packed
        /// array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);
        /// <summary>
        /// Fills a new particle record from the emitter settings and the spawning context. delta
        /// picks where along the context's last move the particle starts: 0 is the current Position
        /// and 1 is PrevPosition, so particles emitted mid-frame do not bunch at one point.
        /// Randomized values use base + variance * t with t = 1 - 2 * NextFloat. Keyframe 0
        /// supplies the starting color, size and frame, and NextKeyFrame must run afterwards to set
        /// the rates toward keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D offset;
            ref Emitter emitter = ref layer.Emitter;
            float temp;

            // With LifeTime 2 and LifeTimeVariance 0.5, t spread over -1..1 gives lifetimes of
            // about 1.5 to 2.5 s.
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitterOffset;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with delta 0.8 the
            // particle starts 80% of the way back toward where the context was a frame earlier.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterOffset);
            Vector2D.Multiply(in emitterOffset, delta, out emitterOffset);
            Vector2D.Add(in emitterContext.Position, in emitterOffset, out particle->EmitPosition);
            // The offset is built in emitter space (shape, per-axis jitter, emitter position
            // relative to origin) and only then transformed, so Position stays relative to
            // EmitPosition, which StepParticle's radial and tangential forces rely on.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);
            offset.X += (random.NextFloat() * 2.0f - 1.0f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;
            offset.Y += (random.NextFloat() * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;
            // A 2x2 linear transform without translation, X' = A*x + B*y and Y' = C*x + D*y; the
            // same matrix rotates the direction below.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            temp = 1.0f - random.NextFloat() * 2.0f;
            float cos, sin;
            // Angle is in degrees; the unit direction is transformed like the offset and then
            // scaled by speed, so Direction is a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            temp = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;
            // Adds a fraction of the spawning context's velocity; SpeedInheritance 1 makes the
            // particle carry its parent's full motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            int imageOffsetX, imageOffsetY;
            // Picks a random pixel of the color-mask image, with the random fraction scaled by
            // Width - 1 and Height - 1 and truncated to ints.
            imageOffsetX = (int)(random.NextFloat() * (emitter.ColorMaskImageSize.Width - 1));
            imageOffsetY = (int)(random.NextFloat() * (emitter.ColorMaskImageSize.Height - 1));
            // The image is read as one 32-bit ARGB value per pixel in row-major order, so the
            // index is x + y * Width.
            uint *argb = (uint*)emitter.ColorMaskImage;
            argb += imageOffsetX + imageOffsetY * emitter.ColorMaskImageSize.Width;
            Color maskColor;
            maskColor.Argb = *argb;
            ColorF maskColorF;
            // Each channel goes from 0..255 to 0..1. The mask is stored on the particle so
            // NextKeyFrame applies the same tint to every later keyframe target.
            maskColorF.R = maskColor.R * (1.0f / 255.0f);
            maskColorF.G = maskColor.G * (1.0f / 255.0f);
            maskColorF.B = maskColor.B * (1.0f / 255.0f);
            maskColorF.A = maskColor.A * (1.0f / 255.0f);
            // Per channel: keyframe color times mask, blended with the parent context's color by
            // ColorInheritance, then jittered. R 1.0, mask 0.5, parent 0.2 and inheritance 0.5
            // give 0.5*0.5 + 0.2*0.5 = 0.35 before variance.
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColorF.R;
            particle->ColorR *= maskColorF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;
            // Size uses the same inheritance blend as color but no mask; RenderSizeX starts equal
            // to SizeX and only differs once StepParticle adds turbulence.
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            particle->RenderSizeX = particle->SizeX;
            temp = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed set here are replaced by NextKeyFrame when keyframe 0 has the
            // Frame flag.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;
            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }
        /// <summary>
        /// Runs one frame in three phases: advance or retire existing particles, emit the burst
        /// counts queued in EmitParticleCount, then emit timed particles by EmissionRate. frameTime
        /// is in milliseconds. Pointers into the particle buffer are valid only inside the fixed
        /// block.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 16 ms becomes delta 0.016 s; inverseDelta turns leftover time into the position
            // fraction InitParticle expects.
            float delta = frameTime * 0.001f;
            float inverseDelta = 1.0f / delta;
            layer.ElapsedTime += delta;

            fixed (byte *ptr = layer.ParticlesData)
            {
                Particle13877320 *particles = (Particle13877320*)ptr;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Holds this frame's gravity and wind already multiplied by scale, plus the
                // layer's elapsed time used to scroll turbulence; it lives on the stack so
                // StepParticle can take a pointer.
                PhysicsEnvironmentContext *physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount changes inside the loop, so the bound is reread on every pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still before its current keyframe is just stepped; otherwise it
                    // moves on to the next keyframe or ends.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], delta);
                    }
                    else
                    {
                        // An ending particle loses its birth-layer context and gets a death-layer
                        // context built from its final position, velocity, color and size, so the
                        // death layer spawns where it died.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext newEmitterContext = ref deathLayer.AddEmitter();
                            newEmitterContext.Position = particles[i].RenderPosition;
                            newEmitterContext.PrevPosition = newEmitterContext.Position;
                            newEmitterContext.Direction = particles[i].Direction;
                            newEmitterContext.Color.R = particles[i].ColorR;
                            newEmitterContext.Color.G = particles[i].ColorG;
                            newEmitterContext.Color.B = particles[i].ColorB;
                            newEmitterContext.Color.A = particles[i].ColorA;
                            newEmitterContext.Size.X = particles[i].RenderSizeX;
                            // The burst count is set whatever the probability roll gives; the roll
                            // only decides whether the context may emit over time, with
                            // float.MinValue keeping its ElapsedTime negative.
                            newEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            newEmitterContext.EmitCount = 0.0f;
                            newEmitterContext.LifeTime = particles[i].LifeTime;
                            newEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            // The last record fills slot i, which keeps live particles packed in
                            // 0..ParticlesCount-1 without shifting.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time ProcessLifeTime added, because i-- reprocesses this
                            // particle against its new keyframe and adds delta again; after a
                            // Loopback reset this leaves ElapsedTime at 0.
                            particles[i].ElapsedTime -= delta;
                        }
                        // After a removal, slot i holds the moved last particle, which this pass
                        // has not yet processed; after a keyframe change it holds the same
                        // particle. If slot i was the last, the loop condition ends the loop.
                        i--;
                        continue;
                    }

                    // Relies on birthLayer.EmitterContexts[i] belonging to particle i, since each
                    // emission adds one birth context as it adds one particle. Keeping
                    // PrevPosition lets the birth layer spread its particles along this particle's
                    // path.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                }

                // Prepared once before any emission this frame, since InitParticle calls
                // EmitterFunction.Emit for each new particle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit becomes a very large uint here and is then capped to
                // Capacity, so the particle array is never written past Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst phase: each context emits its queued EmitParticleCount at once with delta
                // 0, at its current position. If the limit stops the loop, the remaining count
                // stays on the context for later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // The record is written at index ParticlesCount before the count grows, so
                        // it stays outside the live range until fully set up.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        // The birth context is added together with the particle so its index
                        // matches the particle's slot.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0.0f;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Timed phase: EmissionRate acts as the interval in seconds between particles, and
                // EmitCount accumulates time. Rate 0.1, stored 0.05 and delta 0.25 give 0.3 and
                // three particles with 0.2, 0.1 and 0.0 s left; the first starts 0.2/0.25 = 80%
                // back along the path and is aged 0.2 s.
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // With Duration -1 the context emits for as long as it exists; otherwise
                        // emission stops once its ElapsedTime passes Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is a fraction of the context's LifeTime, which birth and
                            // death contexts take from the parent particle. Start 0.25, end 0.75
                            // and LifeTime 2 allow emission only from 0.5 to 1.5 s; the default
                            // 0..1 skips the check.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            float emitCount = emitterContext.EmitCount + delta;

                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;
                                // emitCount is the new particle's age within this frame, so
                                // emitCount * inverseDelta places it that far back along the
                                // context's motion.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inverseDelta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by the leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the leftover-time step and
                                    // Position after it, so the child context's path covers only
                                    // that interval.
                                    newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offsets the child's accumulator by one frame, so once delta
                                    // is next added it holds emitCount, the time the new particle
                                    // has existed.
                                    newEmitterContext.EmitCount = emitCount - delta;
                                    newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // emitCount can still reach emitRate only when the particle limit
                            // stopped the loop; whole intervals are dropped so the backlog is not
                            // emitted in a burst later, e.g. 0.35 with rate 0.1 becomes 0.05.
                            if (emitCount >= emitRate)
                                emitCount %= emitRate;
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and reports whether it is still before its current keyframe's start, a
        /// fraction of LifeTime: LifeTime 2 with StartTimePercent 0.5 puts the boundary at 1 s. It
        /// never changes the keyframe; Update calls NextKeyFrame when this returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales gravity and wind by scale once per frame, so each particle step uses the scaled
        /// values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and frame change linearly at the
        /// rates NextKeyFrame set, velocity is updated before position, and RenderPosition is
        /// rebuilt from EmitPosition + Position before blend and turbulence are applied, so those
        /// offsets never build up in Position.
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

            Vector2D acceleration = Vector2D.Zero;
            Vector2D deltaResistance, deltaField;

            // Radial and tangential acceleration follow the direction from the emit point; at the
            // emit point there is no direction to normalize, so they are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                // (y, -x) is the normal turned a quarter turn, perpendicular to the radial
                // direction.
                Vector2D tangental = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangental.X *= particle->TangentialAccel;
                tangental.Y *= particle->TangentialAccel;
                acceleration.X = normal.X + tangental.X;
                acceleration.Y = normal.Y + tangental.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The magnetic pull grows linearly with the distance from the absolute position to
            // MagneticPoint, like a spring toward that point.
            deltaField.X = ((physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)) * physicsEnvironment.MagneticForce;
            deltaField.Y = ((physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in deltaField, out acceleration);

            // Drag opposes the current velocity in proportion to its size.
            deltaResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            deltaResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in deltaResistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly rather than accelerating the particle, so it adds a
            // constant drift.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blend grows with age: with BlendAlphaMultiplier 1 the drawn position starts at the
            // simulated point and reaches BlendPosition at the end of LifeTime.
            float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

            int turbulenceMapImageOffsetX;
            int turbulenceMapImageOffsetY;

            // Turbulence is sampled at the drawn position, shifted by TurbulenceEvolution times
            // the layer's elapsed time, so the field drifts over time.
            turbulenceMapImageOffsetX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            turbulenceMapImageOffsetY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored about 0, so -5 samples the same pixel as 5.
            turbulenceMapImageOffsetX = turbulenceMapImageOffsetX < 0 ? -turbulenceMapImageOffsetX : turbulenceMapImageOffsetX;
            turbulenceMapImageOffsetY = turbulenceMapImageOffsetY < 0 ? -turbulenceMapImageOffsetY : turbulenceMapImageOffsetY;

            // Mirror-repeat tiling: after the remainder, odd tiles are flipped with x + (W - 1 -
            // 2x) = W - 1 - x. With Width 64, 70 gives tile 1, remainder 6, flipped to 57; 130
            // gives tile 2 and stays 2, so neighboring tiles meet without a seam.
            int repeatX = turbulenceMapImageOffsetX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int repeatY = turbulenceMapImageOffsetY / physicsEnvironment.TurbulenceMapImageSize.Height;

            turbulenceMapImageOffsetX = turbulenceMapImageOffsetX - repeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbulenceMapImageOffsetY = turbulenceMapImageOffsetY - repeatY * physicsEnvironment.TurbulenceMapImageSize.Height;

            turbulenceMapImageOffsetX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceMapImageOffsetX << 1)) * (repeatX & 1);
            turbulenceMapImageOffsetY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceMapImageOffsetY << 1)) * (repeatY & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of age, then stays at
            // full strength.
            float turbulenceFadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFadeIn > 1.0f) turbulenceFadeIn = 1.0f;

            byte *turbulencePtr = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulence;
            // One byte per pixel; X reads row y and Y reads the mirrored row H - 1 - y of the same
            // column, so the axes get different values from one map.
            turbulence.X = (turbulencePtr + turbulenceMapImageOffsetX)[turbulenceMapImageOffsetY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (turbulencePtr + turbulenceMapImageOffsetX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceMapImageOffsetY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps 0..255 to -1..1, with 0 giving -1 and 255 giving 1.
            Vector2D.Multiply(in turbulence, 2.0f / 255.0f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out Vector2D turbulenceDelta);
            Vector2D.Add(in particle->RenderPosition, in turbulenceDelta, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;
            // The size jitter reuses the X sample, changes only RenderSizeX, and is clamped at 0.
            particle->RenderSizeX += turbulence.X * turbulenceAffectSize;
            if (particle->RenderSizeX < 0.0f) particle->RenderSizeX = 0.0f;
        }
        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates that bring color, size
        /// and frame to that keyframe's targets exactly at its start time. The flags of the
        /// keyframe being left choose what animates; false means there is no further keyframe.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe, false is returned unless Loopback restarts the particle from
            // keyframe 0 with its age reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // UpdateFlags come from the keyframe being left; unflagged color and size rates become
            // 0, so those values stay constant until the next keyframe.
            ref KeyFrame2 previous = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = previous.UpdateFlags;

            particle->KeyFrameIndex++;

            float inverseTime;
            float timeInSeconds;
            float temp;
            float temp2;
            float temp3;
            float temp4;

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // One over the seconds left until current starts: LifeTime 2, StartTimePercent 0.75
            // and age 1 s give 1/0.5 = 2, so ColorA going from 1 to 0 gets DeltaColorA = -2 per
            // second.
            inverseTime = 1.0f / (current.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
                // Targets are multiplied by the mask sampled at birth, so the tint chosen in
                // InitParticle carries through every keyframe; size targets use no mask.
                temp = current.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((temp + current.ColorVariance.R * timeInSeconds) - particle->ColorR) * inverseTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
                temp2 = current.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((temp2 + current.ColorVariance.G * timeInSeconds) - particle->ColorG) * inverseTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
                temp3 = current.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((temp3 + current.ColorVariance.B * timeInSeconds) - particle->ColorB) * inverseTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
                temp4 = current.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((temp4 + current.ColorVariance.A * timeInSeconds) - particle->ColorA) * inverseTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((current.Size.X + current.SizeVariance.X * timeInSeconds) - particle->SizeX) * inverseTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // Drawn whatever the Frame flag says; it jitters either the target frame or the
            // emitter frame speed.
            timeInSeconds = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // FrameSpeed is set so the frame reaches current.Frame plus variance at the
                // keyframe time; without the flag the emitter's base speed with variance is used.
                particle->FrameSpeed = (current.Frame + current.FrameVariance * timeInSeconds - particle->Frame) * inverseTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * timeInSeconds;
            }
            return true;
        }
    }
}
