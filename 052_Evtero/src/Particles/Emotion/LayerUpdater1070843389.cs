/*
 * Advances one layer of particles per frame and spawns new ones from the layer's emitter contexts.
 * Particles live in the layer's byte buffer, reinterpreted as Particle13877320 structs. Update
 * first steps live particles, advancing them through keyframes and compacting out finished ones.
 * It then emits an initial burst per context and finally emits at a fixed interval over time.
 * InitParticle sets a new particle's start state, NextKeyFrame sets per-second deltas toward the
 * next keyframe, ProcessLifeTime ages a particle and StepParticle integrates physics. Every
 * counted particle owns an emitter context at the same index in the birth layer, which is
 * refreshed from the particle each frame.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for the Particle13877320 layout; all particle access goes through raw pointers
    /// into the layer's pinned buffer.
    /// </summary>
    public class LayerUpdater1070843389 : LayerUpdater
    {

#region Properties

        /// <summary>
        /// Bytes per particle, which is the stride of the struct this updater overlays on the
        /// layer's byte buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

#endregion

#region Functions

        /// <summary>
        /// Fills a fresh particle from the emitter and one of this layer's emitter contexts; delta
        /// is the fraction of the frame since the particle's birth and places it between the
        /// context's current and previous position. Only keyframe 0 is read here, so the caller
        /// must call NextKeyFrame afterwards to set deltas. Reordering the NextFloat calls changes
        /// which draw feeds which property.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle13877320* particle, float delta)
        {
            Vector2D colorVariationCoords;
            Vector2D emitCoords;

            ref var emitter = ref layer.Emitter;

            // Maps a draw u to 1 - 2u, so u = 0 gives +1 and u = 0.5 gives 0; each randomized
            // property adds its variance times this value.
            float var = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitTemp;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), so a particle born earlier in
            // the frame sits nearer the previous position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitTemp);
            Vector2D.Multiply(in emitTemp, delta, out emitTemp);
            Vector2D.Add(in emitterContext.Position, in emitTemp, out particle->EmitPosition);

            // The emitter function supplies the base offset; Prepare is called once per Update
            // before any emission.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitCoords);
            
#region Color Mask

            // Sample color variation coordinates...
            colorVariationCoords.X = random.NextFloat();
            // The same draw u serves twice: (u*2-1) jitters the offset by up to ±PositionVariance
            // (u = 0.75 with variance 8 adds +4), and u later picks the color mask column, so
            // position and mask color are correlated.
            emitCoords.X += (colorVariationCoords.X * 2.0f - 1.0f) * emitter.PositionVariance.X;

            // Shift emission coordinates to the zero-origin space.
            emitCoords.X += emitter.EmitterPosition.X - origin.X;

            colorVariationCoords.Y = random.NextFloat();
            emitCoords.Y += (colorVariationCoords.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;

            // Shift emission coordinates to the zero-origin space.
            emitCoords.Y += emitter.EmitterPosition.Y - origin.Y;

#endregion

            // Position is kept relative to EmitPosition; the 2x2 transform maps the emitter-space
            // offset into world orientation and scale.
            particle->Position.X = transform.A * emitCoords.X + transform.B * emitCoords.Y;
            particle->Position.Y = transform.C * emitCoords.X + transform.D * emitCoords.Y;

            // RenderPosition is what gets drawn and what child emitters follow; StepParticle
            // rebuilds it from EmitPosition + Position each step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees; the resulting unit direction is rotated by
            // the same transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var),
                out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Direction is a velocity: the transformed unit vector scaled by a randomized speed.
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            // The inherited context direction is added after speed scaling, so SpeedInheritance
            // alone sets how much of the parent's velocity carries over.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scaling by Width - 1 keeps the column inside the image; u = 0.5 with width 64 gives
            // (int)31.5 = 31.
            int intColorMaskCoordX = (int)(colorVariationCoords.X * (emitter.ColorMaskImageSize.Width - 1));
            int intColorMaskCoordY = (int)(colorVariationCoords.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as 32-bit ARGB pixels in row-major order, so the pixel index is x +
            // y * Width.
            uint* colorMaskPixel = (uint*)(IntPtr)emitter.ColorMaskImage;
            colorMaskPixel += intColorMaskCoordX + intColorMaskCoordY * emitter.ColorMaskImageSize.Width;
            Color colorMask;
            colorMask.Argb = *colorMaskPixel;
            ColorF colorMaskF;
            // Byte channels become 0..1 factors; 255 maps to 1.0 and 0 to 0.0.
            colorMaskF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskF.A = colorMask.A * (1.0f / 255.0f);

            var = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is keyframe 0 color times the mask, blended toward the context color by
            // ColorInheritance, then offset by variance. With own 0.8, context 0.4 and inheritance
            // 0.25, the blend is 0.8*0.75 + 0.4*0.25 = 0.7.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is stored so NextKeyFrame can apply it to later keyframe colors as
            // well.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            // Inherit emitter color...
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            // Variance is added after the blend, so inheritance does not scale it.
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;
            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            // Inherit emitter color...
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;
            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            // Inherit emitter color...
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            // Inherit emitter color...
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the color pattern without a mask: keyframe 0 size, blended toward the
            // context size by SizeInheritance, then varied.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            particle->RenderSizeX = particle->SizeX;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed get starting values here; NextKeyFrame may replace FrameSpeed
            // with a speed toward the next keyframe's frame.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;

        }

        /// <summary>
        /// Runs one frame for the layer in a fixed order: age and step live particles and sync
        /// their birth contexts, emit initial bursts, then emit over time. frameTime is in
        /// milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds; rcpTime turns leftover time into the delta fraction
            // InitParticle expects.
            float time = frameTime * 0.001f;
            float rcpTime = 1.0f / time;

            // Layer time feeds the physics context, where it drives turbulence evolution.
            layer.ElapsedTime += time;

            // Pinning keeps the pointer into ParticlesData valid while particles are read and
            // written in place.
            fixed (byte* ptr0 = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)ptr0;
                Layer birth = layer.BirthLayer;

                // One per-frame physics context on the stack holds elapsed time and scaled gravity
                // and wind for every StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // ParticlesCount is re-read each pass because removals shrink it inside the loop.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
                {
                    // True while the particle has not reached its target keyframe's start time;
                    // only then is it integrated this frame.
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, time))
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particleIndex], time);

                    else
                    {
                        // The target keyframe was reached; NextKeyFrame returns false when there
                        // is nowhere to go, which ends the particle.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            // The particle's birth-layer context at the same index is removed with
                            // it, since contexts are matched to particles by index.
                            birth.RemoveEmitter(particleIndex);

                            // Replace the current particle with the last one...
                            --layer.ParticlesCount;
                            // Swap-remove keeps the buffer dense; the moved particle has not been
                            // visited yet, so rechecking this index processes it once.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time that ProcessLifeTime will add again on recheck, so
                            // the particle is retested against its new target without double
                            // aging. After a loopback, 0 - time + time brings elapsed back to 0.
                            particles[particleIndex].ElapsedTime -= time;
                        }

                        // Recheck the current particle...
                        --particleIndex;
                        continue;
                    }

                    // Contexts that follow a particle carry PrevPosition from last frame, which
                    // lets child emission interpolate between old and new positions.
                    ref var emitterContext = ref birth.EmitterContexts[particleIndex];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position.X = particles[particleIndex].RenderPosition.X;
                    emitterContext.Position.Y = particles[particleIndex].RenderPosition.Y;
                    emitterContext.Direction = particles[particleIndex].Direction;
                    emitterContext.Color.R = particles[particleIndex].ColorR;
                    emitterContext.Color.G = particles[particleIndex].ColorG;
                    emitterContext.Color.B = particles[particleIndex].ColorB;
                    emitterContext.Color.A = particles[particleIndex].ColorA;
                    emitterContext.Size.X = particles[particleIndex].RenderSizeX;
                }

                // Called once before any InitParticle so the emitter function can prepare its
                // state for this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Unchecked cast turns a negative limit such as -1 into 4294967295, which is then
                // clamped to Capacity.
                uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Initial bursts: each context emits its pending EmitParticleCount at once, and
                // what the limit blocks stays pending for later frames.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; ++emitterIndex)
                {
                    ref var emitterContext = ref emitterContexts[emitterIndex];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Delta 0 places burst particles at the context's current position.
                        InitParticle(random, layer, ref emitterContext, origin, transform,
                            &particles[layer.ParticlesCount], 0);
                        // Sets deltas toward keyframe 1; the result is not checked, so a burst
                        // particle is always counted here.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets a paired birth-layer context at index
                        // ParticlesCount, matching the particle's slot.
                        ref var birthEmitterContext = ref birth.AddEmitter();
                        birthEmitterContext.Position.X = particles[layer.ParticlesCount].RenderPosition.X;
                        birthEmitterContext.Position.Y = particles[layer.ParticlesCount].RenderPosition.Y;
                        // PrevPosition equals Position at birth, so the first child emission has
                        // no interpolation span.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // The child starts with the birth layer's initial burst; a failed
                        // probability roll sets ElapsedTime to float.MinValue, which the timed
                        // loop skips.
                        birthEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability
                            ? 0.0f
                            : float.MinValue;

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the emission interval in seconds, compared against accumulated
                // time; zero or negative turns timed emission off.
                float interval = emitterEnvironment.EmissionRate;
                if (interval > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; ++emitterIndex)
                    {
                        ref var emitterContext = ref emitterContexts[emitterIndex];
                        // Context time advances even when emission is skipped below, so windows
                        // and Duration are measured from context birth.
                        float emitterElapsedTime = emitterContext.ElapsedTime += time;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                            continue;

                        // Duration -1 means no duration limit.
                        if (emitterEnvironment.Duration != -1.0f && emitterElapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The window is skipped when it spans the whole life (0 to 1); with
                        // LifeTime 2, start 0.25 and end 0.5, emission only happens while elapsed
                        // is between 0.5 and 1.0.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Carried time plus this frame's time: interval 0.01, time 0.016 and
                        // carried 0.006 give 0.022. That emits at 0.012 left (delta 0.75) and
                        // 0.002 left (delta 0.125), then stores 0.002.
                        float emitCount = emitterContext.EmitCount + time;
                        while (emitCount >= interval && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= interval;
                            // After subtraction, emitCount is how long ago in this frame the
                            // particle was born, used both as its position fraction and its age.
                            InitParticle(random, layer, ref emitterContext, origin, transform,
                                &particles[layer.ParticlesCount], emitCount * rcpTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var birthEmitterContext = ref birth.AddEmitter();
                                // PrevPosition is the spawn point before aging, so the child can
                                // interpolate across this particle's first partial step.
                                birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
                                    &particles[layer.ParticlesCount], emitCount);

                                birthEmitterContext.Position.X = particles[layer.ParticlesCount].RenderPosition.X;
                                birthEmitterContext.Position.Y = particles[layer.ParticlesCount].RenderPosition.Y;
                                birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                birthEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                                // The child accumulator starts at the leftover age minus the frame
                                // time; 0.002 - 0.016 gives -0.014.
                                birthEmitterContext.EmitCount = emitCount - time;
                                birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability
                                    ? 0.0f
                                    : float.MinValue;

                                // Next index...
                                ++layer.ParticlesCount;
                            }
                        }

                        // Only reached with a backlog when the particle limit stopped the loop;
                        // the modulo drops whole intervals, so 0.035 with interval 0.01 becomes
                        // 0.005 instead of a burst later.
                        if (emitCount >= interval)
                            emitCount %= interval;

                        // The remainder carries into the next frame so emission spacing stays even
                        // across frame boundaries.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }

        }

        /// <summary>
        /// Ages the particle and tests it against the start time of the keyframe at KeyFrameIndex,
        /// which after NextKeyFrame is the target keyframe. With LifeTime 2 and target start 0.5,
        /// it returns false once elapsed reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind once per frame so each StepParticle reads the scaled values from
        /// the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
            in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: linear keyframe deltas, then forces, then the
        /// render-only offsets. Blend and turbulence touch only RenderPosition and RenderSizeX,
        /// which are rebuilt from Position and SizeX each call, so those offsets do not accumulate.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, 
            Particle13877320* particle, float timeInSeconds)
        {
            // Deltas are per second, set by NextKeyFrame so values reach the target keyframe on
            // time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;

            // Radial and tangential acceleration...
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Radial acceleration points away from the emit point along Position; the zero
                // check avoids normalizing a zero vector.
                Vector2D.Normalize(particle->Position, out Vector2D normVec);
                // (y, -x) is the unit direction turned a quarter turn, along which tangential
                // acceleration acts.
                Vector2D normVecPerp = new Vector2D(normVec.Y, -normVec.X);

                normVec.X *= particle->RadialAccel;
                normVec.Y *= particle->RadialAccel;
                normVecPerp.X *= particle->TangentialAccel;
                normVecPerp.Y *= particle->TangentialAccel;

                accel.X = normVec.X + normVecPerp.X;
                accel.Y = normVec.Y + normVecPerp.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // Magnetic...
            Vector2D magneticCenter;
            // The magnetic pull grows with distance from the particle's absolute position
            // (EmitPosition + Position) to MagneticPoint, scaled by MagneticForce.
            magneticCenter.X = (physicsEnvironment.MagneticPoint.X -
                particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticCenter.Y = (physicsEnvironment.MagneticPoint.Y -
                particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(accel, magneticCenter, out accel);

            // Air resistance...
            Vector2D airResistance;
            // Air resistance opposes velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(accel, airResistance, out accel);

            // Velocity is updated before position, so the position step below uses the new
            // velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and does not change velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend...
            float blendFactor = particle->ElapsedTime / particle->LifeTime *
                physicsEnvironment.BlendAlphaMultiplier;
            // Mixes the render position toward BlendPosition by elapsed/LifeTime times
            // BlendAlphaMultiplier, so the pull grows with age.
            Vector2D.Mix(particle->RenderPosition,
                physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // Turbulence...
            int turbCoordX = (int)(particle->RenderPosition.X +
                physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbCoordY = (int)(particle->RenderPosition.Y +
                physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Turbulence samples at the absolute render position shifted by evolution times layer
            // time; mirroring negative coordinates keeps indices non-negative.
            turbCoordX = turbCoordX < 0 ? -turbCoordX : turbCoordX;
            turbCoordY = turbCoordY < 0 ? -turbCoordY : turbCoordY;

            // dx and dy count whole map tiles; subtracting them leaves the coordinate inside one
            // tile.
            int dx = turbCoordX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int dy = turbCoordY / physicsEnvironment.TurbulenceMapImageSize.Height;
            turbCoordX -= dx * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbCoordY -= dy * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored: x + (W - 1 - 2x) = W - 1 - x. With width 64 and coordinate
            // 70, dx = 1 and x = 6, which becomes 57.
            turbCoordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbCoordX << 1))
                * (dx & 1);
            turbCoordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbCoordY << 1))
                * (dy & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age,
            // capped at full strength.
            float turbFac = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbFac > 1.0f)
                turbFac = 1.0f;

            byte* turbMap = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbTemp;
            // The map is one byte per pixel; X reads row y and Y reads the vertically mirrored row
            // H - 1 - y of the same map.
            turbTemp.X = (turbMap + turbCoordX)[turbCoordY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbTemp.Y = (turbMap + turbCoordX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbCoordY)
                * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Bytes map to -1..1: 0 gives -1, 255 gives +1 and 128 gives about 0.004.
            Vector2D.Multiply(turbTemp, 2.0f / byte.MaxValue, out turbTemp);
            Vector2D.Subtract(turbTemp, 1.0f, out turbTemp);
            
            Vector2D turbOffset;
            // The offset is applied only to RenderPosition, so it displaces the drawn particle
            // without changing its motion.
            Vector2D.Multiply(turbTemp, physicsEnvironment.TurbulenceAffectPosition * turbFac, out turbOffset);
            Vector2D.Add(particle->RenderPosition, turbOffset, out particle->RenderPosition);

            float turbSizeMult = physicsEnvironment.TurbulenceAffectSize * turbFac;
            // Size turbulence reuses the X sample; the clamp keeps the drawn size from going
            // negative.
            particle->RenderSizeX += turbTemp.X * turbSizeMult;
            if (particle->RenderSizeX < 0.0f)
                particle->RenderSizeX = 0.0f;

        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second deltas that reach
        /// that keyframe's values at its start time. It returns false only when the particle is at
        /// the last keyframe and cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime;
                // otherwise the particle ends.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                // A loop restarts age from 0, so any time past the last keyframe is dropped.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The source keyframe's flags decide which properties animate during the coming
            // segment.
            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = keyframe.UpdateFlags;

            ++particle->KeyFrameIndex;

            float rcpTimeToNextKeyframe;
            float var;
            float temp;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // Seconds left until the target keyframe's start time. With LifeTime 2, target start
            // 0.5 and elapsed 0, this is 1/1.0.
            rcpTimeToNextKeyframe = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime -
                particle->ElapsedTime);
            // The delta closes the gap to the masked target plus variance. ColorR 0.2, target 1.0,
            // mask 1 and var 0 over 1 s give +0.8 per second.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                temp = nextKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (temp + nextKeyframe.ColorVariance.R * var - particle->ColorR)
                    * rcpTimeToNextKeyframe;
            }
            else
                particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float tempG = nextKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (tempG + nextKeyframe.ColorVariance.G * var - particle->ColorG)
                    * rcpTimeToNextKeyframe;
            }
            else
                particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float tempB = nextKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (tempB + nextKeyframe.ColorVariance.B * var - particle->ColorB)
                    * rcpTimeToNextKeyframe;
            }
            else
                particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float tempA = nextKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (tempA + nextKeyframe.ColorVariance.A * var - particle->ColorA)
                    * rcpTimeToNextKeyframe;
            }
            else
                particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * var - particle->SizeX)
                    * rcpTimeToNextKeyframe;
            }
            else
                particle->DeltaSizeX = 0;

            // This draw happens whether or not the Frame flag is set, so the number of random
            // draws per call stays fixed.
            var = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * var -
                    particle->Frame) * rcpTimeToNextKeyframe;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;

            return true;
        }

#endregion

    }
}
