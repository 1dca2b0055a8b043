/*
 * Advances one particle layer per frame. Update converts the frame time from milliseconds to
 * seconds, pins the layer's byte buffer as an array of particle structs, and ages each live
 * particle with ProcessLifeTime. A particle still inside its keyframe segment is moved by
 * StepParticle; one whose segment has ended goes to NextKeyFrame. A particle past its last
 * keyframe is swap-removed and seeds an emitter context on the death layer with its final state.
 * Emitter contexts then spawn new particles, first as a burst count and then at a fixed time
 * interval; each is built by InitParticle, and NextKeyFrame then sets its rates toward the next
 * keyframe.
 */
using Evtero.Utils;
using Evtero.Particles;
using Evtero.Particles.Emotion;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167294 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of this struct and writes up to
        /// Capacity entries, so the byte buffer has to hold Capacity times this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Builds a new particle from the emitter settings, keyframe 0 and the spawning context.
        /// Random values are drawn in a fixed order, so the same seed gives the same particles.
        /// Each draw r becomes the factor 1 - 2r, so r running from 0 to 1 gives a factor from 1
        /// down to -1, applied to each variance.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D elementV2;
            ref Emitter emitter = ref layer.Emitter;

            float var = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // EmitPosition is moved from Position back toward PrevPosition by the fraction delta.
            // With delta 0 (bursts) the particle starts at the current position. A rate-spawned
            // particle due 0.019 s ago in a 0.025 s frame gets delta 0.76, which spreads spawns
            // along the emitter's path.
            Vector2D positionDelta = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
            Vector2D.Multiply(in positionDelta, delta, out positionDelta);
            Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out elementV2);

            Vector2D tempV2;

            // This random value jitters the position and is kept in tempV2 so the same value picks
            // the color-mask column later, tying mask color to position jitter.
            tempV2.X = random.NextFloat();
            elementV2.X += (tempV2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            elementV2.X += emitter.EmitterPosition.X - origin.X;

            tempV2.Y = random.NextFloat();
            elementV2.Y += (tempV2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            elementV2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, with no translation. Position stays
            // relative to EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * elementV2.X + transform.B * elementV2.Y;
            particle->Position.Y = transform.C * elementV2.X + transform.D * elementV2.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            var = 1.0f - random.NextFloat() * 2.0f;
            // The angle is in degrees. The unit direction is rotated by the same transform and
            // then scaled by the sampled speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float cosVar, out float sinVar);

            particle->Direction.X = transform.A * cosVar + transform.B * sinVar;
            particle->Direction.Y = transform.C * cosVar + transform.D * sinVar;

            var = 1.0f - random.NextFloat() * 2.0f;
            float elementF = emitter.Speed + emitter.SpeedVariance * var;

            particle->Direction.X *= elementF;
            particle->Direction.Y *= elementF;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            // Inherited velocity is added after the transform, so the context's own direction is
            // not rotated.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The reused random values are mapped to pixel indices by truncation. For example, a
            // 64-wide mask with tempV2.X 0.5 gives column 31. The last column is reached only when
            // the random value is exactly 1.
            int maskX = (int)(tempV2.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(tempV2.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as row-major 32-bit pixels, so ColorMaskImage has to point at Width
            // times Height uint values.
            uint* colorMaskData = (uint*)emitter.ColorMaskImage;
            colorMaskData += maskX + maskY * emitter.ColorMaskImageSize.Width;

            Color pixelColor;
            pixelColor.Argb = *colorMaskData;

            const float _1Div255 = 1.0f / 255.0f;

            ColorF colorMask;
            colorMask.R = pixelColor.R * _1Div255;
            colorMask.G = pixelColor.G * _1Div255;
            colorMask.B = pixelColor.B * _1Div255;
            colorMask.A = pixelColor.A * _1Div255;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Each channel starts as keyframe 0 color times the mask. It is then blended with the
            // context color by ColorInheritance, where 0 keeps the particle's own color and 1
            // takes the context's. The variance is added last. The mask value is stored so
            // NextKeyFrame can scale later target colors the same way.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same inheritance blend as color but ignores the mask. The render
            // size starts equal to the simulated size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            particle->RenderSizeX = particle->SizeX;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * var;
            particle->RenderSizeY = particle->SizeY;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// frameTime is in milliseconds; timeFactorMS holds the reciprocal of the frame length in
        /// seconds and turns leftover time into a fraction of the frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeFactorS = (float)frameTime * 0.001f;
            float timeFactorMS = 1.0f / timeFactorS;

            layer.ElapsedTime += timeFactorS;

            // The buffer is pinned for the whole update because particle pointers are passed to
            // every helper.
            fixed (byte* dataPtr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)dataPtr;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this context and shared by every
                // StepParticle call below, including those for newly spawned particles.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime both adds the frame time and checks the current segment, so
                    // a particle only reaches StepParticle while it is inside a keyframe segment.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeFactorS))
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeFactorS);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The dying particle's final render position, velocity, color, size
                            // and lifetime become a new emitter on the death layer. PrevPosition
                            // equals Position, so its spawns are not spread along a path.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed probability roll sets the time to float.MinValue, which
                            // frame times can never bring back to zero. In this Update the burst
                            // loop does not check ElapsedTime, so EmitParticleCount is still
                            // emitted.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                            // This is a swap-remove: the last particle fills slot i, and the order
                            // of particles is not kept.
                            layer.ParticlesCount = layer.ParticlesCount - 1;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time that ProcessLifeTime already added is taken back
                            // because the repeat pass adds it again. After a loopback reset to 0
                            // this gives -t, and the repeat brings it back to exactly 0.
                            particles[i].ElapsedTime -= timeFactorS;
                        }

                        // Slot i is processed again, either for the particle swapped into it or
                        // for the same particle against its new target keyframe. When the removed
                        // particle was the last one, the loop condition ends the pass.
                        i--;
                    }

                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so spawning never writes past the particle
                // buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // A burst that hits the limit leaves the rest of EmitParticleCount in place,
                    // and those particles are emitted on later frames when slots free up.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);

                        // Burst particles are aimed at the next keyframe but are not aged or
                        // stepped until the next frame. If NextKeyFrame returns false here, the
                        // particle is still counted.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount = layer.ParticlesCount + 1;
                        emitterContext.EmitParticleCount = emitterContext.EmitParticleCount - 1;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += timeFactorS;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        // A Duration of -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration == -1.0f || emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The start and end window is checked only when it differs from the
                            // full 0 to 1 range. For example, LifeTime 2 with start 0.25 and end
                            // 0.5 emits only while ElapsedTime is between 0.5 and 1.0. A skipped
                            // frame leaves EmitCount unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                                emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            float particleNeeded;

                            // EmissionRate acts as the seconds between spawns. For example, rate
                            // 0.01 with stored 0.004 and a 0.025 s frame gives 0.029. That spawns
                            // two particles with 0.019 and 0.009 s left and stores 0.009.
                            particleNeeded = emitterContext.EmitCount + timeFactorS;

                            while (particleNeeded >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                particleNeeded -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], particleNeeded * timeFactorMS);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by the time it has existed this frame.
                                // If that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, particleNeeded);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The particle is stepped by the time since it was due, so it
                                    // appears where it would be had it spawned on time.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], particleNeeded);
                                    layer.ParticlesCount = layer.ParticlesCount + 1;
                                }
                            }

                            // This is reached only when the limit stopped the loop. Whole
                            // intervals are dropped, so 0.037 at rate 0.01 keeps 0.007 and missed
                            // particles are not emitted later as a catch-up burst.
                            if (particleNeeded >= emissionRate)
                                particleNeeded %= emissionRate;

                            emitterContext.EmitCount = particleNeeded;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and returns whether the particle is still before the start of its target
        /// keyframe, the one KeyFrameIndex points at after NextKeyFrame. The start is the
        /// keyframe's StartTimePercent times the particle's LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are both multiplied by scale, so scaling the effect also scales
            // these forces.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and rotation change linearly by the
        /// per-second deltas set in NextKeyFrame, and the frame advances by FrameSpeed. Velocity is
        /// updated before position, so the position step uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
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

            Vector2D physicsResult = Vector2D.Zero;

            // The radial and tangential terms are skipped when Position is zero, where there is no
            // direction to normalize. This happens at the emit point itself.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D tempPosition = new Vector2D();
                Vector2D.Normalize(in particle->Position, out tempPosition);

                Vector2D radial = tempPosition;
                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel pushes
                // the particle around the emit point.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                physicsResult.X = radial.X + tangential.X;
                physicsResult.Y = radial.Y + tangential.Y;
            }
            
            physicsResult.X += context->Gravity.X;
            physicsResult.Y += context->Gravity.Y;

            Vector2D magneticPoint = new Vector2D();
            // The magnetic pull grows with the distance from the particle's simulated absolute
            // position to MagneticPoint.
            magneticPoint.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticPoint.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in physicsResult, in magneticPoint, out physicsResult);

            Vector2D linearDrag = new Vector2D();
            linearDrag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            linearDrag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in physicsResult, in linearDrag, out physicsResult);

            particle->Direction.X += physicsResult.X * timeInSeconds;
            particle->Direction.Y += physicsResult.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and is not added to the velocity, so it does not
            // build up speed or get reduced by drag.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position every step, so the blend
            // and curve offset below never feed back into the physics or add up over frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend grows with the fraction of lifetime elapsed. For example, halfway through
            // with multiplier 0.4, the render position is mixed 0.2 toward BlendPosition. A
            // loopback resets ElapsedTime, so the blend also restarts.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float offsetColorCoef = particle->ElapsedTime / particle->LifeTime;

            Vector2D offsetColor = new Vector2D();

            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, offsetColorCoef, out offsetColor);

            Vector2D.Add(in particle->RenderPosition, in offsetColor, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle from its current keyframe to the next one and sets per-second rates
        /// that reach the next keyframe's values exactly at its start time. Returns false only in
        /// the end case described below, and leaves the particle unchanged in that case.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // On the last keyframe there is no next one to aim at. Loopback restarts from keyframe
            // 0 with the particle's time reset. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 p1 = ref keyframes[particle->KeyFrameIndex];
            // The update flags come from the keyframe being left, while the target values come
            // from the keyframe being entered.
            ParticlesFlags updateFlags = p1.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 p2 = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the time left until the target keyframe starts. For
            // example, LifeTime 2, StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, giving
            // 1.25. A red value going from 0.2 to 1.0 then gets a delta of 1.0 per second.
            float timeMS = 1.0f / (p2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float var;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                // Target colors are scaled by the mask stored in InitParticle, so a masked
                // particle keeps its tint across keyframes. With the flag clear, the channel keeps
                // its current value.
                float r = p2.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((r + p2.ColorVariance.R * var) - particle->ColorR) * timeMS;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float g = p2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((g + p2.ColorVariance.G * var) - particle->ColorG) * timeMS;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float b = p2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((b + p2.ColorVariance.B * var) - particle->ColorB) * timeMS;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                float a = p2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((a + p2.ColorVariance.A * var) - particle->ColorA) * timeMS;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((p2.Size.X + p2.SizeVariance.X * var) - particle->SizeX) * timeMS;
            }
            else
                particle->DeltaSizeX = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = ((p2.Size.Y + p2.SizeVariance.Y * var) - particle->SizeY) * timeMS;
            }
            else
                particle->DeltaSizeY = 0.0f;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((p2.Rotate + p2.RotateVariance * var) - particle->Rotate) * timeMS;
            }
            else
                particle->DeltaRotate = 0.0f;

            // The random value is drawn even when the Frame flag is clear, so the draw sequence
            // does not depend on flags. Without the flag, FrameSpeed is resampled from the emitter
            // settings instead of aiming at a target frame.
            var = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = ((p2.Frame + p2.FrameVariance * var) - particle->Frame) * timeMS;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;

            return true;
        }
    }
}
