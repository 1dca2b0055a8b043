    /*
     * Simulates one layer of a 2D particle system whose particles live as raw structs in the
     * layer's byte buffer. Update first ages every live particle: while it is short of its target
     * keyframe StepParticle integrates colour, size, rotation, frame and physics, and when it
     * reaches one NextKeyFrame sets new per-second rates or the particle is removed and hands its
     * state to a new emitter context in the death layer. Update then emits new particles from each
     * emitter context, first its pending burst count and then by emission rate, capped by the
     * particle limit. InitParticle seeds each new particle from the Emitter settings, keyframe 0
     * and the values the context passes on.
     */
    using System;
    using Evtero.Utils;

    namespace Evtero.Particles.Emotion
    {
        public class LayerUpdater1073202686 : LayerUpdater
        {
            /// <summary>
            /// Byte size of one particle struct; Update reinterprets ParticlesData as an array of
            /// this struct.
            /// </summary>
            public override unsafe int ParticleSize => sizeof(Particle16236616);
            
            /// <summary>
            /// Fills a fresh particle slot. delta is the fraction of the frame since the particle's
            /// birth: the spawn point is Position + (PrevPosition - Position) * delta, so 0 gives
            /// the current position and 1 the previous one. With 0.07 s left over in a 0.12 s
            /// frame, delta is about 0.583, placing the particle 58% of the way back toward
            /// PrevPosition.
            /// </summary>
            protected unsafe void InitParticle(
                XorshiftRandom random,
                Layer layer,
                ref EmitterContext emitterContext,
                in Vector2D origin,
                in Matrix2D transform,
                Particle16236616* particle,
                float delta)
            {
                Vector2D emitPos;

                float paramR, paramG;

                ref Emitter emitter = ref layer.Emitter;

                // When NextFloat returns a value between 0 and 1, t lies between -1 and 1, so each
                // "base + variance * t" below spreads evenly around the base.
                float t = 1 - (random.NextFloat() * 2);

                // For example, LifeTime 2 with variance 0.5 gives a lifetime between 1.5 and 2.5
                // seconds.
                particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * t);
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;

                Vector2D emitterPositionOffset;
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPositionOffset);
                Vector2D.Multiply(in emitterPositionOffset, delta, out emitterPositionOffset);

                // EmitPosition is the particle's fixed anchor. Position, set below, is its offset
                // from that anchor, and StepParticle integrates only that offset.
                Vector2D.Add(in emitterContext.Position, in emitterPositionOffset, out particle->EmitPosition);

                // The emitter function supplies a shape-dependent offset, which the variance and
                // emitter position below then adjust.
                layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPos);

                // paramR and paramG are kept after their use in the position variance, because
                // they also pick the colour-mask pixel further down.
                paramR = random.NextFloat();

                emitPos.X += ((paramR * 2) - 1) * emitter.PositionVariance.X;
                // The emitter's own position is made relative to origin before the transform is
                // applied.
                emitPos.X += emitter.EmitterPosition.X - origin.X;

                paramG = random.NextFloat();

                emitPos.Y += ((paramG * 2) - 1) * emitter.PositionVariance.Y;
                emitPos.Y += emitter.EmitterPosition.Y - origin.Y;

                // Only the 2x2 linear part of the transform (A, B, C, D) is applied to the offset;
                // translation enters only through EmitPosition.
                particle->Position.X = (transform.A * emitPos.X) + (transform.B * emitPos.Y);
                particle->Position.Y = (transform.C * emitPos.X) + (transform.D * emitPos.Y);

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                t = 1 - (random.NextFloat() * 2);

                float angleCos, angleSin;

                // Angle and AngleVariance are in degrees and are converted to radians before the
                // cosine and sine are taken.
                MathHelper.CosSin(
                    MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * t)),
                    out angleCos, out angleSin);

                // The direction goes through the same linear transform as the position offset, so
                // the emission angle turns and scales with the layer transform.
                particle->Direction.X = (transform.A * angleCos) + (transform.B * angleSin);
                particle->Direction.Y = (transform.C * angleCos) + (transform.D * angleSin);

                t = 1 - (random.NextFloat() * 2);

                float speed = emitter.Speed + (emitter.SpeedVariance * t);

                // From here on Direction holds a velocity, not a unit vector; StepParticle adds it
                // to Position each second.
                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;

                t = 1 - (random.NextFloat() * 2);

                particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * t);

                t = 1 - (random.NextFloat() * 2);

                particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * t);

                // Adds a share of the context's velocity. For death-layer contexts that velocity
                // is the dying particle's Direction.
                particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

                // The mask pixel matches where the particle landed inside the position-variance
                // box. For example, a 64-pixel-wide mask with paramR 0.5 gives x = (int)(0.5 * 63)
                // = 31.
                int x = (int)(paramR * (emitter.ColorMaskImageSize.Width - 1));
                int y = (int)(paramG * (emitter.ColorMaskImageSize.Height - 1));

                unsafe
                {
                    uint* imageData = (uint*)emitter.ColorMaskImage;

                    // Row-major indexing: the pixel sits at x + y * Width in a buffer of 32-bit
                    // ARGB values.
                    imageData += x + (y * emitter.ColorMaskImageSize.Width);

                    Color color;

                    color.Argb = *imageData;

                    ColorF colorMask;

                    // Converts each 8-bit channel to the 0..1 range, so 255 becomes 1.0.
                    colorMask.R = color.R * (1.0f / 255.0f);
                    colorMask.G = color.G * (1.0f / 255.0f);
                    colorMask.B = color.B * (1.0f / 255.0f);
                    colorMask.A = color.A * (1.0f / 255.0f);

                    t = 1 - (random.NextFloat() * 2);

                    // Each channel is keyframe colour × mask, then blended with the context colour
                    // by ColorInheritance, then varied. For example, keyframe 1, mask 0.5,
                    // inheritance 0.25 and context 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before
                    // variance.
                    particle->ColorR = layer.KeyFrames[0].Color.R;
                    // The mask is stored per particle so that NextKeyFrame can apply it to every
                    // later target colour.
                    particle->ColorMaskR = colorMask.R;
                    particle->ColorR *= colorMask.R;
                    particle->ColorR =
                        (particle->ColorR * (1 - emitter.ColorInheritance)) +
                        (emitterContext.Color.R * emitter.ColorInheritance);
                    particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

                    t = 1 - (random.NextFloat() * 2);

                    particle->ColorG = layer.KeyFrames[0].Color.G;
                    particle->ColorMaskG = colorMask.G;
                    particle->ColorG *= colorMask.G;
                    particle->ColorG =
                        (particle->ColorG * (1 - emitter.ColorInheritance)) +
                        (emitterContext.Color.G * emitter.ColorInheritance);
                    particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

                    t = 1 - (random.NextFloat() * 2);

                    particle->ColorB = layer.KeyFrames[0].Color.B;
                    particle->ColorMaskB = colorMask.B;
                    particle->ColorB *= colorMask.B;
                    particle->ColorB =
                        (particle->ColorB * (1 - emitter.ColorInheritance)) +
                        (emitterContext.Color.B * emitter.ColorInheritance);
                    particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

                    t = 1 - (random.NextFloat() * 2);

                    particle->ColorA = layer.KeyFrames[0].Color.A;
                    particle->ColorMaskA = colorMask.A;
                    particle->ColorA *= colorMask.A;
                    particle->ColorA =
                        (particle->ColorA * (1 - emitter.ColorInheritance)) +
                        (emitterContext.Color.A * emitter.ColorInheritance);
                    particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;
                }

                t = 1 - (random.NextFloat() * 2);

                // Size uses the same inheritance blend as colour, without a mask.
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX =
                    (particle->SizeX * (1 - emitter.SizeInheritance)) +
                    (emitterContext.Size.X * emitter.SizeInheritance);
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
                // RenderSize starts equal to Size. StepParticle resets it from Size each step
                // before adding turbulence, so turbulence never builds up in Size.
                particle->RenderSizeX = particle->SizeX;

                t = 1 - (random.NextFloat() * 2);

                particle->SizeY = layer.KeyFrames[0].Size.Y;
                particle->SizeY =
                    (particle->SizeY * (1 - emitter.SizeInheritance)) +
                    (emitterContext.Size.Y * emitter.SizeInheritance);
                particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * t;
                particle->RenderSizeY = particle->SizeY;

                t = 1 - (random.NextFloat() * 2);

                particle->Rotate = layer.KeyFrames[0].Rotate + (layer.KeyFrames[0].RotateVariance * t);

                t = 1 - (random.NextFloat() * 2);

                particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * t);

                t = 1 - (random.NextFloat() * 2);

                // The initial frame speed comes from the emitter. NextKeyFrame overwrites it
                // either with a rate that reaches the next keyframe's frame or with a fresh
                // emitter roll.
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * t);
            }

            /// <summary>
            /// Advances the layer by frameTime in milliseconds, in two phases: aging and removing
            /// existing particles, then emitting new ones into the free slots at the end of the
            /// buffer.
            /// </summary>
            public override unsafe void Update(
                Layer layer,
                XorshiftRandom random,
                in Vector2D origin,
                in Matrix2D transform,
                in Vector2D scale,
                float frameTime)
            {
                // For example, 16 ms becomes 0.016 s.
                float deltaInSeconds = frameTime * 0.001f;
                // Turns the time left over at each rate-based emission into the 0..1 fraction
                // InitParticle expects.
                float deltaInverted = 1.0f / deltaInSeconds;

                // The layer clock is copied into the physics context below and drives the drift of
                // the turbulence map.
                layer.ElapsedTime += deltaInSeconds;

                fixed (byte* particlesBytePtr = layer.ParticlesData)
                {
                    Particle16236616* particlesPtr = (Particle16236616*)particlesBytePtr;
                    
                    Layer deathLayer = layer.DeathLayer;
                    
                    // One physics context is built per Update and shared by every StepParticle
                    // call in this pass.
                    PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

                    physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                    TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                    // j is stepped back after each keyframe event, so the same slot is checked
                    // again, either with the particle swapped in from the end or with the current
                    // particle at its new keyframe.
                    for (int j = 0; j < layer.ParticlesCount; j++)
                    {
                        // True while the particle has not reached the start time of the keyframe
                        // it is heading for.
                        if (ProcessLifeTime(particlesPtr + j, layer.KeyFrames, deltaInSeconds))
                        {
                            StepParticle(
                                layer.PhysicsEnvironment,
                                physicsEnvironmentContext,
                                particlesPtr + j,
                                deltaInSeconds);
                        }
                        else
                        {
                            // False means the particle finished its last keyframe and does not
                            // loop, so it dies here.
                            if (!NextKeyFrame(
                                random,
                                layer.Emitter,
                                layer.KeyFrames,
                                particlesPtr + j))
                            {
                                // The death layer gets a new emitter context that starts from the
                                // dying particle's rendered position, velocity, colour and size.
                                ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                                emitterContext.Position = particlesPtr[j].RenderPosition;
                                // Setting PrevPosition equal to Position makes InitParticle's
                                // interpolation place every child at this same point.
                                emitterContext.PrevPosition = emitterContext.Position;
                                emitterContext.Direction = particlesPtr[j].Direction;

                                emitterContext.Color.R = particlesPtr[j].ColorR;
                                emitterContext.Color.G = particlesPtr[j].ColorG;
                                emitterContext.Color.B = particlesPtr[j].ColorB;
                                emitterContext.Color.A = particlesPtr[j].ColorA;

                                emitterContext.Size.X = particlesPtr[j].RenderSizeX;
                                emitterContext.Size.Y = particlesPtr[j].RenderSizeY;

                                // Children are emitted as a burst of InitialParticleCount by the
                                // death layer's own Update.
                                emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                                emitterContext.EmitCount = 0;

                                emitterContext.LifeTime = particlesPtr[j].LifeTime;
                                // A roll at or below EmitProbability starts the context's clock at
                                // 0. Otherwise the clock starts at float.MinValue, which adding
                                // frame times cannot bring back up to 0.
                                emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ?
                                    0 :
                                    float.MinValue;

                                // Removal swaps the last live particle into slot j, so particle
                                // order is not kept. When j is the last slot, it is copied onto
                                // itself.
                                layer.ParticlesCount--;

                                particlesPtr[j] = particlesPtr[layer.ParticlesCount];
                            }
                            else
                            {
                                // Removes this frame's time again, because the repeated check
                                // through ProcessLifeTime will add deltaInSeconds once more
                                // against the new target keyframe.
                                particlesPtr[j].ElapsedTime -= deltaInSeconds;
                            }

                            --j;
                        }
                    }

                    // The emitter function is prepared once per Update, before any InitParticle
                    // call uses it to emit.
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                    EmitterContext[] emitterContexts = layer.EmitterContexts;

                    // A negative limit wraps to a large uint here and is then capped by Capacity,
                    // so the count never exceeds the buffer's capacity.
                    uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                    particleLimit = particleLimit > layer.Capacity ? layer.Capacity : (uint)particleLimit;

                    // Burst phase: each context drains its pending EmitParticleCount. Whatever the
                    // limit blocks stays pending for the next Update.
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                        {
                            // delta 0 places burst particles at the context's current position.
                            InitParticle(
                                random,
                                layer,
                                ref emitterContext,
                                origin,
                                transform,
                                particlesPtr + layer.ParticlesCount,
                                0);

                            // Sets the rates toward keyframe 1. Its result is not checked here.
                            NextKeyFrame(
                                random,
                                layer.Emitter,
                                layer.KeyFrames,
                                particlesPtr + layer.ParticlesCount);

                            layer.ParticlesCount++;
                            emitterContext.EmitParticleCount--;
                        }
                    }

                    ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                    // EmissionRate is the time in seconds between particles: the accumulator below
                    // emits one particle each time it gains that much time.
                    float emitRate = emitterEnvironment.EmissionRate;

                    if (emitRate > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];

                            // Each context has its own clock, which the duration and emit-window
                            // checks below test.
                            emitterContext.ElapsedTime += deltaInSeconds;
                            // A context that failed its probability roll never emits over time.
                            if (emitterContext.ElapsedTime < 0)
                            {
                                continue;
                            }

                            // A Duration of -1 means the context emits for as long as it exists.
                            if (emitterEnvironment.Duration != -1 &&
                                emitterContext.ElapsedTime > emitterEnvironment.Duration)
                            {
                                continue;
                            }

                            // The window is a fraction of the context's LifeTime and is tested
                            // only when it differs from the full span 0..1.
                            if ((emitterEnvironment.StartEmitTimePercent != 0 ||
                                emitterEnvironment.EndEmitTimePercent != 1))
                            {
                                var emitTimeElapsed =
                                    emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;

                                var emitTimeLeft =
                                    emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitTimeElapsed ||
                                    emitterContext.ElapsedTime > emitTimeLeft)
                                {
                                    continue;
                                }
                            }
                            
                            // For example, EmitCount 0.05 plus delta 0.12 gives 0.17. With a rate
                            // of 0.1, one particle is emitted and 0.07 carries over.
                            float emitCount = emitterContext.EmitCount + deltaInSeconds;

                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;

                                // The fraction of the frame since this particle's emission time,
                                // for interpolating its spawn point.
                                InitParticle(
                                    random,
                                    layer,
                                    ref emitterContext,
                                    origin,
                                    transform,
                                    particlesPtr + layer.ParticlesCount,
                                    emitCount * deltaInverted);

                                NextKeyFrame(
                                    random,
                                    layer.Emitter,
                                    layer.KeyFrames,
                                    particlesPtr + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particlesPtr + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPtr + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particlesPtr + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The particle is stepped only by the time since its emission
                                    // time, so particles emitted within one frame start staggered.
                                    StepParticle(
                                        layer.PhysicsEnvironment,
                                        physicsEnvironmentContext,
                                        particlesPtr + layer.ParticlesCount,
                                        emitCount);

                                    // The slot is counted only when the particle survives, so a
                                    // dropped one is overwritten by the next emission.
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stopped the loop early, whole missed
                            // intervals are dropped so emission does not burst once space frees
                            // up.
                            if (emitCount >= emitRate)
                            {
                                emitCount %= emitRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }

            /// <summary>
            /// Adds time to the particle's clock and tests it against the keyframe it is heading
            /// for, which is KeyFrameIndex after NextKeyFrame. For example, a StartTimePercent of
            /// 0.5 with LifeTime 2 returns true while ElapsedTime is under 1.
            /// </summary>
            protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
            {
                particle->ElapsedTime += timeInSeconds;

                return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
            }

            /// <summary>
            /// Scales gravity and wind by scale once per Update, so every particle in the pass uses
            /// the same scaled values.
            /// </summary>
            protected unsafe void TransformPhysicsParameters(
                in PhysicsEnvironment environment,
                in Vector2D scale,
                PhysicsEnvironmentContext* context)
            {
                Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
                Vector2D.Multiply(scale, environment.Wind, out context->Wind);
            }

            /// <summary>
            /// Integrates one particle over timeInSeconds. Keyframe rates and physics update the
            /// base state, and RenderPosition and RenderSize are rebuilt from it before blend and
            /// turbulence offsets are added.
            /// </summary>
            protected unsafe void StepParticle(
                in PhysicsEnvironment physicsEnvironment,
                PhysicsEnvironmentContext* context,
                Particle16236616* particle,
                float timeInSeconds)
            {
                // These rates come from NextKeyFrame and are timed to reach the next keyframe's
                // values when its start time arrives.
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

                Vector2D acceleration = Vector2D.Zero;

                // Radial and tangential acceleration act along and across the offset from
                // EmitPosition. They are skipped at the anchor itself, where the offset has no
                // direction to normalise.
                if (particle->Position.X != 0 || particle->Position.Y != 0)
                {
                    Vector2D.Normalize(particle->Position, out Vector2D normalized);

                    // (y, -x) is perpendicular to the radial direction.
                    Vector2D tangent = new Vector2D(normalized.Y, -normalized.X);

                    normalized.X *= particle->RadialAccel;
                    normalized.Y *= particle->RadialAccel;

                    tangent.X *= particle->TangentialAccel;
                    tangent.Y *= particle->TangentialAccel;

                    acceleration.X = normalized.X + tangent.X;
                    acceleration.Y = normalized.Y + tangent.Y;
                }

                acceleration.X += context->Gravity.X;
                acceleration.Y += context->Gravity.Y;

                Vector2D tmpPhysicsAccel;

                // Magnetic pull grows with the distance from the particle's absolute position to
                // MagneticPoint, like a spring.
                tmpPhysicsAccel.X =
                    (physicsEnvironment.MagneticPoint.X -
                    particle->EmitPosition.X -
                    particle->Position.X) *
                    physicsEnvironment.MagneticForce;

                tmpPhysicsAccel.Y =
                    (physicsEnvironment.MagneticPoint.Y -
                    particle->EmitPosition.Y -
                    particle->Position.Y) *
                    physicsEnvironment.MagneticForce;

                Vector2D.Add(acceleration, tmpPhysicsAccel, out acceleration);

                // Air resistance opposes the current velocity in proportion to its size.
                tmpPhysicsAccel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                tmpPhysicsAccel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

                Vector2D.Add(acceleration, tmpPhysicsAccel, out acceleration);

                // Velocity is updated first, so the position step below uses the new velocity.
                particle->Direction.X += acceleration.X * timeInSeconds;
                particle->Direction.Y += acceleration.Y * timeInSeconds;

                particle->Position.X += particle->Direction.X * timeInSeconds;
                particle->Position.Y += particle->Direction.Y * timeInSeconds;

                // Wind moves the position directly and never enters the velocity, so it is not
                // slowed by air resistance.
                particle->Position.X += context->Wind.X * timeInSeconds;
                particle->Position.Y += context->Wind.Y * timeInSeconds;

                // Rebuilt from the anchor every step, so the blend and turbulence offsets below
                // never build up over frames.
                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                // The blend weight grows with the share of the lifetime used. For example, at half
                // the lifetime with a multiplier of 0.5, the weight passed to Mix is 0.25.
                float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

                Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

                // The sample point drifts across the map over the layer's elapsed time by
                // TurbulenceEvolution.
                int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

                // Negative coordinates are made positive, which mirrors the map about zero.
                x = x < 0 ? -x : x;
                y = y < 0 ? -y : y;

                // repeatX and repeatY count how many whole map widths and heights the coordinate
                // spans.
                int repeatX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
                int repeatY = y / physicsEnvironment.TurbulenceMapImageSize.Height;

                int fetchX = x - (repeatX * physicsEnvironment.TurbulenceMapImageSize.Width);
                int fetchY = y - (repeatY * physicsEnvironment.TurbulenceMapImageSize.Height);

                // Odd tiles are mirrored: with a width of 64, x = 70 gives tile 1 and fetch 6,
                // which becomes 6 + (63 - 12) = 57, that is 63 - 6, so adjacent tiles meet without
                // a seam.
                fetchX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (fetchX << 1)) * (repeatX & 0x01);
                fetchY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (fetchY << 1)) * (repeatY & 0x01);

                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
                // life and then stays at full strength.
                float turbulenceBlend = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

                if (turbulenceBlend > 1)
                {
                    turbulenceBlend = 1;
                }

                // The turbulence map is read as one byte per pixel.
                byte* pixels = (byte*)physicsEnvironment.TurbulenceMapImage;

                Vector2D tmp;

                tmp.X = *(pixels + fetchX +
                    (fetchY * physicsEnvironment.TurbulenceMapImageSize.Width));

                // The Y component comes from the vertically mirrored row, so X and Y come from two
                // different pixels of the same map.
                tmp.Y = *(pixels + fetchX +
                    ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - fetchY) *
                    physicsEnvironment.TurbulenceMapImageSize.Width));

                // Maps bytes to about -1..1: 0 gives -1 and 255 gives 1.
                Vector2D.Multiply(tmp, 2.0f / 255.0f, out tmp);
                Vector2D.Subtract(tmp, 1.0f, out tmp);

                Vector2D.Multiply(
                    tmp,
                    physicsEnvironment.TurbulenceAffectPosition * turbulenceBlend,
                    out Vector2D tmpPos);

                // Turbulence moves only the rendered position, not Position.
                Vector2D.Add(particle->RenderPosition, tmpPos, out particle->RenderPosition);

                float sizeBlend = physicsEnvironment.TurbulenceAffectSize * turbulenceBlend;

                particle->RenderSizeX += tmp.X * sizeBlend;
                // Turbulence can shrink the rendered size, so it is clamped at 0.
                if (particle->RenderSizeX < 0)
                {
                    particle->RenderSizeX = 0;
                }

                particle->RenderSizeY += tmp.Y * sizeBlend;
                if (particle->RenderSizeY < 0)
                {
                    particle->RenderSizeY = 0;
                }
            }

            /// <summary>
            /// Moves the particle to its next target keyframe and sets the per-second rates that
            /// carry it there. Properties whose flag is clear in the keyframe being left get a zero
            /// rate and hold their value.
            /// </summary>
            protected unsafe bool NextKeyFrame(
                XorshiftRandom random,
                in Emitter emitter,
                KeyFrame2[] keyframes,
                Particle16236616* particle)
            {
                // At the last keyframe, the particle either ends (false) or restarts from keyframe
                // 0 with its clock reset when Loopback is set. A single keyframe, or no lifetime,
                // ends it even with Loopback set, since there is no next keyframe.
                if (particle->KeyFrameIndex >= keyframes.Length - 1)
                {
                    if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    {
                        return false;
                    }

                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }

                // The flags come from the keyframe being left, and the targets come from the one
                // that follows it.
                ref KeyFrame2 curr = ref keyframes[particle->KeyFrameIndex];

                ParticlesFlags flags = curr.UpdateFlags;

                // From here on KeyFrameIndex names the target keyframe that ProcessLifeTime checks
                // against.
                particle->KeyFrameIndex++;

                float timeDiff, t;

                ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

                timeDiff = (next.StartTimePercent * particle->LifeTime) - particle->ElapsedTime;

                // The inverse of the time left, so each rate is (target - current) / time left.
                // For example, colour 0.2 heading to 0.8 with 0.5 s left gives 1.2 per second.
                timeDiff = 1 / timeDiff;

                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    // The particle's stored colour mask scales every target colour, as it did the
                    // starting colour.
                    var r = next.Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = ((r + next.ColorVariance.R * t) - particle->ColorR) * timeDiff;
                }
                else
                {
                    particle->DeltaColorR = 0;
                }

                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    var g = next.Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = ((g + next.ColorVariance.G * t) - particle->ColorG) * timeDiff;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }

                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    var b = next.Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = ((b + next.ColorVariance.B * t) - particle->ColorB) * timeDiff;
                }
                else
                {
                    particle->DeltaColorB = 0;
                }

                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    var a = next.Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = ((a + next.ColorVariance.A * t) - particle->ColorA) * timeDiff;
                }
                else
                {
                    particle->DeltaColorA = 0;
                }

                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    particle->DeltaSizeX = ((next.Size.X + next.SizeVariance.X * t) - particle->SizeX) * timeDiff;
                }
                else
                {
                    particle->DeltaSizeX = 0;
                }

                if ((flags & ParticlesFlags.SizeY) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    particle->DeltaSizeY = ((next.Size.Y + next.SizeVariance.Y * t) - particle->SizeY) * timeDiff;

                }
                else
                {
                    particle->DeltaSizeY = 0;
                }

                if ((flags & ParticlesFlags.Rotate) != 0)
                {
                    t = 1 - (random.NextFloat() * 2);

                    particle->DeltaRotate = ((next.Rotate + next.RotateVariance * t) - particle->Rotate) * timeDiff;
                }
                else
                {
                    particle->DeltaRotate = 0;
                }

                // This roll is taken whatever the Frame flag says, so it always uses up one random
                // value.
                t = 1 - (random.NextFloat() * 2);

                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    // With the flag set, FrameSpeed becomes the rate that reaches the target
                    // frame.
                    particle->FrameSpeed = ((next.Frame + next.FrameVariance * t) - particle->Frame) * timeDiff;
                }
                else
                {
                    // Without the flag, FrameSpeed is rolled again from the emitter using the same
                    // t.
                    particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * t);
                }

                return true;
            }
        }
    }
