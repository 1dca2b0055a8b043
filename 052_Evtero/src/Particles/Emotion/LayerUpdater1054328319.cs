/*
 * Simulates one particle layer per frame and spawns particles into it from the layer's emitter
 * contexts. Update first ages each live particle, steps its physics, and moves it to its next
 * keyframe; a particle with no keyframe left is removed and hands its final state to a new emitter
 * context on the death layer. It then copies each survivor's state into the birth layer's emitter
 * context at the same index. After that it emits new particles, first a one-off burst per context
 * and then a steady rate. InitParticle sets a new particle's starting values, NextKeyFrame sets
 * per-second rates toward the next keyframe, ProcessLifeTime decides when a keyframe segment ends,
 * and StepParticle integrates those rates and the physics.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054328319 : LayerUpdater
    {
        /// <summary>
        /// Byte size of the particle record that Update reads from layer.ParticlesData through a
        /// pointer cast.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle14139464);
            }
        }

        /// <summary>
        /// Sets every starting value a particle needs except its per-keyframe rates, so each caller
        /// runs NextKeyFrame on the particle right after. The delta argument is a 0 to 1 fraction
        /// of the frame: 0 places the particle at the context's current position, and larger values
        /// move it back toward the context's previous position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            #region step1
            Vector2D offset;
            ref Emitter emitter = ref layer.Emitter;
            // Turns a random draw into a signed spread factor: a draw of 0 gives 1, 0.5 gives 0,
            // and 1 gives -1. Each attribute below scales its variance by this factor, and most of
            // them draw it fresh.
            float var = 1f - random.NextFloat() * 2f;

            // Example: LifeTime 2 s, variance 0.4 and a factor of 0.5 give 2.2 s. ProcessLifeTime
            // and StepParticle measure age against this value.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;

            // NextKeyFrame reads this index as the keyframe the particle is leaving and then
            // increments it, so the first call sets rates from keyframe 0 toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            #endregion

            #region step2
            Vector2D prevEmitterPosition = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: with delta
            // 0.25 the particle starts a quarter of the way back along the context's last
            // movement, which spreads particles emitted within one frame along that path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevEmitterPosition);
            Vector2D.Multiply(in prevEmitterPosition, delta, out prevEmitterPosition);
            Vector2D.Add(in emitterContext.Position, in prevEmitterPosition, out particle->EmitPosition);
            #endregion

            #region step3

            // The emitter function's output here serves only as the 0 to 1 sampling point in the
            // colour mask image used further down.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D colorMaskPos);

            #endregion

            #region step4
            offset.X = random.NextFloat();
            // Each axis is the emitter position plus a uniform jitter of up to plus or minus
            // PositionVariance, minus origin. Example: position 10, variance 4 and a draw of 0.75
            // give 10 + 0.5*4 = 12 before origin is subtracted.
            offset.X = emitter.EmitterPosition.X + ((offset.X * 2f - 1f) * emitter.PositionVariance.X) - origin.X;

            offset.Y = random.NextFloat();
            offset.Y = emitter.EmitterPosition.Y + ((offset.Y * 2f - 1f) * emitter.PositionVariance.Y) - origin.Y;

            // Applies the 2x2 matrix (A B / C D) to the offset, so rotation or scale in transform
            // changes where the particle sits relative to EmitPosition.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

            // Position stays relative to EmitPosition for its whole life, and the drawn position
            // is always their sum, which StepParticle also recomputes every step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            #endregion

            #region step5
            var = 1f - random.NextFloat() * 2f;

            // Emitter angles are in degrees. The resulting unit direction goes through the same
            // matrix as the position offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float ca, out float sa);

            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;
            #endregion

            #region step6
            var = 1f - random.NextFloat() * 2f;

            float speed = emitter.Speed + emitter.SpeedVariance * var;

            // Scales the unit direction to a velocity, so a negative speed reverses the direction.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            #endregion

            #region step7
            var = 1f - random.NextFloat() * 2f;

            // StepParticle applies this along the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;
            #endregion

            #region step8
            var = 1f - random.NextFloat() * 2f;

            // StepParticle applies this along the perpendicular of that offset.
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;
            #endregion

            #region step9
            // The inherited velocity is added after the speed scaling, so SpeedInheritance alone
            // sets how much of the context's motion carries over. At 0 nothing carries over and at
            // 1 all of it does.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            #endregion

            // Maps the 0 to 1 sampling point to a pixel. Example: width 64 and X 0.5 give column
            // 31. The read below stays inside the image only while both components are within 0 to
            // 1.
            int x = (int)(colorMaskPos.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(colorMaskPos.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The image is read as a row-major array of 32-bit pixels, so the pixel index is x + y
            // * width.
            uint* colorMaskImage = (uint*)(void*)emitter.ColorMaskImage;
            colorMaskImage += x + y * emitter.ColorMaskImageSize.Width;

            Color maskColor;
            maskColor.Argb = *colorMaskImage;

            ColorF particleColorMask;
            // Scales each 0 to 255 channel to 0 to 1, so the mask multiplies keyframe colours.
            particleColorMask.R = maskColor.R * (1f / 255f);
            particleColorMask.G = maskColor.G * (1f / 255f);
            particleColorMask.B = maskColor.B * (1f / 255f);
            particleColorMask.A = maskColor.A * (1f / 255f);

            #region step10
            var = 1f - random.NextFloat() * 2f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is also kept on the particle because NextKeyFrame multiplies each later
            // keyframe's target colour by the same mask.
            particle->ColorMaskR = particleColorMask.R;
            particle->ColorR *= particleColorMask.R;
            // Blends the masked keyframe colour with the context colour. Example: keyframe 1.0,
            // mask 0.5, context 0.8 and inheritance 0.25 give 0.5*0.75 + 0.8*0.25 = 0.575, and the
            // variance is added after that.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;
            #endregion

            #region step11
            var = 1f - random.NextFloat() * 2f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = particleColorMask.G;
            particle->ColorG *= particleColorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;
            #endregion

            #region step12
            var = 1f - random.NextFloat() * 2f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = particleColorMask.B;
            particle->ColorB *= particleColorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            #endregion

            #region step13
            var = 1f - random.NextFloat() * 2f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = particleColorMask.A;
            particle->ColorA *= particleColorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;
            #endregion

            #region step14
            var = 1f - random.NextFloat() * 2f;

            // Only the X size is tracked. RenderSizeX starts equal to SizeX and StepParticle keeps
            // the two equal.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            particle->RenderSizeX = particle->SizeX;
            #endregion

            #region step15
            var = 1f - random.NextFloat() * 2f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;
            #endregion

            #region step16
            var = 1f - random.NextFloat() * 2f;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
            #endregion

            #region step17
            var = 1f - random.NextFloat() * 2f;

            // NextKeyFrame overwrites this value straight away, either with a rate toward the
            // target frame or with a fresh emitter-based draw.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            #endregion

        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 20 gives 0.02 s.
            float timeInSeconds = frameTime * 0.001f;
            // Used only to turn leftover emission time into InitParticle's 0 to 1 delta fraction.
            float inverse = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pins the particle byte buffer so it can be handled as an array of particle records
            // for the whole update.
            fixed (byte* pData = layer.ParticlesData)
            {
                Particle14139464* pParticles = (Particle14139464*)pData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // Holds gravity and wind scaled for this frame, shared by every StepParticle call
                // below.
                PhysicsEnvironmentContext* physEnvContext = stackalloc PhysicsEnvironmentContext[1];

                physEnvContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physEnvContext);

                // Particles live packed in slots 0 to ParticlesCount-1. This loop reads
                // birthLayer.EmitterContexts[i] for particle i, so the birth contexts must stay in
                // the same order as the particles.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still inside its current keyframe segment, so it
                    // is stepped by the full frame time.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physEnvContext, &pParticles[i], timeInSeconds);
                    }
                    else
                    {
                        // False means the particle has used up its last keyframe and has no loop
                        // to restart, so it dies here.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[i]))
                        {
                            birthLayer.RemoveEmitter(i);

                            // The dying particle's final position, velocity, colour, size and
                            // lifetime seed a new emitter on the death layer, which gets its
                            // initial burst count.
                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = pParticles[i].RenderPosition;
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = pParticles[i].Direction;
                            deathEmitterContext.Color.R = pParticles[i].ColorR;
                            deathEmitterContext.Color.G = pParticles[i].ColorG;
                            deathEmitterContext.Color.B = pParticles[i].ColorB;
                            deathEmitterContext.Color.A = pParticles[i].ColorA;
                            deathEmitterContext.Size.X = pParticles[i].RenderSizeX;
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0f;
                            deathEmitterContext.LifeTime = pParticles[i].LifeTime;
                            // A failed probability roll sets float.MinValue, which stays negative
                            // however much time is added, so that context never emits over time.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            layer.ParticlesCount--;
                            // Swap-remove: the last particle moves into slot i, and the i-- below
                            // makes sure that moved particle is processed in this frame.
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds timeInSeconds again on the retry, so this keeps
                            // the particle's age unchanged while it is checked against the new
                            // keyframe. After a loopback the age goes from 0 to -timeInSeconds and
                            // back to 0.
                            pParticles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot i: either the same particle with its new keyframe or the
                        // particle swapped in. If the last particle was removed, the loop simply
                        // ends.
                        i--;

                        continue;
                    }

                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    // Moving Position into PrevPosition gives the birth layer's InitParticle the
                    // last movement to place its particles along.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = pParticles[i].RenderPosition;
                    emitterContext.Direction = pParticles[i].Direction;
                    emitterContext.Color.R = pParticles[i].ColorR;
                    emitterContext.Color.G = pParticles[i].ColorG;
                    emitterContext.Color.B = pParticles[i].ColorB;
                    emitterContext.Color.A = pParticles[i].ColorA;
                    emitterContext.Size.X = pParticles[i].RenderSizeX;
                }

                // Runs once before any Emit call in the two emission passes below.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Capping the limit at Capacity keeps the new-particle writes at
                // pParticles[ParticlesCount] below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                //INIT PARTICLES
                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst pass: each context emits its pending EmitParticleCount at once with
                    // delta 0. Whatever the limit blocks stays in the count and is tried on a
                    // later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);

                        // Every new particle gets a birth-layer context added as it is counted,
                        // which keeps the two lists in the same order.
                        ref EmitterContext newBirthEmitterContext = ref birthLayer.AddEmitter();
                        newBirthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                        newBirthEmitterContext.PrevPosition = newBirthEmitterContext.Position;
                        newBirthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                        newBirthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                        newBirthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                        newBirthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                        newBirthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                        newBirthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                        newBirthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newBirthEmitterContext.EmitCount = 0f;
                        newBirthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                        newBirthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                //PROCESS EMISSION
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle: EmitCount collects elapsed seconds, and
                // each particle uses up EmissionRate of them. A rate of 0 or less turns off this
                // timed emission.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float time = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (time < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits for as long as it lives.
                        if (emitterEnvironment.Duration != -1f && time > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped for the default 0 to 1 window. Otherwise
                        // emission happens only between those fractions of the context's LifeTime,
                        // for example 0.2 s to 1 s for a 2 s context with a 0.1 to 0.5 window.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float emitTimeInSecondsStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float emitTimeInSecondsEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < emitTimeInSecondsStart || emitterContext.ElapsedTime > emitTimeInSecondsEnd)
                            {
                                continue;
                            }
                        }

                        // Example: rate 0.01, stored 0.004 and a frame of 0.02 give 0.024. That
                        // emits two particles with leftovers 0.014 and 0.004, and 0.004 is kept.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After subtracting, emitCount is how long ago in this frame the
                            // particle was emitted. The value is used both as its starting age and
                            // as its position along the context's path.
                            emitCount -= emissionRate;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], emitCount * inverse);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                            // Ages the new particle by the leftover time. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext newBirthEmitterContext = ref birthLayer.AddEmitter();
                                // The birth context's previous position is the spawn point, and
                                // its current position is taken after the first step, so its
                                // movement covers only the particle's first partial frame.
                                newBirthEmitterContext.PrevPosition = pParticles[layer.ParticlesCount].RenderPosition;

                                // Moves the new particle forward by its leftover time so that it
                                // matches particles emitted earlier in the frame.
                                StepParticle(layer.PhysicsEnvironment, physEnvContext, &pParticles[layer.ParticlesCount], emitCount);
                                newBirthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                                newBirthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                                newBirthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                                newBirthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                                newBirthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                                newBirthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                                newBirthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                                newBirthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts below zero by one frame. When the emission step adds this
                                // frame's timeInSeconds, as this class's own loop does, the value
                                // equals emitCount, the particle's age.
                                newBirthEmitterContext.EmitCount = emitCount - timeInSeconds;
                                newBirthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                                newBirthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                // A particle that ended during its leftover time is never counted,
                                // so the next emission overwrites its slot.
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped emission. The remainder is
                        // wrapped so missed particles don't pile up; for example 0.037 with rate
                        // 0.01 becomes 0.007.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of
        /// keyframes[KeyFrameIndex], the keyframe it is heading to.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            // The keyframe start is a fraction of LifeTime. Example: 0.5 with LifeTime 2 s ends
            // the segment at 1 s of age.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Scales the layer's gravity and wind by the scale vector once per frame rather than
            // once per particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // The Delta fields are per-second rates set by NextKeyFrame, so each attribute changes
            // linearly and reaches its target at the keyframe boundary.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential forces need the direction of the offset from EmitPosition.
            // That direction doesn't exist at a zero offset, so in that case both forces are
            // skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalRP;
                Vector2D.Normalize(in particle->Position, out normalRP);

                // (y, -x) is the offset direction turned by a right angle, so TangentialAccel
                // pushes the particle around EmitPosition instead of away from it.
                Vector2D normalRPperp = new Vector2D(normalRP.Y, -normalRP.X);
                normalRP.X *= particle->RadialAccel;
                normalRP.Y *= particle->RadialAccel;
                normalRPperp.X *= particle->TangentialAccel;
                normalRPperp.Y *= particle->TangentialAccel;

                acceleration.X = normalRP.X + normalRPperp.X;
                acceleration.Y = normalRP.Y + normalRPperp.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticMovement;
            // Pull toward MagneticPoint grows with the distance from the particle's unblended
            // position (EmitPosition + Position).
            magneticMovement.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticMovement.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticMovement, out acceleration);

            Vector2D resistance;
            // Drag opposes velocity in proportion to it, so AirResistance 0 disables it.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in resistance, out acceleration);

            // Velocity is updated before position, and the new velocity moves the particle in this
            // same step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and does not build up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The factor grows with age: with multiplier 1, a particle halfway through its
            // LifeTime gets 0.5. ElapsedTime goes back to 0 on a keyframe loop, so the factor does
            // too.
            float blendAlphaFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            // Only RenderPosition is blended. The next step rebuilds it from EmitPosition +
            // Position, so the blend never builds up.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlphaFactor, out particle->RenderPosition);
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // At the last keyframe, a particle can continue only by looping back to keyframe 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime. With
                // zero or one keyframe this returns false before any keyframe is read.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The flags of the keyframe being left decide which attributes animate in the coming
            // segment.
            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;

            particle->KeyFrameIndex += 1;

            float t, var;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // 1 divided by the seconds left until the next keyframe starts. Example: the next
            // start at 0.75 of a 2 s life with 1 s elapsed leaves 0.5 s, which gives 2.
            float normalization = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                t = (nextKeyFrame.Color.R * particle->ColorMaskR);
                // The rate reaches the masked, jittered target at the boundary. Example: ColorR
                // 0.2, target 0.8 and 0.5 s left give 1.2 per second.
                particle->DeltaColorR = ((t + nextKeyFrame.ColorVariance.R * var) - particle->ColorR) * normalization;
            }
            else
            {
                // A cleared flag freezes the attribute for the whole segment.
                particle->DeltaColorR = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                t = (nextKeyFrame.Color.G * particle->ColorMaskG);
                particle->DeltaColorG = ((t + nextKeyFrame.ColorVariance.G * var) - particle->ColorG) * normalization;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                t = (nextKeyFrame.Color.B * particle->ColorMaskB);
                particle->DeltaColorB = ((t + nextKeyFrame.ColorVariance.B * var) - particle->ColorB) * normalization;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                t = (nextKeyFrame.Color.A * particle->ColorMaskA);
                particle->DeltaColorA = ((t + nextKeyFrame.ColorVariance.A * var) - particle->ColorA) * normalization;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * var) - particle->SizeX) * normalization;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                var = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * var) - particle->Rotate) * normalization;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // Drawn whether or not the Frame flag is set, so each call uses the same number of
            // random draws for the frame value.
            var = 1f - random.NextFloat() * 2f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches the target frame
                // at the boundary.
                particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * var) - particle->Frame) * normalization;
            }
            else
            {
                // Without the Frame flag, the frame keeps advancing at a freshly drawn emitter
                // speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            }

            return true;
        }
    }
}
