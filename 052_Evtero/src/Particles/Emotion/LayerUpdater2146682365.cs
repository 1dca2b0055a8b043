/*
 * Simulates one particle layer per frame over a raw byte buffer viewed as Particle15974472
 * records, and copies each live particle into an emitter context of the layer's BirthLayer so that
 * layer can emit from it. Update first ages each particle with ProcessLifeTime, moving it with
 * StepParticle while it stays inside its keyframe span, and calls NextKeyFrame at each boundary,
 * which either sets new per-second rates or lets the particle be removed. It then spawns particles
 * from this layer's own emitter contexts: first their pending burst counts, then a time-based
 * rate, each through InitParticle followed by NextKeyFrame. Particle slot i and birth-layer
 * emitter context i stay paired: each kept spawn adds one birth emitter and each removal removes
 * the one at the same index.
 */
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2146682365 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update reads the layer's ParticlesData buffer as a
        /// packed array of these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the emitting context.
        /// delta places the emit point on the segment from the context's current position (0) to
        /// its previous one (1); Update passes 0 for bursts, and for rate emission the fraction of
        /// the frame the particle has already lived. Rates toward keyframe 1 are not set here;
        /// Update calls NextKeyFrame right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D mask = Vector2D.Zero;
            Vector2D emitPosition;

            ref Emitter emitter = ref layer.Emitter;
            // Each attribute below takes a fresh draw of this form, 1 - 2 × NextFloat: a draw of
            // 0.25 gives +0.5, and the attribute becomes base + 0.5 × variance.
            float randomVariance = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D deltaDirection = default;
            // EmitPosition = Position + (PrevPosition - Position) × delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.75 it is (2.5,0), so particles emitted within one
            // frame spread along the path the emitter moved.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaDirection);
            Vector2D.Multiply(in deltaDirection, delta, out deltaDirection);
            Vector2D.Add(in emitterContext.Position, in deltaDirection, out particle->EmitPosition);

            // The emitter shape supplies a local offset. Variance, the emitter's own position and
            // the origin are then added in local space, before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

            // mask keeps both jitter draws because they also pick the color mask pixel below, so
            // the sampled pixel matches where inside the variance box the particle landed.
            mask.X = random.NextFloat();
            emitPosition.X += (mask.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            mask.Y = random.NextFloat();
            emitPosition.Y += (mask.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the local offset is rotated and
            // scaled but not translated; Position stays relative to EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition starts as EmitPosition + Position; StepParticle later rebuilds it the
            // same way before adding render-only offsets.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomVariance = 1 - random.NextFloat() * 2;

            // Direction holds the velocity: a unit vector at the varied angle, passed through the
            // same transform, then scaled by the varied speed.
            float angle = ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance);
            CosSin(angle, out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomVariance = 1 - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * randomVariance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomVariance = 1 - random.NextFloat() * 2;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;

            // Part of the emitting context's velocity is added after the transform;
            // SpeedInheritance 0 ignores it and 1 adds all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The jitter draw picks the pixel: with mask.X 0.5 and an image 64 pixels wide, the
            // column is (int)(0.5 × 63) = 31. The image is read as row-major 32-bit pixels, one
            // uint each.
            int colorMaskImageX = (int)(mask.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskImageY = (int)(mask.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* colorMaskImage = (uint*)(System.IntPtr)emitter.ColorMaskImage;
            colorMaskImage += colorMaskImageX + colorMaskImageY * emitter.ColorMaskImageSize.Width;

            Color hmRGBA = default;
            hmRGBA.Argb = *colorMaskImage;
            ColorF mask_rgba;
            // Channels are scaled from 0..255 to 0..1, so 255 keeps a keyframe channel as it is
            // and 0 zeroes it.
            mask_rgba.R = hmRGBA.R * (1 / 255f);
            mask_rgba.G = hmRGBA.G * (1 / 255f);
            mask_rgba.B = hmRGBA.B * (1 / 255f);
            mask_rgba.A = hmRGBA.A * (1 / 255f);

            randomVariance = 1 - random.NextFloat() * 2;

            // Each channel is keyframe 0's color times the mask, blended toward the context color
            // by ColorInheritance, then varied. With base 0.8, mask 1, context 0.4 and inheritance
            // 0.25, the value before variance is 0.8 × 0.75 + 0.4 × 0.25 = 0.7.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored so that NextKeyFrame can scale later keyframe targets by the same
            // factor.
            particle->ColorMaskR = mask_rgba.R;
            particle->ColorR *= mask_rgba.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = mask_rgba.G;
            particle->ColorG *= mask_rgba.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = mask_rgba.B;
            particle->ColorB *= mask_rgba.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = mask_rgba.A;
            particle->ColorA *= mask_rgba.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            // Sizes follow the same steps as the colors but without a mask; RenderSizeX starts
            // equal to SizeX and StepParticle rebuilds it from SizeX each step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;
            particle->RenderSizeX = particle->SizeX;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomVariance;
            particle->RenderSizeY = particle->SizeY;

            randomVariance = 1 - random.NextFloat() * 2;
            // The FrameSpeed set here is overwritten when the following NextKeyFrame call gets
            // past its end-of-keyframes check, since both of its branches assign it.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
        }

        /// <summary>
        /// Advances the layer by frameTime, given in milliseconds. It ages and moves existing
        /// particles and refreshes their birth-layer contexts, then emits bursts, then emits by
        /// rate. ParticlesCount and birthLayer's emitter list change together throughout.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // A 16 ms frame gives 0.016 s; the inverse turns leftover emission time into the
            // fraction of the frame that is passed to InitParticle as delta.
            float timeInSeconds = frameTime * .001f;
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            var particles = layer.ParticlesData;

            // Pinning keeps the byte array from moving while raw particle pointers are in use;
            // every particle access happens inside this block.
            fixed (byte* pParticles = particles)
            {
                Particle15974472* particles_ptr = (Particle15974472*)pParticles;

                Layer birthLayer = layer.BirthLayer;
                // Gravity and wind are scaled into this context once per frame and shared by every
                // StepParticle call below. The context also carries the layer's accumulated time,
                // which turbulence uses.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds this frame's time and reports whether the particle is
                    // still before its next keyframe boundary; only then is it moved.
                    if (ProcessLifeTime(particles_ptr + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles_ptr + i, timeInSeconds);
                    }
                    else
                    {
                        // At a boundary with no further keyframe the particle dies. Its birth
                        // emitter at the same index is removed, and the last particle is copied
                        // into slot i, so particle order is not kept.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles_ptr + i))
                        {
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles_ptr[i] = particles_ptr[layer.ParticlesCount];
                        }
                        else
                        {
                            // The keyframe advanced. Subtracting the frame time cancels the
                            // addition ProcessLifeTime makes when this slot is processed again, so
                            // the frame's time is counted once while the new boundary is checked.
                            particles_ptr[i].ElapsedTime -= timeInSeconds;
                        }

                        // Re-runs slot i. After a removal it holds the moved-in last particle,
                        // which has not been processed this frame; after a keyframe change the
                        // same particle is checked against its new boundary, so several keyframes
                        // can pass in one frame.
                        i--;
                        continue;
                    }

                    // Copies the moved particle into its paired birth-layer context. PrevPosition
                    // keeps last frame's spot, which InitParticle uses to spread emissions along
                    // this frame's motion.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles_ptr[i].RenderPosition;
                    emitterContext.Direction = particles_ptr[i].Direction;

                    emitterContext.Color.R = particles_ptr[i].ColorR;
                    emitterContext.Color.G = particles_ptr[i].ColorG;
                    emitterContext.Color.B = particles_ptr[i].ColorB;
                    emitterContext.Color.A = particles_ptr[i].ColorA;

                    emitterContext.Size.X = particles_ptr[i].RenderSizeX;
                    emitterContext.Size.Y = particles_ptr[i].RenderSizeY;
                }

                // The emitter shape function is prepared for this frame before any InitParticle
                // call samples it.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The cap is the smaller of the configured limit and the buffer capacity. A
                // negative limit becomes a large uint through the cast and so ends up at Capacity.
                uint maxParticle = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (maxParticle > layer.Capacity)
                {
                    maxParticle = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst: each context's pending EmitParticleCount is spent at once with delta
                    // 0. If the cap stops the loop, the rest stays pending for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticle)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles_ptr + layer.ParticlesCount, 0);

                        // Sets the rates toward keyframe 1. Unlike the rate path below, its result
                        // is not checked here, and the new particle is not stepped this frame.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles_ptr + layer.ParticlesCount);

                        // Every burst particle gets a paired birth emitter at the same index. It
                        // starts with no motion (PrevPosition equals Position) and with the birth
                        // layer's initial burst count.
                        ref var birthEmitter = ref birthLayer.AddEmitter();

                        birthEmitter.Position = particles_ptr[layer.ParticlesCount].RenderPosition;
                        birthEmitter.PrevPosition = birthEmitter.Position;
                        birthEmitter.Direction = particles_ptr[layer.ParticlesCount].Direction;

                        birthEmitter.Color.R = particles_ptr[layer.ParticlesCount].ColorR;
                        birthEmitter.Color.G = particles_ptr[layer.ParticlesCount].ColorG;
                        birthEmitter.Color.B = particles_ptr[layer.ParticlesCount].ColorB;
                        birthEmitter.Color.A = particles_ptr[layer.ParticlesCount].ColorA;

                        birthEmitter.Size.X = particles_ptr[layer.ParticlesCount].RenderSizeX;
                        birthEmitter.Size.Y = particles_ptr[layer.ParticlesCount].RenderSizeY;

                        birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitter.EmitCount = 0;

                        birthEmitter.LifeTime = particles_ptr[layer.ParticlesCount].LifeTime;
                        // One roll per emitter: a pass starts its clock at 0, and a fail parks it
                        // at float.MinValue, which stays negative however many frame times are
                        // added.
                        birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterConfig = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds per particle: EmitCount accumulates seconds and
                // each particle uses up one EmissionRate. A value of 0 or less turns rate emission
                // off.
                float emissionRate = emitterConfig.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means no time limit; otherwise emission stops once the
                        // context's clock passes Duration.
                        if (emitterConfig.Duration != -1 && elapsedTime > emitterConfig.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped at its defaults of 0 and 1. Otherwise
                        // emission happens only between those fractions of the context's LifeTime;
                        // for example 0.2 and 0.8 of a 5 s life allow 1 s to 4 s.
                        if (emitterConfig.StartEmitTimePercent != 0 || emitterConfig.EndEmitTimePercent != 1)
                        {
                            float minEmitTime = emitterConfig.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxEmitTime = emitterConfig.EndEmitTimePercent * emitterContext.LifeTime;

                            if(emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
                            {
                                continue;
                            }
                        }

                        // Example with rate 0.01, a 0.016 s frame and 0.006 carried over:
                        // emitCount 0.022 gives one particle with 0.012 left (delta 0.75) and
                        // another with 0.002 left (delta 0.125).
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < maxParticle)
                        {
                            emitCount = emitCount - emissionRate;
                            // After the subtraction, emitCount is the time since this particle's
                            // birth within the frame. It sets the emit point on the motion segment
                            // and, below, how far the particle is aged and stepped.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles_ptr + layer.ParticlesCount, emitCount * invTimeInSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles_ptr + layer.ParticlesCount);

                            // Ages the newborn by emitCount and, if that crosses boundaries, keeps
                            // advancing keyframes with no extra time. If the keyframes run out,
                            // the particle is dropped: the count is not raised, so the next spawn
                            // reuses the slot.
                            bool kept = ProcessLifeTime(particles_ptr + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles_ptr + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles_ptr + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var birthEmitter = ref birthLayer.AddEmitter();

                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child emitter sees the motion made during
                                // emitCount seconds.
                                birthEmitter.PrevPosition = particles_ptr[layer.ParticlesCount].RenderPosition;

                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles_ptr + layer.ParticlesCount, emitCount);

                                birthEmitter.Position = particles_ptr[layer.ParticlesCount].RenderPosition;
                                birthEmitter.Direction = particles_ptr[layer.ParticlesCount].Direction;

                                birthEmitter.Color.R = particles_ptr[layer.ParticlesCount].ColorR;
                                birthEmitter.Color.G = particles_ptr[layer.ParticlesCount].ColorG;
                                birthEmitter.Color.B = particles_ptr[layer.ParticlesCount].ColorB;
                                birthEmitter.Color.A = particles_ptr[layer.ParticlesCount].ColorA;

                                birthEmitter.Size.X = particles_ptr[layer.ParticlesCount].RenderSizeX;
                                birthEmitter.Size.Y = particles_ptr[layer.ParticlesCount].RenderSizeY;

                                birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The child's accumulator starts at the particle's age minus one
                                // frame, e.g. 0.002 - 0.016 = -0.014, so adding one frame of time
                                // brings it to 0.002.
                                birthEmitter.EmitCount = emitCount - timeInSeconds;

                                birthEmitter.LifeTime = particles_ptr[layer.ParticlesCount].LifeTime;
                                birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // When the cap stopped emission, whole intervals of backlog are dropped
                        // and only the remainder is kept, e.g. 0.035 % 0.01 = 0.005, so the
                        // backlog does not come out as a burst once the cap frees.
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
        /// Adds time to the particle's age and returns true while the particle is before the start
        /// of the keyframe at KeyFrameIndex, which NextKeyFrame has already advanced to the target.
        /// With LifeTime 2 and StartTimePercent 0.5, the boundary is at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales world gravity and wind by the layer scale and writes them into the per-frame
        /// context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext * context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle by timeInSeconds. Color, size and frame change linearly at the rates
        /// from NextKeyFrame, and velocity and then position are integrated from local forces.
        /// Last, render-only offsets (blend, Bézier path, turbulence) go onto RenderPosition and
        /// RenderSize without feeding back into Position or Size.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle15974472* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from Size each step, so the turbulence added at the end never
            // builds up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential accelerations need the direction from the emit point, so they
            // are skipped at a zero offset, where that direction is undefined.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D pos = default;
                Vector2D.Normalize(in particle->Position, out pos);

                // (y, -x) turns the offset direction by -90 degrees, so (1,0) becomes (0,-1); this
                // gives the tangential axis.
                Vector2D radial = new Vector2D(pos.Y, -pos.X);

                pos.X *= particle->RadialAccel;
                pos.Y *= particle->RadialAccel;

                radial.X *= particle->TangentialAccel;
                radial.Y *= particle->TangentialAccel;

                acceleration.X = pos.X + radial.X;
                acceleration.Y = pos.Y + radial.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticForce;
            // The pull toward MagneticPoint grows with its distance from the particle's absolute
            // position (EmitPosition + Position), like a spring with stiffness MagneticForce.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            Vector2D airResistance;
            // Drag opposes the current velocity and scales with it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            // Velocity is updated before position, so this frame's acceleration already moves the
            // particle in this step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly at a constant rate instead of accelerating the
            // particle.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The mix weight is the normalized age times BlendAlphaMultiplier; an age of 1 s in a
            // 4 s life with multiplier 2 gives 0.5.
            float blendT = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendT, out particle->RenderPosition);

            Vector2D trajectoryOffset = default;
            // The cubic Bézier through the four physics points is sampled at the normalized age
            // and added as an offset, so the curve keeps the same shape over any lifetime.
            float t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out trajectoryOffset);

            Vector2D.Add(in particle->RenderPosition, in trajectoryOffset, out particle->RenderPosition);

            // The turbulence lookup starts from the render position, shifted by
            // TurbulenceEvolution times the layer's accumulated time so the noise field drifts;
            // the absolute value mirrors negative coordinates.
            int turbulenceImageX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbulenceImageY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            turbulenceImageX = turbulenceImageX < 0 ? -turbulenceImageX : turbulenceImageX;
            turbulenceImageY = turbulenceImageY < 0 ? -turbulenceImageY : turbulenceImageY;

            // The map tiles the plane, and odd tiles are flipped so that neighbours meet mirrored
            // at their edges. With width 64 and x 70: block 1, offset 6, flipped to 63 - 6 = 57.
            int blockX = turbulenceImageX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int blockY = turbulenceImageY / physicsEnvironment.TurbulenceMapImageSize.Height;

            int offsetX = turbulenceImageX - blockX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int offsetY = turbulenceImageY - blockY * physicsEnvironment.TurbulenceMapImageSize.Height;

            offsetX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetX << 1)) * (blockX & 1);
            offsetY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetY << 1)) * (blockY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // then stays at full strength.
            float fadeInP = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInP > 1)
                fadeInP = 1;

            // The turbulence map is read as one byte per pixel, row-major.
            byte* turbulenceImage = (byte*)(System.IntPtr)(physicsEnvironment.TurbulenceMapImage);

            Vector2D turbNoise;
            turbNoise.X = turbulenceImage[(offsetX) + (offsetY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // The Y noise reads the vertically mirrored row, so the two axes get different values
            // from one map.
            turbNoise.Y = turbulenceImage[(offsetX) + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps bytes 0..255 to -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbNoise, 1 / 127.5f, out turbNoise);
            Vector2D.Subtract(in turbNoise, 1, out turbNoise);

            Vector2D turbOffset = default;
            Vector2D.Multiply(in turbNoise, physicsEnvironment.TurbulenceAffectPosition * fadeInP, out turbOffset);
            Vector2D.Add(in particle->RenderPosition, in turbOffset, out particle->RenderPosition);

            float turbAffectSize = physicsEnvironment.TurbulenceAffectSize * fadeInP;
            particle->RenderSizeX += turbNoise.X * turbAffectSize;
            // Turbulence may shrink the rendered size, but not below zero.
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
            particle->RenderSizeY += turbNoise.Y * turbAffectSize;
            if (particle->RenderSizeY < 0)
                particle->RenderSizeY = 0;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates that reach the next
        /// keyframe's values exactly at its start time. At the last keyframe it returns false and
        /// changes nothing, unless Loopback is on, there are at least two keyframes and LifeTime is
        /// positive; then it restarts at keyframe 0 with age 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags on the keyframe being left decide which attributes move toward the next
            // one; an unset flag holds that attribute constant.
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invElapsed, mask;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Seconds left until the next keyframe starts: LifeTime 2, StartTimePercent 0.75 and
            // age 1 leave 0.5 s, so invElapsed is 2.
            invElapsed = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                // The target color is scaled by the particle's stored mask, as keyframe 0 was at
                // spawn. Leaving variance aside, going from ColorR 0.2 to a target of 0.8 over 0.5
                // s gives a rate of 1.2 per second.
                float nextColorR = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (nextColorR + nextKeyFrame.ColorVariance.R * mask - particle->ColorR) * invElapsed;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                float nextColorG = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (nextColorG + nextKeyFrame.ColorVariance.G * mask - particle->ColorG) *
                                 invElapsed;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                float nextColorB = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (nextColorB + nextKeyFrame.ColorVariance.B * mask - particle->ColorB) *
                                 invElapsed;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                float nextColorA = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (nextColorA + nextKeyFrame.ColorVariance.A * mask - particle->ColorA) *
                                 invElapsed;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * mask - particle->SizeX) * invElapsed;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                mask = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * mask - particle->SizeY) * invElapsed;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            
            // This draw happens whether or not the Frame flag is set; it varies either the target
            // frame or the fallback frame speed.
            mask = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * mask - particle->Frame) * invElapsed;
            }
            else
            {
                // Without the Frame flag, the frame advances at a freshly varied emitter speed
                // instead of moving toward a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mask;
            }

            return true;
        }
    }
}
