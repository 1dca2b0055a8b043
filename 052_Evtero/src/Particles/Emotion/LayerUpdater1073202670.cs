/*
 * Simulates one particle layer per frame over a flat buffer of Particle16236616 records. Update
 * runs three passes in order: it steps or retires live particles, then drains each emitter's
 * pending burst count, then emits more particles from the emission rate. InitParticle sets a new
 * particle's start values, and NextKeyFrame gives it per-second deltas toward its next keyframe.
 * ProcessLifeTime ages the particle and tests it against the end of its keyframe segment, while
 * StepParticle applies the deltas, the physics and turbulence. A particle that runs out of
 * keyframes is swap-removed and leaves a death emitter on layer.DeathLayer that carries its
 * position, velocity, colour, size and lifetime.
 */
using System;
using System.Runtime.CompilerServices;

#nullable enable
#pragma warning disable CS0169, CS1591, IDE0049, IDE0060, IDE1006, IDE1005
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073202670 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is the same stride Update uses when it casts
        /// ParticlesData to a Particle16236616 pointer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills *particle from the layer's emitter settings, keyframe 0 and the emitter context;
        /// delta is the fraction of the frame that has not yet passed at the moment of emission and
        /// is used to move the start point back toward PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616 * particle, float delta)
        {
            Vector2D r;
            Vector2D v;
            ref var e = ref layer.Emitter;
            // Each variance is scaled by t = 1 - 2x, where x comes from NextFloat, so x = 0 gives
            // +1, x = 0.5 gives 0, and values near 1 give close to -1.
            float t = 1 - (random.NextFloat() * 2);

            particle->LifeTime = e.LifeTime + (e.LifeTimeVariance * t);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            
            Vector2D emitPositionDelta = default;
            // Interpolates the emit point: Position + (PrevPosition - Position) * delta, so delta
            // 0 gives the current position and delta 0.5 gives the midpoint of the emitter's
            // movement over this frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPositionDelta);
            Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out v);
            // r.X and r.Y are kept past the jitter, because the colour-mask pixel is read from the
            // same coordinates further down, which ties a particle's colour to its offset inside
            // the variance box.
            r.X = random.NextFloat();
            v.X += ((r.X * 2) - 1) * e.PositionVariance.X;
            v.X += e.EmitterPosition.X - origin.X;
            r.Y = random.NextFloat();
            v.Y += ((r.Y * 2) - 1) * e.PositionVariance.Y;
            v.Y += e.EmitterPosition.Y - origin.Y;

            // Only the linear 2x2 part of the transform is applied, and it is applied to the
            // offset alone; EmitPosition stays in untransformed emitter space.
            particle->Position.X = transform.A * v.X + transform.B * v.Y;
            particle->Position.Y = transform.C * v.X + transform.D * v.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The velocity direction is the untransformed offset plus DirectionOrigin, normalised
            // to unit length; a zero sum is left as zero, so such a particle starts with no speed
            // of its own and only the inherited emitter velocity added below.
            v.X += e.DirectionOrigin.X;
            v.Y += e.DirectionOrigin.Y;
            if (v.X != 0 || v.Y != 0)
            {
                Vector2D.Normalize(in v, out v);
            }
            particle->Direction.X = transform.A * v.X + transform.B * v.Y;
            particle->Direction.Y = transform.C * v.X + transform.D * v.Y;

            t = 1 - (random.NextFloat() * 2);
            float s = e.Speed + (e.SpeedVariance * t);
            particle->Direction.X *= s;
            particle->Direction.Y *= s;

            t = 1 - (random.NextFloat() * 2);
            particle->RadialAccel = e.RadialAccel + (e.RadialAccelVariance * t);

            t = 1 - (random.NextFloat() * 2);
            particle->TangentialAccel = e.TangentialAccel + (e.TangentialAccelVariance * t);

            // Adds a SpeedInheritance share of the emitter's own velocity, so 0 ignores the
            // emitter's motion and 1 carries all of it over.
            particle->Direction.X += emitterContext.Direction.X * e.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * e.SpeedInheritance;

            // Maps r in [0,1) to a pixel, for example Width 100 and r.X 0.5 give column 49; the
            // pixel is then read row-major as ix + iy * Width from a 32-bit ARGB image.
            int ix = (int)(r.X * (e.ColorMaskImageSize.Width - 1));
            int iy = (int)(r.Y * (e.ColorMaskImageSize.Height - 1));
            uint* imagePixels = (uint*)e.ColorMaskImage;
            imagePixels += ix + iy * e.ColorMaskImageSize.Width;
            var imagePixel = new Color { Argb = *imagePixels };
            // Divides each 0..255 channel by 255 to get a 0..1 multiplier.
            var imageColorMask = new ColorF { R = imagePixel.R * 0.003921569f, G = imagePixel.G * 0.003921569f, B = imagePixel.B * 0.003921569f, A = imagePixel.A * 0.003921569f };

            t = 1 - (random.NextFloat() * 2);
            // The red channel becomes the keyframe colour times the mask, mixed with the emitter
            // colour by ColorInheritance (0.25 gives 0.75 * own + 0.25 * emitter), then jittered.
            // The mask is stored so NextKeyFrame can apply it to later keyframe targets too.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = imageColorMask.R;
            particle->ColorR *= imageColorMask.R;
            particle->ColorR = particle->ColorR * (1 - e.ColorInheritance) + emitterContext.Color.R * e.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;
            
            t = 1 - (random.NextFloat() * 2);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = imageColorMask.G;
            particle->ColorG *= imageColorMask.G;
            particle->ColorG = particle->ColorG * (1 - e.ColorInheritance) + emitterContext.Color.G * e.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;
            
            t = 1 - (random.NextFloat() * 2);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = imageColorMask.B;
            particle->ColorB *= imageColorMask.B;
            particle->ColorB = particle->ColorB * (1 - e.ColorInheritance) + emitterContext.Color.B * e.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1 - (random.NextFloat() * 2);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = imageColorMask.A;
            particle->ColorA *= imageColorMask.A;
            particle->ColorA = particle->ColorA * (1 - e.ColorInheritance) + emitterContext.Color.A * e.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            t = 1 - (random.NextFloat() * 2);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - e.SizeInheritance) + emitterContext.Size.X * e.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            // RenderSize starts equal to Size; StepParticle recomputes it each step and adds
            // turbulence only to the render copy.
            particle->RenderSizeX = particle->SizeX;

            t = 1 - (random.NextFloat() * 2);
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - e.SizeInheritance) + emitterContext.Size.Y * e.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * t;
            particle->RenderSizeY = particle->SizeY;

            t = 1 - (random.NextFloat() * 2);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * t;

            t = 1 - (random.NextFloat() * 2);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            t = 1 - (random.NextFloat() * 2);
            // NextKeyFrame, which Update always calls right after this method, overwrites this
            // FrameSpeed value.
            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * t;
        }

        public override unsafe void Update(
            Layer layer,
            Evtero.Utils.XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime
        )
        {
            // frameTime is in milliseconds: 16 ms gives dt 0.016 s and idt 62.5, and idt turns a
            // leftover time into a fraction of the frame.
            float dt = frameTime * 0.001f;
            float idt = (1 / dt);
            // The layer's running time drives how far the turbulence map has scrolled.
            layer.ElapsedTime += dt;

            // Pins the managed byte array so the particle pointers stay valid for the whole
            // update.
            fixed (byte* layerParticlesData = layer.ParticlesData)
            {
                var particles = (Particle16236616*)layerParticlesData;
                var deathLayer = layer.DeathLayer;

                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled per component by scale once per frame, not once per
                // particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                #region Step Particles and Dead

                // ParticlesCount changes inside this loop, because a dead particle is
                // swap-removed, so the bound is read again on every pass.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // ProcessLifeTime has already added dt here; true means the particle is still
                    // inside its current keyframe segment.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
                    {
                        // alive, step ...
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], dt);
                    }
                    else
                    {
                        // The particle has passed the end of its segment. NextKeyFrame either
                        // starts the next segment or, at the last keyframe without Loopback,
                        // reports death.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // dead, emit a dead emitter ...
                            ref var emitterContext = ref deathLayer.AddEmitter();
                            // PrevPosition equals Position, so particles the death emitter sends
                            // out have no start-point interpolation along a path.
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            // The death layer's burst size is queued as pending emissions, which
                            // the burst pass of the death layer's own update sends out.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            // The particle's lifetime becomes the emitter's lifetime, and the
                            // StartEmitTimePercent and EndEmitTimePercent window is measured
                            // against it.
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A death emitter whose roll fails gets ElapsedTime float.MinValue.
                            // The rate loop skips a context below zero, so it never emits by rate;
                            // it can still emit its InitialParticleCount burst.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? default : float.MinValue;

                            // move the last particle into this slot
                            layer.ParticlesCount--;
                            // Moves the last live particle into the freed slot; when i was the
                            // last index, this copies the slot onto itself and the loop ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's dt so the re-run of this slot ages the
                            // particle again against the new segment; after a loopback this gives
                            // -dt, which returns to 0 on the re-run.
                            particles[i].ElapsedTime -= dt;
                        }
                        // Runs slot i again: either it now holds the moved particle, which has not
                        // been stepped yet, or the same particle must be tested against its new
                        // segment, which can cross several keyframes in one frame.
                        i--;
                    }
                }

                #endregion

                #region Initailze Emit Immediately Particles

                // Called once per frame before any InitParticle call in this update reaches
                // EmitterFunction.Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitters = layer.EmitterContexts;
                // ParticleLimit is cast to uint and capped at Capacity, so the buffer index never
                // goes past the layer's capacity; a negative limit wraps to a large value and is
                // then capped.
                uint maxParticlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticlesCount > layer.Capacity)
                {
                    maxParticlesCount = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref var emitterContext = ref emitters[i];
                    // Burst pass: pending counts are drained until the limit is hit, and whatever
                    // is left stays queued for later frames. These particles use delta 0, so they
                    // start at the current position and are not stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticlesCount)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        // Advances from keyframe 0 and sets the deltas toward keyframe 1.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]); // to next key frame
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                #endregion

                #region Emit

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate is the number of seconds between emissions per context, not a count
                // per second; 0 or less turns off rate emission.
                if (emissionRate > 0)
                {
                    uint li, lc = (uint)layer.EmittersCount;
                    for (li = 0; li < lc; ++li)
                    {
                        ref var emitterContext = ref emitters[li];

                        float newElapsedTime = (emitterContext.ElapsedTime += dt);
                        // A context that failed its probability roll never emits over time.
                        if (newElapsedTime < 0) continue;
                        // Duration -1 means no time limit; otherwise a context goes quiet once its
                        // elapsed time passes Duration.
                        if (emitterEnvironment.Duration != -1 && newElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        else if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            // The window is only checked when it differs from the full 0..1 range.
                            // For example, LifeTime 4 with percents 0.25 and 0.5 lets the context
                            // emit only between 1 s and 2 s.
                            float startEmitTime = (emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime);
                            float endEmitTime = (emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime);
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // Carried-over time plus this frame. For example, rate 0.01, carry 0.005
                        // and dt 0.016 give 0.021, which emits two particles with leftovers 0.011
                        // and 0.001 and keeps 0.001.
                        float EmitCount = emitterContext.EmitCount + dt;
                        while (EmitCount >= emissionRate && layer.ParticlesCount < maxParticlesCount)
                        {
                            EmitCount -= emissionRate;
                            // EmitCount * idt is the share of the frame still left after this
                            // emission: 0.011 / 0.016 ≈ 0.69, so the particle starts about 69% of
                            // the way back toward PrevPosition.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], EmitCount * idt);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time so particles emitted
                            // earlier in the frame are already further along. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, EmitCount);
                            // A particle that is not kept leaves ParticlesCount unchanged, so the
                            // next emission writes into the same slot.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], EmitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stopped the loop early, the backlog is cut down to less
                        // than one interval. For example, 0.035 at rate 0.01 becomes 0.005, so
                        // saved-up time does not cause a spike later.
                        if (EmitCount >= emissionRate)
                        {
                            EmitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = EmitCount;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Ages the particle. The current segment ends at keyframes[KeyFrameIndex].StartTimePercent
        /// * LifeTime, for example 0.5 * 2 s = 1 s, and the method returns true while ElapsedTime
        /// is still below that.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Component-wise product, so a negative scale component mirrors the force on that
            // axis.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: it applies the linear keyframe deltas,
        /// integrates velocity and then position, and builds RenderPosition from EmitPosition +
        /// Position before adding the blend and turbulence, which are applied to the render copy
        /// only and so do not build up from frame to frame.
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

            Vector2D v = Vector2D.Zero;
            // Radial and tangential acceleration follow the particle's offset from its emit point;
            // at zero offset no direction exists, so both are left out.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D norVec = default;
                Vector2D.Normalize(in particle->Position, out norVec);
                Vector2D radialAccel = norVec;
                // (y, -x) is the unit offset turned by a quarter turn, so TangentialAccel pushes
                // the particle around its emit point.
                Vector2D tangentialAccel = new Vector2D(norVec.Y, -norVec.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                v.X = (radialAccel.X + tangentialAccel.X);
                v.Y = (radialAccel.Y + tangentialAccel.Y);
            }
            v.X += context->Gravity.X;
            v.Y += context->Gravity.Y;

            Vector2D magVec;
            // A spring-like pull toward MagneticPoint that grows with distance, measured from the
            // unblended position EmitPosition + Position.
            magVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in v, in magVec, out v);

            Vector2D conVec;
            // Linear drag against the current velocity, scaled by AirResistance.
            conVec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            conVec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in v, in conVec, out v);

            // Velocity is updated first and the new velocity then moves the position within the
            // same step.
            particle->Direction.X += v.X * timeInSeconds;
            particle->Direction.Y += v.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and never changes the stored velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend With PositionFactor
            {
                // The blend weight grows with the fraction of life used; elapsed 1 s of a 4 s life
                // with multiplier 0.5 gives 0.125.
                float t = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
                Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t, out particle->RenderPosition);
            }

            // Turbulence
            {
                int x, y;
                // The sample point scrolls over time by TurbulenceEvolution times the layer's
                // elapsed time; truncation and the absolute value make the coordinates
                // non-negative integers.
                x = (int)(particle->RenderPosition.X + (physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime));
                y = (int)(particle->RenderPosition.Y + (physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime));

                x = (x < 0) ? -x : x;
                y = (y < 0) ? -y : y;

                int w, h;
                w = x / physicsEnvironment.TurbulenceMapImageSize.Width;
                h = y / physicsEnvironment.TurbulenceMapImageSize.Height;

                // ix and iy are the offsets inside the tile, and w and h count which tile repeat
                // the point falls in.
                int ix = x - w * physicsEnvironment.TurbulenceMapImageSize.Width;
                int iy = y - h * physicsEnvironment.TurbulenceMapImageSize.Height;

                // Odd tiles are mirrored, ix becoming Width - 1 - ix, so neighbouring tiles meet
                // on the same pixel. For example, Width 64 and x 70 give w 1, ix 6, mirrored to
                // 57, and x 63 and x 64 both read column 63.
                ix += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (ix << 1)) * (w & 0b1);
                iy += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (iy << 1)) * (h & 0b1);

                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
                // age and is capped at full strength.
                float fadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                if (fadeInFactor > 1) fadeInFactor = 1;

                var image = (byte*)physicsEnvironment.TurbulenceMapImage;
                Vector2D color;
                // One byte-per-pixel map is read twice in the same column: row iy gives X, and the
                // vertically flipped row gives Y.
                color.X = (image + ix)[iy * physicsEnvironment.TurbulenceMapImageSize.Width];
                color.Y = (image + ix)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (iy)) * physicsEnvironment.TurbulenceMapImageSize.Width];
                // Maps a byte to -1..1: 0 gives -1, 255 gives +1, 128 gives about 0.004.
                Vector2D.Multiply(in color, 2 / 255.0f, out color);
                Vector2D.Subtract(in color, 1, out color);

                Vector2D pcolor = default;
                Vector2D.Multiply(in color, physicsEnvironment.TurbulenceAffectPosition * fadeInFactor, out pcolor);
                Vector2D.Add(in particle->RenderPosition, in pcolor, out particle->RenderPosition);

                float factorTAS = physicsEnvironment.TurbulenceAffectSize * fadeInFactor;
                particle->RenderSizeX += color.X * factorTAS;
                // Turbulence may shrink the render size but never below zero; the stored Size is
                // left untouched.
                if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
                
                particle->RenderSizeY += color.Y * factorTAS;
                if (particle->RenderSizeY < 0) particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Starts the next keyframe segment by turning each flagged property into a per-second rate
        /// that reaches the end keyframe's value, plus a random variance, exactly at that
        /// keyframe's start time. It returns false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last key frame: either report death, or with Loopback restart from key frame
            // 0 at elapsed time 0. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The Length < 2 test also keeps the KeyFrameIndex + 1 lookup below inside the
                // array after a loopback.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    // Loopback resets only the index and the clock; colour, size and rotation keep
                    // their current values and are animated from there toward keyframe 1.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref var beginKF = ref keyframes[particle->KeyFrameIndex];
            // The flags of the starting keyframe decide which properties change during this
            // segment; an unflagged property gets delta 0 and holds its value.
            var updateFlags = beginKF.UpdateFlags;
            particle->KeyFrameIndex++;
            float t, rn, v, x, y, z;
            ref var endKF = ref keyframes[particle->KeyFrameIndex];

            // t is one over the seconds left in the segment. For example, LifeTime 2, end percent
            // 0.5 and elapsed 0.2 leave 0.8 s, so t is 1.25, and red going from 0.2 to 1.0 gets
            // DeltaColorR 1.0 per second.
            t = 1.0f / (endKF.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // A random value is drawn only for flagged properties, so changing a keyframe's
                // flags shifts every later random draw in the stream.
                rn = 1 - (random.NextFloat() * 2);
                // The target colour is multiplied by the mask stored at init, which keeps the
                // particle's mask tint on every keyframe.
                v = endKF.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((v + endKF.ColorVariance.R * rn) - particle->ColorR) * t;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                x = endKF.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((x + endKF.ColorVariance.G * rn) - particle->ColorG) * t;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                y = endKF.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((y + endKF.ColorVariance.B * rn) - particle->ColorB) * t;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                z = endKF.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((z + endKF.ColorVariance.A * rn) - particle->ColorA) * t;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeX = ((endKF.Size.X + endKF.SizeVariance.X * rn) - particle->SizeX) * t;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeY = ((endKF.Size.Y + endKF.SizeVariance.Y * rn) - particle->SizeY) * t;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rn = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = ((endKF.Rotate + endKF.RotateVariance * rn) - particle->Rotate) * t;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw is made every time, and it is used both for the frame target's variance
            // and for a fresh speed roll.
            rn = 1 - (random.NextFloat() * 2);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame at the segment's end; without it, the speed is rolled again from the
                // emitter settings.
                particle->FrameSpeed = ((endKF.Frame + endKF.FrameVariance * rn) - particle->Frame) * t;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * rn);
            }

            return true;
        }
    }

}
#pragma warning restore CS0169, CS1591, IDE0049, IDE0060, IDE1006, IDE1005
