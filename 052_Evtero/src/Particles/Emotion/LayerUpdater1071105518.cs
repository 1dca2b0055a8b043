/*
 * Advances one particle layer by one frame, with particles kept as raw Particle14139464 records
 * inside the layer's byte buffer. Update first ages every live particle, then creates burst
 * particles and time-rate particles for each emitter context. InitParticle sets a new particle's
 * starting values, and NextKeyFrame sets the per-second rates that carry it toward its next
 * keyframe. ProcessLifeTime decides when a keyframe segment ends, and StepParticle applies rates,
 * forces, blending and turbulence. When a particle passes its last keyframe without looping, it is
 * removed and an emitter context is added to the death layer, seeded from that particle.
 */
using System;
using Evtero.Utils;
using Evtero.Particles.Emotion;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1071105518 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData as an
        /// array of this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D variance, position;
            ref Emitter emitter = ref layer.Emitter;
            // If NextFloat returns values in 0..1, this gives a signed factor in -1..1, so each
            // "base + variance * randomValue" below spreads evenly around the base value.
            float randomValue = 1 - random.NextFloat() * 2;

            // For example, LifeTime 2 and LifeTimeVariance 0.5 give a lifetime between 1.5 and 2.5
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            // The particle starts at keyframe 0 with age 0; callers run NextKeyFrame right after,
            // which moves the index to 1 and sets the rates toward it.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Places the emit point between the context's current and previous positions by delta.
            // Delta 0 uses Position, and delta 0.25 moves a quarter of the way back toward
            // PrevPosition, so particles emitted earlier in a frame sit nearer where the emitter
            // was.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out position);
            Vector2D.Multiply(position, delta, out position);
            Vector2D.Add(emitterContext.Position, position, out particle->EmitPosition);
            // The temporary position vector is reused here: the emit point was already stored, and
            // Emit now overwrites it with the shape offset.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // The random values in variance.X and variance.Y are kept and reused below to choose
            // the color mask pixel, so the mask color matches the position jitter.
            variance.X = random.NextFloat();
            position.X += (variance.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            position.Y += (variance.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, with no translation, because Position
            // is an offset from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction is taken from the untransformed offset shifted by DirectionOrigin. An
            // exactly zero vector is left unnormalized, so that particle gets no emit speed and
            // keeps only the inherited velocity added below.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(position, out position);
            }

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            randomValue = 1 - random.NextFloat() * 2;
            // Speed scales the unit direction, so the starting velocity has magnitude Speed ±
            // SpeedVariance before inheritance.
            float speed = emitter.Speed + emitter.SpeedVariance * randomValue;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            randomValue = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;

            // Inherited velocity is added after speed scaling and is not passed through the
            // transform.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The pixel index truncates toward zero. With Width 64 and variance.X 0.5, ix is
            // (int)31.5 = 31, and the row-major offset is ix + iy * Width.
            int ix = (int)(variance.X * (emitter.ColorMaskImageSize.Width - 1));
            int iy = (int)(variance.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* ptr = (uint*)emitter.ColorMaskImage;
            ptr += ix + iy * emitter.ColorMaskImageSize.Width;

            Color color = *(Color*)ptr;
            ColorF colorMask = new ColorF(color);

            randomValue = 1 - random.NextFloat() * 2;
            // Example: keyframe R 1, mask R 0.5, ColorInheritance 0.25 and context R 0 give 0.5 *
            // 0.75 + 0 * 0.25 = 0.375, before ± ColorVariance.R.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored per particle so NextKeyFrame can apply the same mask to every
            // later keyframe color.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1 - random.NextFloat() * 2;
            // Size uses no color mask; only the inheritance blend and variance apply.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            // RenderSizeX begins equal to SizeX. StepParticle later rebuilds it from SizeX each
            // step and adds turbulence only to the render value.
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomValue;
            randomValue = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;
            randomValue = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so a frame time of 16 becomes 0.016 seconds for every
            // rate and physics step.
            float timeInSeconds = frameTime * 0.001f;
            float frameTimeInv = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned for the whole update so particle pointers into it stay valid.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)buffer;
                Layer deathLayer = layer.DeathLayer;

                // The stack context is filled once per frame with scaled gravity, scaled wind and
                // the layer's total elapsed time, and it is shared by every StepParticle call
                // below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Particles still inside their current keyframe segment are integrated. The
                    // rest move to the next segment or die; kept ones are stepped on the revisit.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // A particle with no next keyframe leaves an emitter on the death
                            // layer, copied from its render position, velocity, color and rendered
                            // size.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // Setting PrevPosition equal to Position makes the interpolation in
                            // InitParticle place every death-layer particle at the same point.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;

                            // The initial burst does not depend on the probability roll below. A
                            // failed roll only blocks rate-based emission.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            // The dead particle's lifetime becomes the time base for the death
                            // layer's StartEmitTimePercent and EndEmitTimePercent window.
                            emitterContext.LifeTime = particles[i].LifeTime;
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last particle is copied over slot i and the count
                            // shrinks. This is constant time but does not keep particle order.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // After a loopback reset to age 0, this leaves ElapsedTime at minus
                            // the frame time, so the revisit brings it back to exactly 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Stepping back one index re-runs the same slot: it either holds the
                        // particle just given its next keyframe, which is then aged again by the
                        // frame time taken back above, so that time counts once, or, after a
                        // removal, the particle moved in from the end of the array.
                        i--;
                    }
                }

                // Prepare is called once, before any Emit call in the two emission passes.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterInstances = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The configured limit is clamped to the layer's Capacity, so the emission loops
                // never write past that many particle slots.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterInstances[i];

                    // Burst particles are created until the context's remaining count runs out or
                    // the limit is hit. Any remainder stays in EmitParticleCount for the next
                    // frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 places burst particles at the context's current position.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        // NextKeyFrame's result is not checked here. Burst particles are added
                        // after the aging pass, so they are first aged and moved on the next
                        // Update.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the interval in seconds between particles, not a count
                // per second: EmitCount collects time and each particle uses up one interval.
                float emissiveRate = emitterEnvironment.EmissionRate;

                if (emissiveRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterInstances[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits with no time limit; otherwise
                        // it stops once its own elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The emit window is checked only when it differs from the full 0..1
                            // range. For example, 0.2 and 0.8 with a context LifeTime of 2 allow
                            // emission between 0.4 and 1.6 seconds.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                // Skipping here leaves EmitCount unchanged, so time spent outside
                                // the window does not build up into a later burst.
                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                {
                                    continue;
                                }
                            }

                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            while (emitCount >= emissiveRate && layer.ParticlesCount < particleLimit)
                            {
                                // Example: EmissionRate 0.01, a stored EmitCount of 0.004 and a
                                // frame of 0.016 give 0.02. That is enough for two particles, with
                                // leftovers 0.01 and 0, and stores 0.
                                emitCount -= emissiveRate;

                                // The leftover time divided by the frame time becomes the
                                // interpolation delta. With 0.01 left in a 0.016 frame, delta is
                                // 0.625, placing the particle 62.5% of the way back toward the
                                // previous position.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * frameTimeInv);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The new particle is stepped for its leftover time, so
                                    // particles emitted earlier in the frame have already moved
                                    // further.
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the particle limit stopped the loop. The
                            // modulo drops whole intervals so no backlog builds while the layer is
                            // full; for example, 0.035 with a rate of 0.01 becomes 0.005.
                            if (emitCount >= emissiveRate)
                            {
                                emitCount %= emissiveRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of its target
        /// keyframe. KeyFrameIndex already points at that target after NextKeyFrame. With LifeTime
        /// 2 and a target StartTimePercent of 0.5, it returns true until the age reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the given scale vector once per frame, instead of once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by the given time: linear property rates first, then forces and
        /// velocity, then render-only blend and turbulence that are rebuilt from Position each step
        /// and do not build up over time.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D physicsAffect = Vector2D.Zero;

            // Radial and tangential acceleration act relative to the offset from EmitPosition. At
            // an offset of exactly zero there is no direction to normalize, so they are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D norm);
                // (x, y) becomes (y, -x), a quarter-turn of the outward normal; for example, (1,
                // 0) becomes (0, -1).
                Vector2D tan = new Vector2D(norm.Y, -norm.X);

                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                tan.X *= particle->TangentialAccel;
                tan.Y *= particle->TangentialAccel;

                physicsAffect.X = norm.X + tan.X;
                physicsAffect.Y = norm.Y + tan.Y;
            }

            physicsAffect.X += context->Gravity.X;
            physicsAffect.Y += context->Gravity.Y;

            Vector2D magneticAffect;
            // Magnetic pull grows linearly with the distance between the particle's position and
            // MagneticPoint, like a spring toward that point.
            magneticAffect.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAffect.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(physicsAffect, magneticAffect, out physicsAffect);

            Vector2D airResistanceAffect;
            // Air resistance opposes the current velocity in proportion to it.
            airResistanceAffect.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAffect.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(physicsAffect, airResistanceAffect, out physicsAffect);

            // Velocity is updated before position, and the new velocity is then used to move the
            // particle.
            particle->Direction.X += physicsAffect.X * timeInSeconds;
            particle->Direction.Y += physicsAffect.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and never enters the velocity, so air resistance
            // does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with the age fraction. It moves the render position toward
            // BlendPosition by this factor through Vector2D.Mix, without changing Position.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            int turbulenceMapImageSizeWidth = physicsEnvironment.TurbulenceMapImageSize.Width;
            int turbulenceMapImageSizeHeight = physicsEnvironment.TurbulenceMapImageSize.Height;

            // Turbulence sample coordinates come from the render position, shifted over time by
            // TurbulenceEvolution, truncated to integers and folded to be non-negative.
            int acessX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int acessY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            acessX = acessX < 0 ? -acessX : acessX;
            acessY = acessY < 0 ? -acessY : acessY;

            int quoX = acessX / turbulenceMapImageSizeWidth;
            int quoY = acessY / turbulenceMapImageSizeHeight;

            int resX = acessX - quoX * turbulenceMapImageSizeWidth;
            int resY = acessY - quoY * turbulenceMapImageSizeHeight;

            // Odd tiles are mirrored so the map repeats without seams. With width 100, coordinate
            // 250 gives tile 2 and column 50, while 150 gives tile 1 and column 50 + (99 - 100) =
            // 49, which is 99 - 50.
            resX += (turbulenceMapImageSizeWidth - 1 - (resX << 1)) * (quoX & 1);
            resY += (turbulenceMapImageSizeHeight - 1 - (resY << 1)) * (quoY & 1);

            // Turbulence fades in over TurbulenceFadeInTime. With a fade time of 0.5 and an age of
            // 0.25, the strength is 0.5, and it is capped at 1.
            float turbulenceAffectAlpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceAffectAlpha > 1)
            {
                turbulenceAffectAlpha = 1;
            }

            byte* turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulenceValue;
            turbulenceValue.X = turbulenceMapImage[resX + resY * turbulenceMapImageSizeWidth];
            // The Y component is read from the vertically flipped row, so a single one-byte map
            // yields two different values.
            turbulenceValue.Y = turbulenceMapImage[resX + (turbulenceMapImageSizeHeight - 1 - resY) * turbulenceMapImageSizeWidth];

            // Bytes are mapped from 0..255 to -1..1: 0 becomes -1 and 255 becomes 1.
            Vector2D.Multiply(turbulenceValue, 1.0f / 255 * 2, out turbulenceValue);
            Vector2D.Subtract(turbulenceValue, 1, out turbulenceValue);

            Vector2D turbulenceAffect;
            Vector2D.Multiply(turbulenceValue, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffectAlpha, out turbulenceAffect);
            // Turbulence shifts only the render position, so it does not build up in the simulated
            // path.
            Vector2D.Add(particle->RenderPosition, turbulenceAffect, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceAffectAlpha;
            particle->RenderSizeX += turbulenceValue.X * turbulenceAffectSize;

            // Negative turbulence can push the rendered size below zero, so it is clamped to 0.
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // At the last keyframe a particle either dies (false) or, when the emitter loops back,
            // restarts its age and keyframe index from zero. A particle with no lifetime dies even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags come from the keyframe being left and choose which properties animate in
            // this segment. Unflagged properties get a rate of 0 and keep their value.
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            float nextTimeInverted, randomValue;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the time left until the target keyframe starts. Each rate is
            // (target - current) times this value; for example, alpha going from 1 to 0 with 1.0 s
            // left gives DeltaColorA = -1 per second.
            nextTimeInverted = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                // The target color is scaled by the particle's stored mask, the same way its
                // starting color was.
                float nextColorR = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (nextColorR + nextKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * nextTimeInverted;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                float nextColorG = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (nextColorG + nextKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * nextTimeInverted;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                float nextColorB = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (nextColorB + nextKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * nextTimeInverted;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                float nextColorA = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (nextColorA + nextKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * nextTimeInverted;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * nextTimeInverted;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randomValue - particle->Rotate) * nextTimeInverted;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // One random value is drawn here and used by whichever branch below runs.
            randomValue = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed is chosen so that Frame reaches the target
                // frame when the segment ends. Otherwise the emitter's base speed is drawn again
                // with variance for each segment.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomValue - particle->Frame) * nextTimeInverted;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }
}
