/*
 * Advances one particle layer by one frame: it ages, animates and moves the live particles, then
 * spawns new ones from the layer's emitter contexts. Update is the entry point. For each live
 * particle it calls ProcessLifeTime and StepParticle, and when a keyframe start is crossed it
 * calls NextKeyFrame, which either sets per-second rates toward the next keyframe or ends the
 * particle. Live particles are packed Particle16236616 records in layer.ParticlesData, and each
 * has a context in layer.BirthLayer that is added, refreshed and removed along with it. New
 * particles are built by InitParticle followed by NextKeyFrame. All random values come from one
 * shared XorshiftRandom, so the order of draws decides the output.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2146944509 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// this struct, so the buffer must be laid out in steps of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle16236616); }
        }

        /// <summary>
        /// Sets every starting field of a new particle from the emitter's base values plus random
        /// variance and from the context that emits it, but not the per-second deltas, which the
        /// caller gets from NextKeyFrame right after. delta pulls the spawn point from the
        /// context's Position back toward PrevPosition: 0.25 places it a quarter of the way, so
        /// particles emitted during a frame spread along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            float random__;

            ref Emitter emitter = ref layer.Emitter;

            #region LifeTime
            // A draw r becomes 1 - 2r, so r = 0.25 gives 0.5, and LifeTime 2 with variance 1 gives
            // 2.5; every "base + variance * random__" below follows this pattern.
            random__ = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random__;
            // Index 0 and zero elapsed time are the state NextKeyFrame expects, so its first call
            // computes rates toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            #endregion

            #region Position
            Vector2D epp = Vector2D.Zero;
            // epp = (PrevPosition - Position) * delta; with delta 0 the particle starts exactly at
            // the context's current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out epp);
            Vector2D.Multiply(in epp, delta, out epp);

            Vector2D.Add(in emitterContext.Position, in epp, out particle->EmitPosition);
            // The emitter shape supplies a local offset; Update calls Prepare on this function
            // before any InitParticle call in a frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position__);
            // random_Y holds the X jitter draw and random__2 the Y jitter draw; the Color region
            // reuses both to pick the mask pixel, so mask colour matches the spot inside the
            // jitter area.
            float random_Y = random.NextFloat();

            random__ = random_Y;
            float random__1 = random__;
            position__.X += (random__1 * 2f - 1f) * emitter.PositionVariance.X;
            // EmitterPosition is taken relative to origin before the transform, so the matrix
            // rotates and scales offsets about origin.
            position__.X += emitter.EmitterPosition.X - origin.X;
            random__ = random.NextFloat();
            float random__2 = random__;
            position__.Y += (random__2 * 2f - 1f) * emitter.PositionVariance.Y;
            position__.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part A, B, C, D is applied, with no translation term, so Position stays
            // an offset from EmitPosition and RenderPosition is their sum.
            particle->Position.X = transform.A * position__.X + transform.B * position__.Y;
            particle->Position.Y = transform.C * position__.X + transform.D * position__.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            #endregion

            #region Direction
            random__ = 1f - random.NextFloat() * 2f;
            // The angle is in degrees and goes through ToRadians before CosSin turns it into a
            // unit direction.
            float epc_angle = emitter.Angle + emitter.AngleVariance * random__;
            MathHelper.CosSin(MathHelper.ToRadians(epc_angle), out float direction__X, out float direction__Y);

            // The direction is rotated by the same matrix as the position and then scaled by the
            // rolled speed, so Direction holds a velocity, not a unit vector.
            particle->Direction.X = transform.A * direction__X + transform.B * direction__Y;
            particle->Direction.Y = transform.C * direction__X + transform.D * direction__Y;

            random__ = 1f - random.NextFloat() * 2f;
            float epc_speed = emitter.Speed + emitter.SpeedVariance * random__;
            particle->Direction.X *= epc_speed;
            particle->Direction.Y *= epc_speed;

            random__ = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random__;
            random__ = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random__;

            // The parent context's Direction is added after speed scaling: SpeedInheritance 0
            // ignores the parent's motion and 1 adds all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            #endregion

            #region Color
            // The pixel sits at the same fraction across the mask as the jitter draw: random_Y 0.5
            // with Width 11 gives x = 5; using Width - 1 keeps x inside the row for draws below 1.
            int x = (int)(random_Y * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(random__2 * (emitter.ColorMaskImageSize.Height - 1));

            uint* _colorMaskImage = (uint*)emitter.ColorMaskImage;
            // Pixels are 32-bit and row-major, so the pixel at (x, y) is at offset x + y * Width.
            _colorMaskImage += x + y * emitter.ColorMaskImageSize.Width;
            Color colorMask; colorMask.Argb = *_colorMaskImage;
            ColorF colorMaskF;
            // Each byte is scaled to 0..1, so 255 keeps a channel and 0 clears it.
            colorMaskF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskF.A = colorMask.A * (1.0f / 255.0f);

            random__ = 1f - random.NextFloat() * 2f;
            // Each channel is keyframe 0 colour times mask, blended with the parent's colour by
            // ColorInheritance, plus variance: colour 1, mask 0.5, inheritance 0.25 and parent 0
            // give 0.375 before variance. The mask is stored so NextKeyFrame can scale later
            // keyframe colours the same way.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random__;

            random__ = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random__;

            random__ = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random__;

            random__ = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random__;
            #endregion

            #region Size
            random__ = 1f - random.NextFloat() * 2f;
            // Size uses the same inheritance blend as colour but no mask. RenderSize starts equal
            // to Size because StepParticle adds turbulence only to the render copy.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random__;
            particle->RenderSizeX = particle->SizeX;

            random__ = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random__;
            particle->RenderSizeY = particle->SizeY;
            #endregion

            #region Rotate
            random__ = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate +
                layer.KeyFrames[0].RotateVariance * random__;
            #endregion

            #region Frame
            random__ = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame +
                layer.KeyFrames[0].FrameVariance * random__;

            random__ = 1f - random.NextFloat() * 2f;
            // Both call sites in Update run NextKeyFrame right after this, and it always
            // overwrites FrameSpeed, so this value is replaced there.
            particle->FrameSpeed = emitter.FrameSpeed +
                emitter.FrameSpeedVariance * random__;
            #endregion
        }

        /// <summary>
        /// frameTime is in milliseconds. The frame runs in three phases in this order: step or
        /// retire live particles, emit each context's pending initial count, then emit by rate. New
        /// particles never exceed the smaller of ParticleLimit and Capacity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            #region Step (in seconds)
            float deltaInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into the 0..1 fraction of the frame that
            // InitParticle takes as delta.
            float reverseDeltaInSeconds = 1.0f / deltaInSeconds;
            layer.ElapsedTime += deltaInSeconds;
            #endregion

            // Pinning keeps the raw particle pointers valid for the whole update; none of them may
            // be kept after this block.
            fixed (byte* _particlesData = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)_particlesData;

                // Particle i and context i of birthLayer describe the same particle. Every add and
                // removal below keeps that pairing.
                Layer birthLayer = layer.BirthLayer;

                // Gravity and wind are scaled once per frame into this single stack context, which
                // every StepParticle call in this frame reads.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame's time before testing, so a particle that
                    // crosses a keyframe boundary has it taken back below; NextKeyFrame runs and
                    // the retry of the same index adds it once and steps by the full frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSeconds))
                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, deltaInSeconds);
                    else
                    {
                        // A false return means the particle's life is over. RemoveEmitter gets the
                        // same index, and the last particle is copied into slot i so the array
                        // stays packed. The i-- below then visits the moved particle.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            birthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Only the frame time added by the failed ProcessLifeTime is taken
                            // back. The deltas NextKeyFrame just set remain.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }
                        // Also reached when the particle only moved to its next keyframe; it is
                        // processed again so the frame time is checked against the new
                        // keyframe's start before it steps.
                        i--;
                        continue;
                    }
                    // After a step, the paired context follows the particle. The old Position
                    // moves into PrevPosition so the birth layer can interpolate emissions between
                    // the two.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Called once per frame before any InitParticle, since InitParticle calls Emit on
                // this function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                #region Init particles
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of the environment limit and Capacity, so ParticlesCount
                // never passes Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // Initial bursts: each context spends its EmitParticleCount one particle at a time
                // with delta 0. Whatever the limit blocks stays in the count for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform,
                            particles + layer.ParticlesCount, 0);
                        // Sets the particle's rates toward keyframe 1. The return value is not
                        // checked on this path.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // Each new particle gets its own context in birthLayer, seeded with its
                        // state. PrevPosition equals Position, so its first emission has no
                        // interpolation offset.
                        ref EmitterContext emitterContextB = ref birthLayer.AddEmitter();
                        emitterContextB.Position = particles[layer.ParticlesCount].RenderPosition; emitterContextB.PrevPosition = emitterContextB.Position;
                        emitterContextB.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContextB.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContextB.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContextB.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContextB.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContextB.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContextB.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        emitterContextB.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContextB.EmitCount = 0f;
                        emitterContextB.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // Emission probability is rolled once per context. On a failed roll, for
                        // example a draw of 0.7 against 0.5, ElapsedTime is float.MinValue, which
                        // stays negative after any frame time is added.
                        emitterContextB.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }
                #endregion

                #region Emission
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is seconds per particle, not particles per second. With rate 0.02
                // and 0.06 seconds accumulated, the loop emits three particles and leaves about 0.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Each context keeps its own clock, advanced here before the duration and
                        // window checks.
                        float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        // Duration -1 means the context emits for as long as it lives.
                        if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                            continue;

                        // The window is a fraction of the context's LifeTime: 0.2 to 0.8 with
                        // LifeTime 5 allows emission only between 1 and 4 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float adjustPercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float adjustPercentEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < adjustPercent ||
                                emitterContext.ElapsedTime > adjustPercentEnd)
                                continue;
                        }

                        float emitCount = emitterContext.EmitCount + deltaInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After the subtraction, emitCount is the time left in the frame after
                            // this particle's emission moment, which is its age. With a 0.05 frame
                            // and 0.04 left, delta is 0.8, so the particle spawns 80% of the way
                            // back toward PrevPosition and is aged 0.04.
                            emitCount -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform,
                                particles + layer.ParticlesCount, emitCount * (reverseDeltaInSeconds));
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by the leftover time. If that passes
                            // a keyframe, it moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // A context is added only for a kept particle, so the
                                // particle-to-context pairing holds.
                                ref EmitterContext emitterContextB = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the partial step and Position after
                                // it, so the new context spans the particle's own motion in this
                                // frame.
                                emitterContextB.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                emitterContextB.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterContextB.Direction = particles[layer.ParticlesCount].Direction;
                                emitterContextB.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterContextB.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterContextB.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterContextB.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterContextB.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                emitterContextB.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                emitterContextB.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts at the particle's age minus a full frame: age 0.01 in a
                                // 0.05 frame gives -0.04.
                                emitterContextB.EmitCount = emitCount - deltaInSeconds;
                                emitterContextB.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterContextB.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }
                        // This branch is reached only when the limit stopped emission. The surplus
                        // is cut to under one interval, so rate 0.02 with 0.07 left keeps 0.01 and
                        // no backlog builds up while the buffer is full.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Adds the time, then reports whether the particle is still before the start of the
        /// keyframe it is heading to; KeyFrameIndex already points at that target. StartTimePercent
        /// is a fraction of LifeTime: LifeTime 2 with start 0.5 puts the boundary at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by scale into the shared context; they are not scaled inside
        /// StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Colour, size and rotation change at the
        /// rates set by NextKeyFrame, and the frame advances at FrameSpeed. Velocity is updated
        /// from acceleration, then position from velocity and wind. RenderPosition and RenderSize
        /// then get blend, curve and turbulence offsets that are not fed back into Position or
        /// Size.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            #region Step colors and size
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
            #endregion

            #region Step position
            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential forces need a direction from EmitPosition, which a zero offset
            // lacks. The tangent (y, -x) is the radial unit vector turned by 90 degrees.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialAcceleration = default;
                Vector2D tangentialAcceleration;

                Vector2D.Normalize(in particle->Position, out radialAcceleration);
                tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);

                radialAcceleration.X *= particle->RadialAccel;
                radialAcceleration.Y *= particle->RadialAccel;
                tangentialAcceleration.X *= particle->TangentialAccel;
                tangentialAcceleration.Y *= particle->TangentialAccel;

                acceleration.X = radialAcceleration.X + tangentialAcceleration.X;
                acceleration.Y = radialAcceleration.Y + tangentialAcceleration.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticAcceleration;
            // The pull grows with the distance from the particle's absolute position, EmitPosition
            // + Position, to MagneticPoint, like a spring.
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticAcceleration, out acceleration);

            Vector2D airResistanceAcceleration;
            // Drag is linear in velocity: AirResistance 0.5 with Direction (10, 0) adds (-5, 0).
            airResistanceAcceleration.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAcceleration.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistanceAcceleration, out acceleration);

            // Velocity is updated before position, so this frame's acceleration already moves the
            // particle this frame.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly rather than the velocity, so air resistance does
            // not reduce it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows linearly with age: at half of LifeTime with multiplier 1 it
            // is 0.5.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // The age fraction 0..1 picks a point on the curve, and that point is added as an
            // offset to the render position.
            float cubicBezierDt = particle->ElapsedTime / particle->LifeTime;
            Vector2D cubicBezierResult = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint, cubicBezierDt, out cubicBezierResult);

            Vector2D.Add(in particle->RenderPosition, in cubicBezierResult, out particle->RenderPosition);

            // The map lookup point is the render position shifted by the evolution rate times the
            // layer's elapsed time, truncated to int and made non-negative.
            int turbulenceX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbulenceY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
            turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;
            // The map is tiled with every odd tile mirrored. With Width 4 and value 6, the tile is
            // 1 and the remainder 2; the tile is odd, so x becomes 4 - 1 - 2 = 1.
            int xTurbulence = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yTurbulence = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
            turbulenceX -= xTurbulence * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbulenceY -= yTurbulence * physicsEnvironment.TurbulenceMapImageSize.Height;
            turbulenceX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceX << 1)) * (xTurbulence & 1);
            turbulenceY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceY << 1)) * (yTurbulence & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime and is capped at full
            // strength.
            float alpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (alpha > 1.0f) alpha = 1.0f;

            byte* _turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D blending;
            // One byte per pixel: X reads row y and Y reads the vertically mirrored row. Scaling
            // maps 0 to -1 and 255 to 1.
            blending.X = _turbulenceMapImage[turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX];
            blending.Y = _turbulenceMapImage[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY) * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX];
            Vector2D.Multiply(in blending, 2.0f / 255.0f, out blending);
            Vector2D.Subtract(in blending, 1.0f, out blending);

            Vector2D blendingVector = default;
            // The same -1..1 pair shifts the render position by TurbulenceAffectPosition and the
            // render size by TurbulenceAffectSize. Size is floored at 0, and SizeX and SizeY stay
            // untouched, so the effect does not build up across frames.
            Vector2D.Multiply(in blending, physicsEnvironment.TurbulenceAffectPosition * alpha, out blendingVector);
            Vector2D.Add(in particle->RenderPosition, in blendingVector, out particle->RenderPosition);

            float affectSizeAlpha = physicsEnvironment.TurbulenceAffectSize * alpha;
            particle->RenderSizeX += blending.X * affectSizeAlpha;
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;

            particle->RenderSizeY += blending.Y * affectSizeAlpha;
            if (particle->RenderSizeY < 0) particle->RenderSizeY = 0;
            #endregion
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates that bring each
        /// flagged attribute to that keyframe's value at its start time. Returns false when the
        /// particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last keyframe the particle dies unless the emitter loops and it has a
            // lifetime; a loop resets it to keyframe 0 with zero elapsed time but keeps its
            // current colour and size.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                // After a loop reset, the new rates start from the particle's current values and
                // head toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 _curKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which attributes animate toward the next
            // one; unflagged attributes get a rate of 0 and hold their value.
            ParticlesFlags updateFlags = _curKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            // alpha is 1 over the seconds until the next keyframe starts. With LifeTime 2, next
            // start 0.75 and elapsed 0.5, 1 second remains, so a colour going from 0.2 to 1 gets
            // DeltaColorR 0.8.
            float alpha = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float random__;
            if ((updateFlags & (ParticlesFlags.ColorR)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                // The target colour is scaled by the particle's stored mask; the variance is added
                // without the mask.
                float tempColor = keyframes[particle->KeyFrameIndex].Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (tempColor +
                    keyframes[particle->KeyFrameIndex].ColorVariance.R * random__ - particle->ColorR) * alpha;
            }
            else
                particle->DeltaColorR = 0;

            if ((updateFlags & (ParticlesFlags.ColorG)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                float tempColor= keyframes[particle->KeyFrameIndex].Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (tempColor +
                    keyframes[particle->KeyFrameIndex].ColorVariance.G * random__ - particle->ColorG) * alpha;
            }
            else
                particle->DeltaColorG = 0;

            if ((updateFlags & (ParticlesFlags.ColorB)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                float tempColor = keyframes[particle->KeyFrameIndex].Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (tempColor +
                    keyframes[particle->KeyFrameIndex].ColorVariance.B * random__ - particle->ColorB) * alpha;
            }
            else
                particle->DeltaColorB = 0;


            if ((updateFlags & (ParticlesFlags.ColorA)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                float tempColor = keyframes[particle->KeyFrameIndex].Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (tempColor +
                    keyframes[particle->KeyFrameIndex].ColorVariance.A * random__ - particle->ColorA) * alpha;
            }
            else
                particle->DeltaColorA = 0;

            if ((updateFlags & (ParticlesFlags.SizeX)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                // Size targets get no mask, matching InitParticle.
                particle->DeltaSizeX = (keyframes[particle->KeyFrameIndex].Size.X +
                    keyframes[particle->KeyFrameIndex].SizeVariance.X * random__ - particle->SizeX) * alpha;
            }
            else
                particle->DeltaSizeX = 0;

            if ((updateFlags & (ParticlesFlags.SizeY)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (keyframes[particle->KeyFrameIndex].Size.Y +
                    keyframes[particle->KeyFrameIndex].SizeVariance.Y * random__ - particle->SizeY) * alpha;
            }
            else
                particle->DeltaSizeY = 0;

            if ((updateFlags & (ParticlesFlags.Rotate)) != 0)
            {
                random__ = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (keyframes[particle->KeyFrameIndex].Rotate +
                    keyframes[particle->KeyFrameIndex].RotateVariance * random__ - particle->Rotate) * alpha;
            }
            else
                particle->DeltaRotate = 0;

            // This draw happens whether or not the flag is set, so each call uses the same number
            // of draws. With the Frame flag, FrameSpeed is set to reach the target frame at the
            // keyframe start. Without it, a new emitter-based speed is rolled.
            random__ = 1f - random.NextFloat() * 2f;
            if ((updateFlags & (ParticlesFlags.Frame)) != 0)
                particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame +
                    keyframes[particle->KeyFrameIndex].FrameVariance * random__ - particle->Frame) * alpha;
            else
                particle->FrameSpeed = emitter.FrameSpeed +
                    emitter.FrameSpeedVariance * random__;

            return true;
        }
    }
}
