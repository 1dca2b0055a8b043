/*
 * Advances one 2D particle layer by one frame and emits its new particles, all in a flat struct
 * buffer pinned from layer.ParticlesData. Update first ages each live particle. A particle that
 * reaches its target keyframe gets new rates from NextKeyFrame and is run again. One that runs out
 * of keyframes is removed and seeds an emitter context on the death layer. Then come fixed bursts
 * and rate-based emission, up to a particle limit. Each new particle must pass through
 * InitParticle and then NextKeyFrame before StepParticle, because StepParticle only applies the
 * per-second deltas that NextKeyFrame computes.
 */
using Evtero.Utils;
using System;
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Works on particles of type Particle15974472, kept back to back in the layer's byte buffer
    /// and tracked by layer.ParticlesCount.
    /// </summary>
    public class LayerUpdater2146682366 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle. Update reinterprets layer.ParticlesData as an array of this
        /// struct, so the two must agree.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle15974472); }
        }
        /// <summary>
        /// Fills a fresh particle slot from the emitter settings, keyframe 0 and the emitting
        /// context. delta places the spawn point between the context's current position (0) and its
        /// previous position (1). It leaves the per-second deltas unset, so NextKeyFrame must
        /// follow.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D v2;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat to 1 - 2r, so for r between 0 and 1 the factor runs from 1 down to -1
            // and the variance applies symmetrically around the base value.
            float variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D deltaPosition;
            // Interpolates backwards along the emitter's path for this frame. With Position
            // (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition is (7.5,0).
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(deltaPosition, delta, out deltaPosition);
            Vector2D.Add(emitterContext.Position, deltaPosition, out particle->EmitPosition);
            // The emitter function yields a local offset, which then gets uniform jitter within
            // ±PositionVariance and the emitter's offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            // v2 keeps the two raw draws because the same values later pick the color mask pixel,
            // which ties the mask color to where the jitter placed the particle.
            v2.X = random.NextFloat();
            position.X += (v2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            v2.Y = random.NextFloat();
            position.Y += (v2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied. Position is an offset from EmitPosition
            // and has no translation of its own.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The unit direction is rotated by the same matrix as the
            // position, then scaled by the sampled speed, so Direction holds a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float x, out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // Adds a share of the emitting context's velocity. A SpeedInheritance of 0 ignores it
            // and 1 adds all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Scales the 0..1 draws to pixel indices, truncating. For a width of 64 and v2.X of
            // 0.5, px is (int)31.5 = 31.
            int px = (int)(v2.X * (emitter.ColorMaskImageSize.Width - 1));
            int py = (int)(v2.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as one 32-bit ARGB value per pixel, row-major, with a stride of
            // Width pixels.
            uint* p = (uint*)emitter.ColorMaskImage;
            p += px + py * emitter.ColorMaskImageSize.Width;
            Color c;
            c.Argb = *p;
            ColorF mask;
            // Each channel is brought from 0..255 to 0..1 and stored as ColorMask*, so
            // NextKeyFrame can scale every later keyframe color by the same mask.
            mask.R = c.R * (1.0f / 255);
            mask.G = c.G * (1.0f / 255);
            mask.B = c.B * (1.0f / 255);
            mask.A = c.A * (1.0f / 255);
            // Each channel draws its own variance. The draws follow a fixed order, so inserting or
            // reordering a draw shifts every value drawn after it.
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = mask.R;
            particle->ColorR *= mask.R;
            // Linear blend toward the context color. With a masked value of 0.8, a context value
            // of 0.2 and ColorInheritance 0.5, the result is 0.5 before variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = mask.G;
            particle->ColorG *= mask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = mask.B;
            particle->ColorB *= mask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = mask.A;
            particle->ColorA *= mask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Sizes follow the same pattern as colors but without the mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Frame starts at keyframe 0's frame. FrameSpeed here is the emitter's rate, which
            // NextKeyFrame replaces straight after.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length. It turns a leftover time into the 0..1 fraction
            // InitParticle uses to place a particle along the emitter's path.
            float fixedFrameRateRatio = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pins the byte buffer so it can be indexed as particle structs for the whole update.
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)buffer;
                Layer deathLayer = layer.DeathLayer;
                // Per-frame physics values: layer time plus gravity and wind already multiplied by
                // scale, so StepParticle doesn't rescale them per particle.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                // ParticlesCount and i both change inside the loop, so the bound is re-read on
                // each pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before its target keyframe's start time: the particle is simply
                    // integrated for the whole frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                        continue;
                    }
                    // The particle has crossed its target keyframe. NextKeyFrame either retargets
                    // it or reports that no keyframe is left.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        // A finished particle hands its final render position, velocity, color and
                        // render size to a new emitter context on the death layer.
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
                        // The child fires InitialParticleCount particles through the burst loop,
                        // whatever its probability roll. EmitCount starts with no leftover time,
                        // and LifeTime sets the child's emission window.
                        emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext.EmitCount = 0;
                        emitterContext.LifeTime = particles[i].LifeTime;
                        // EmitProbability decides whether the child emitter starts at time 0.
                        // Otherwise ElapsedTime is pushed as far negative as a float allows, and
                        // the rate loop skips a context below zero.
                        emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                        // Swap-remove: the last particle fills slot i, so order is not kept, and
                        // the loop revisits slot i to process the moved particle.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes this frame's time back out, because the revisit through
                        // ProcessLifeTime adds it again. The particle is aged once per frame, not
                        // twice.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    // Revisits the same slot: the retargeted particle, or the one swapped in.
                    i--;
                }
                // Runs once per frame before any InitParticle below calls Emit with the same
                // parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The configured limit is clamped to Capacity, so neither emission loop writes
                // past the particles the layer holds.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                // Burst emission: each context's pending EmitParticleCount is drained until the
                // limit is hit. Anything left stays pending for the next frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 places burst particles at the context's current position. They
                        // are not aged or stepped until the next frame.
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                var emitterEnvironment = layer.EmitterEnvironment;
                // EmissionRate acts as the interval in seconds between particles: time is taken
                // from the accumulator in steps of this size.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        float elapsedTime;
                        // The context's time advances even when it is skipped. A Duration of -1
                        // means no end.
                        if ((emitterContext.ElapsedTime += timeInSeconds) > emitterEnvironment.Duration && emitterEnvironment.Duration != -1)
                        {
                            continue;
                        }
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // The window is only checked when it is narrowed. With LifeTime 2, Start
                        // 0.25 and End 0.5, emission runs from 0.5 s to 1 s of the context's time.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float minimun = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float maximun = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < minimun || emitterContext.ElapsedTime > maximun)
                            {
                                continue;
                            }
                        }
                        // EmitCount holds the leftover seconds from earlier frames, not a count.
                        elapsedTime = emitterContext.EmitCount + timeInSeconds;
                        // Each pass emits one particle. After the subtraction, elapsedTime is how
                        // long before the frame's end that particle was born. With an interval of
                        // 0.005, a frame of 0.016 and no leftover, the passes give 0.011, 0.006
                        // and 0.001, and 0.001 is carried over.
                        while (elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedTime -= emissionRate;
                            // Older births sit closer to PrevPosition. 0.011 / 0.016 gives delta
                            // 0.6875.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, elapsedTime * fixedFrameRateRatio);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, elapsedTime);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only happens when the limit stopped the loop. The backlog is cut to
                        // under one interval rather than kept: 0.016 with an interval of 0.005
                        // becomes 0.001.
                        if (elapsedTime >= emissionRate)
                        {
                            elapsedTime %= emissionRate;
                        }
                        emitterContext.EmitCount = elapsedTime;
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and reports whether it is still before its target keyframe. With
        /// LifeTime 2 and StartTimePercent 0.5, that holds until ElapsedTime reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are multiplied by scale once per frame into the shared context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Moves a particle forward by timeInSeconds: linear color, size and frame changes, then
        /// velocity and position, then the render-only offsets of blend, bezier and turbulence.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            // The deltas are per-second rates set by NextKeyFrame, so the values reach the
            // keyframe targets at the keyframe's start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Render sizes restart from the integrated size each step, so turbulence never builds
            // up in SizeX and SizeY.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D accel = Vector2D.Zero;
            // At zero offset there is no direction to normalize, so radial and tangential
            // acceleration are left out.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialAccel;
                Vector2D tangentialAccel;
                Vector2D.Normalize(particle->Position, out radialAccel);
                // The tangent is the radial unit vector turned a quarter turn, (y, -x).
                tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;
                accel.X = radialAccel.X + tangentialAccel.X;
                accel.Y = radialAccel.Y + tangentialAccel.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            Vector2D magneticAccel;
            // Pulls toward MagneticPoint in proportion to the distance from the particle's
            // unblended position, like a spring.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(accel, magneticAccel, out accel);
            Vector2D airResistanceAccel;
            // Drag opposes velocity and grows linearly with it.
            airResistanceAccel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAccel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(accel, airResistanceAccel, out accel);
            // Velocity is updated first, and position then uses the new velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly and leaves velocity untouched, so it adds no momentum.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from the physics state each step. The offsets below only
            // affect rendering.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The blend toward BlendPosition grows with the fraction of lifetime elapsed, scaled
            // by BlendAlphaMultiplier.
            float multiplier = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, multiplier, out particle->RenderPosition);
            // Bezier offset sampled at the fraction of lifetime elapsed: 0 at birth, 1 at
            // LifeTime.
            float interpolation = particle->ElapsedTime / particle->LifeTime;
            Vector2D cubicBezierPosition;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, interpolation, out cubicBezierPosition);
            Vector2D.Add(particle->RenderPosition, cubicBezierPosition, out particle->RenderPosition);
            // The sample point drifts over layer time by TurbulenceEvolution, which animates the
            // field.
            int turbulenceMapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int turbulenceMapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Mirrored at zero, so negative coordinates reuse the positive side of the map.
            turbulenceMapX = turbulenceMapX < 0 ? -turbulenceMapX : turbulenceMapX;
            turbulenceMapY = turbulenceMapY < 0 ? -turbulenceMapY : turbulenceMapY;
            // Tile index and position within the tile. Odd tiles are mirrored below so adjacent
            // tiles meet without a seam.
            int turbulenceImageX = turbulenceMapX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int turbulenceImageY = turbulenceMapY / physicsEnvironment.TurbulenceMapImageSize.Height;
            turbulenceMapX = turbulenceMapX - turbulenceImageX * physicsEnvironment.TurbulenceMapImageSize.Width;
            turbulenceMapY = turbulenceMapY - turbulenceImageY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // On odd tiles x becomes Width-1-x. With Width 64 and x 70, the tile is 1, the
            // remainder 6, and the result 57.
            turbulenceMapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceMapX << 1)) * (turbulenceImageX & 1);
            turbulenceMapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceMapY << 1)) * (turbulenceImageY & 1);
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age, then
            // stays at full strength.
            float multiplier1 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (multiplier1 > 1) multiplier1 = 1;
            byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulenceValue;
            // The map is one byte per pixel.
            turbulenceValue.X = turbulenceMap[turbulenceMapY * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceMapX];
            // Y reads the same map at the vertically mirrored row, so both axes come from one
            // image.
            turbulenceValue.Y = turbulenceMap[((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceMapY) * physicsEnvironment.TurbulenceMapImageSize.Width) + turbulenceMapX];
            // 0..255 is mapped to -1..1: 0 gives -1, 255 gives 1.
            Vector2D.Multiply(turbulenceValue, 2 / 255.0f, out turbulenceValue);
            Vector2D.Subtract(turbulenceValue, 1, out turbulenceValue);
            Vector2D turbulencePostion;
            Vector2D.Multiply(turbulenceValue, physicsEnvironment.TurbulenceAffectPosition * multiplier1, out turbulencePostion);
            Vector2D.Add(particle->RenderPosition, turbulencePostion, out particle->RenderPosition);
            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * multiplier1;
            // Render sizes are floored at 0 so turbulence cannot make them negative.
            particle->RenderSizeX += turbulenceValue.X * turbulenceAffectSize;
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            particle->RenderSizeY += turbulenceValue.Y * turbulenceAffectSize;
            if (particle->RenderSizeY < 0) particle->RenderSizeY = 0;
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates that reach
        /// that keyframe's values at its start time. Returns false when the last keyframe is
        /// reached and looping does not apply.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // KeyFrameIndex is the keyframe being approached, so sitting on the last one means
            // there is nothing further to approach.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping restarts the keyframe timeline from time 0 but keeps the current colors
                // and sizes, which become the starting point toward keyframe 1.
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                else
                {
                    return false;
                }
            }
            // The flags of the keyframe being left decide which properties change on the way to
            // the next one.
            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags keyframe0UpdateFlags = keyframe0.UpdateFlags;
            particle->KeyFrameIndex++;
            float multiplier1, variance;
            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the new target. With LifeTime 2, StartTimePercent
            // 0.25 and ElapsedTime 0, that is 1 / 0.5 = 2.
            multiplier1 = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((keyframe0UpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                // The target is masked the same way InitParticle masked keyframe 0. Going from 0.2
                // to 0.8 with mask 1 and multiplier 2 gives 1.2 per second, which reaches 0.8
                // after 0.5 s.
                float colorR = keyframe1.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (colorR + keyframe1.ColorVariance.R * variance - particle->ColorR) * multiplier1;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((keyframe0UpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                float colorG = keyframe1.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (colorG + keyframe1.ColorVariance.G * variance - particle->ColorG) * multiplier1;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((keyframe0UpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                float colorB = keyframe1.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (colorB + keyframe1.ColorVariance.B * variance - particle->ColorB) * multiplier1;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((keyframe0UpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                float colorA = keyframe1.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (colorA + keyframe1.ColorVariance.A * variance - particle->ColorA) * multiplier1;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((keyframe0UpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * variance - particle->SizeX) * multiplier1;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((keyframe0UpdateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyframe1.Size.Y + keyframe1.SizeVariance.Y * variance - particle->SizeY) * multiplier1;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            // Drawn before the flag check, so the random sequence advances the same way whichever
            // branch runs.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((keyframe0UpdateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * variance - particle->Frame) * multiplier1;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            // Returning true tells Update to revisit the particle and tells the emission loop to
            // keep it.
            return true;
        }
    }
}
