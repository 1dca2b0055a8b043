/*
 * Advances and emits the particles of one layer, whose records live as raw Particle7848008 values
 * in the layer's byte buffer. Update first ages every live particle: ProcessLifeTime moves it
 * toward its current target keyframe, and StepParticle integrates color, size, rotation, frame and
 * motion. When a target is reached, NextKeyFrame either sets new per-second rates for the next
 * keyframe segment or ends the particle, which is then overwritten by the last one. Update then
 * emits burst particles for each emitter context and, when EmissionRate is positive, time-based
 * ones, each set up by InitParticle followed by NextKeyFrame. All randomness comes from the one
 * XorshiftRandom, so the order of draws fixes the results for a given seed.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// One particle record, read in place from the layer's byte buffer through a pointer. Times are
    /// in seconds, and the Delta fields and FrameSpeed are per-second rates toward the target
    /// keyframe.
    /// </summary>
    public struct Particle7848008
    {
        /// <summary>
        /// Total lifetime in seconds. Keyframe start times are fractions of it.
        /// </summary>
        public float LifeTime;
        /// <summary>
        /// Index of the keyframe being moved toward. NextKeyFrame increments it before setting the
        /// rates, so it points one past the segment's start keyframe.
        /// </summary>
        public int KeyFrameIndex;
        /// <summary>
        /// Seconds since birth, or since the last loop back to keyframe 0.
        /// </summary>
        public float ElapsedTime;

        public float DeltaSizeX;
        public float DeltaSizeY;
        public float DeltaColorR;
        public float DeltaColorG;
        public float DeltaColorB;
        public float DeltaColorA;
        public float DeltaRotate;
        public float FrameSpeed;

        public float SizeX;
        public float SizeY;
        public float Rotate;
        public float ColorR;
        public float ColorG;
        public float ColorB;
        public float ColorA;
        public float Frame;

        /// <summary>
        /// Per-particle accelerations, applied along and across the direction of Position in
        /// StepParticle.
        /// </summary>
        public float RadialAccel;
        public float TangentialAccel;
        /// <summary>
        /// Anchor captured at birth. Position is an offset from it.
        /// </summary>
        public Vector2D EmitPosition;
        public Vector2D Position;
        /// <summary>
        /// Velocity, already multiplied by the initial speed.
        /// </summary>
        public Vector2D Direction;

        /// <summary>
        /// Rebuilt on every step from SizeX and SizeY, Position and the physics effects. The
        /// unprefixed values carry the simulation state.
        /// </summary>
        public float RenderSizeX;
        public float RenderSizeY;
        public Vector2D RenderPosition;
    }

    /// <summary>
    /// Update reinterprets the layer's bytes as Particle7848008 records, so the stride reported by
    /// ParticleSize must match that struct.
    /// </summary>
    public class LayerUpdater2138555884 : LayerUpdater
    {
        public override int ParticleSize => Unsafe.SizeOf<Particle7848008>();

        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle7848008* particle,
            float delta)
        {
            Vector2D emitPosition;

            ref Emitter emitter = ref layer.Emitter;

            // A NextFloat value r becomes 1 - 2r, so r in [0, 1) gives a factor in (-1, 1]. With
            // LifeTime 2 and variance 0.5, the lifetime falls within (1.5, 2.5].
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * (1 - (random.NextFloat() * 2)));
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Places the particle between the emitter's current and previous positions: delta 0
            // gives Position, and delta 1 gives PrevPosition. Time-based emission passes the
            // leftover fraction of the frame, so a particle born earlier in the frame sits nearer
            // the older position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var translation);
            Vector2D.Multiply(in translation, delta, out translation);

            Vector2D.Add(in emitterContext.Position, in translation, out particle->EmitPosition);

            ref var emitterFuncParameters = ref layer.EmitterFunctionParameters;
            // The emitter function supplies the shape offset, and random jitter and the emitter
            // offset relative to origin are then added.
            layer.EmitterFunction.Emit(random, in emitterFuncParameters, out var initPosition);

            emitPosition.X = random.NextFloat();
            initPosition.X += ((emitPosition.X * 2) - 1) * emitter.PositionVariance.X;
            initPosition.X += emitter.EmitterPosition.X - origin.X;

            emitPosition.Y = random.NextFloat();
            initPosition.Y += ((emitPosition.Y * 2) - 1) * emitter.PositionVariance.Y;
            initPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B, C, D) is applied; any translation comes
            // from EmitPosition.
            particle->Position.X = transform.A * initPosition.X + transform.B * initPosition.Y;
            particle->Position.Y = transform.C * initPosition.X + transform.D * initPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction starts from the same unrotated offset, shifted by DirectionOrigin. A zero
            // vector is left as zero, so such a particle gets no emission speed and moves only by
            // inheritance and forces.
            initPosition.X += emitter.DirectionOrigin.X;
            initPosition.Y += emitter.DirectionOrigin.Y;

            if (initPosition.X != 0 || initPosition.Y != 0)
            {
                Vector2D.Normalize(in initPosition, out initPosition);
            }

            particle->Direction.X = transform.A * initPosition.X + transform.B * initPosition.Y;
            particle->Direction.Y = transform.C * initPosition.X + transform.D * initPosition.Y;

            float speed =
                emitter.Speed + emitter.SpeedVariance * (1 - (random.NextFloat() * 2));
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            particle->RadialAccel =
                emitter.RadialAccel + emitter.RadialAccelVariance * (1 - random.NextFloat() * 2);

            particle->TangentialAccel =
                emitter.TangentialAccel + emitter.TangentialAccelVariance * (1 - (random.NextFloat() * 2));

            // Adds a share of the emitter's own motion; SpeedInheritance 0 ignores it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            float variance;

            variance = 1 - (random.NextFloat() * 2);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Linear blend between keyframe 0 and the emitter context's value. With
            // ColorInheritance 0.25, key 1.0 and context 0.0, the result is 0.75 before the
            // variance is added. KeyFrames must hold at least one entry.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1 - (random.NextFloat() * 2);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1 - (random.NextFloat() * 2);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1 - (random.NextFloat() * 2);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // Render sizes start equal to the base size, because turbulence offsets are added to
            // them only during StepParticle.
            particle->RenderSizeX = particle->SizeX;

            variance = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            variance = 1 - (random.NextFloat() * 2);
            particle->Rotate =
                layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            variance = 1 - (random.NextFloat() * 2);
            particle->Frame =
                layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            // Sets FrameSpeed for a particle that skips a Frame-flagged segment. NextKeyFrame,
            // called right after, overwrites it in every case.
            variance = 1 - (random.NextFloat() * 2);
            particle->FrameSpeed =
                emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // frameTime is in milliseconds. The reciprocal turns leftover seconds into the
            // fraction of the frame that InitParticle uses.
            float deltaInSecords = frameTime * 0.001f;
            float invertDeltaTime = 1f / deltaInSecords;

            layer.ElapsedTime += deltaInSecords;

            // The buffer is pinned so that it can be walked as an array of particle records. One
            // physics context is built per Update on the stack, so every particle reads the same
            // scaled gravity and wind.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)particlesData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];

                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // The particle stays in its segment and is stepped by the full frame.
                    // Otherwise it has reached its target keyframe and is not stepped this frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaInSecords))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, deltaInSecords);
                    }
                    else
                    {
                        // An ended particle is replaced by the last live one. That one has not
                        // been processed yet, because it lies past i.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The i-- below runs the same particle again through ProcessLifeTime
                            // with the same delta. Subtracting first cancels that second addition,
                            // so its age is unchanged while the new segment is checked.
                            particles[i].ElapsedTime -= deltaInSecords;
                        }

                        // Revisits index i. After the last particle is removed, i-- and ++i leave
                        // i equal to the new count, which ends the loop.
                        i--;
                    }
                }

                // Called once before any Emit call in this Update.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and the buffer capacity. A negative
                // ParticleLimit becomes a large value through the uint cast, so Capacity then
                // governs.
                uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                particleCount = particleCount < layer.Capacity ? particleCount : layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    // Burst emission: each pending particle starts at the current position with no
                    // aging. Whatever is left when the cap is hit stays in EmitParticleCount for
                    // later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleCount)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float particleRate = emitterEnvironment.EmissionRate;

                if (particleRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        float nextElapsed;

                        nextElapsed = emitterContext.ElapsedTime += deltaInSecords;
                        // A context that failed its probability roll never emits over time.
                        if (nextElapsed < 0) continue;

                        // Duration -1 means emitting without end. Otherwise emission stops once
                        // the context's elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1 || nextElapsed <= emitterEnvironment.Duration)
                        {
                            // The emission window is skipped when it spans the full 0 to 1 range.
                            // Otherwise emission happens only while ElapsedTime lies within those
                            // fractions of the context's LifeTime.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount holds leftover seconds, and each particle costs
                            // EmissionRate seconds. With EmissionRate 0.01, a carry of 0.005 and a
                            // frame of 0.016, the total is 0.021. The loop then emits with
                            // leftovers 0.011 and 0.001, aged by those amounts and placed at
                            // 0.6875 and 0.0625 of the path back toward the previous position.
                            float newParticles = emitterContext.EmitCount + deltaInSecords;

                            while (newParticles >= particleRate && layer.ParticlesCount < particleCount)
                            {
                                newParticles -= particleRate;

                                var particle = particles + layer.ParticlesCount;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particle, newParticles * invertDeltaTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, newParticles);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Steps the new particle by its leftover time so that it
                                    // starts where a particle emitted that long ago would be.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particle, newParticles);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the cap ended the loop early. It drops the whole
                            // intervals that could not be emitted, so the carry stays below one
                            // interval instead of bursting later.
                            if (newParticles >= particleRate)
                                newParticles %= particleRate;
                            emitterContext.EmitCount = newParticles;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still short of its target keyframe's
        /// start, which is StartTimePercent times LifeTime. A false result means NextKeyFrame must
        /// run before the next step.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale once per Update. StepParticle reads only the
        /// scaled copies from the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle7848008* particle,
            float timeInSeconds)
        {
            // Keyframe properties change linearly at the rates NextKeyFrame set, so they reach the
            // target values when the segment ends.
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

            // Radial and tangential accelerations act relative to the offset from EmitPosition. At
            // zero offset there is no direction to normalize, so both are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radial, tangential;

                Vector2D.Normalize(in particle->Position, out radial);
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetic;
            // Pull toward MagneticPoint, in the same space as EmitPosition plus Position, that
            // grows with distance.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magnetic, out acceleration);

            Vector2D resistance;
            // Drag proportional to velocity and opposite to it.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in resistance, out acceleration);

            // Velocity is updated before position, so the position step already uses the new
            // velocity. Wind below moves the position directly without changing velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // RenderPosition is rebuilt from the physical position on each step and then blended
            // toward BlendPosition by the fraction of life elapsed, times BlendAlphaMultiplier.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // Adds a point on the cubic Bezier curve at the same life fraction as a further
            // offset.
            float bezierFactor = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(
                in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint,
                bezierFactor,
                out var bezier);

            Vector2D.Add(in particle->RenderPosition, in bezier, out particle->RenderPosition);

            // The noise lookup point drifts with the layer's total elapsed time by
            // TurbulenceEvolution. It is truncated to whole pixels and mirrored about zero.
            int tx = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int ty = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            tx = tx < 0 ? -tx : tx;
            ty = ty < 0 ? -ty : ty;

            int q, w;
            int tx2, ty2;

            // Mirrored tiling: q is the tile index and tx2 the position within the tile, reflected
            // when q is odd. With Width 100, tx 250 gives q 2 and tx2 50. tx 130 gives q 1, tx2 30
            // and then 30 + (99 - 60) = 69. Width and Height must be nonzero.
            q = tx / physicsEnvironment.TurbulenceMapImageSize.Width;
            w = ty / physicsEnvironment.TurbulenceMapImageSize.Height;

            tx2 = tx - q * physicsEnvironment.TurbulenceMapImageSize.Width;
            ty2 = ty - w * physicsEnvironment.TurbulenceMapImageSize.Height;

            tx2 += (physicsEnvironment.TurbulenceMapImageSize.Width  - 1 - (tx2 << 1)) * (q & 1);
            ty2 += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ty2 << 1)) * (w & 1);

            unsafe
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's
                // age and then stays at full strength.
                float tblend = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

                if (tblend > 1f)
                    tblend = 1f;

                // TurbulenceMapImage must point to at least Width times Height bytes, one byte per
                // pixel. The Y component reads the vertically flipped row, so the two axes sample
                // different pixels.
                byte* noiseMapBytes = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
                Vector2D turbulencePower = new Vector2D(
                    noiseMapBytes[tx2 + ty2 * physicsEnvironment.TurbulenceMapImageSize.Width] * (2 / 255.0f),
                    noiseMapBytes[tx2 + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ty2) * physicsEnvironment.TurbulenceMapImageSize.Width] * (2 / 255.0f)
                );

                // A byte b becomes b * 2 / 255 - 1, so 0 maps to -1 and 255 maps to 1.
                Vector2D.Subtract(in turbulencePower, 1.0f, out turbulencePower);

                Vector2D.Multiply(in turbulencePower, physicsEnvironment.TurbulenceAffectPosition * tblend, out var turbulenceShift);
                Vector2D.Add(in particle->RenderPosition, in turbulenceShift, out particle->RenderPosition);

                float sscale = physicsEnvironment.TurbulenceAffectSize * tblend;

                particle->RenderSizeX += turbulencePower.X * sscale;
                particle->RenderSizeY += turbulencePower.Y * sscale;

                // Turbulence can shrink the render size, and it is kept from going negative. The
                // base SizeX and SizeY are left untouched.
                if (particle->RenderSizeX < 0)
                    particle->RenderSizeX = 0;

                if (particle->RenderSizeY < 0)
                    particle->RenderSizeY = 0;
            }
        }
 
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle7848008* particle)
        {
            // At the last keyframe, the particle either ends (false) or, with Loopback, two or
            // more keyframes and a positive LifeTime, restarts from keyframe 0 at age 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe the segment starts at and choose which properties move
            // toward the next keyframe.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float dt, variance, endColor, endSize;
            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds left until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2, dt is 1 / 0.8 = 1.25. A color going from 0
            // to 1 then changes at 1.25 per second and reaches 1 at age 1.
            dt = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endColor = nextFrame.Color.R;
                particle->DeltaColorR = (endColor + nextFrame.ColorVariance.R * variance - particle->ColorR) * dt;
            }
            else
                particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endColor = nextFrame.Color.G;
                particle->DeltaColorG = (endColor + nextFrame.ColorVariance.G * variance - particle->ColorG) * dt;
            }
            else
                particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endColor = nextFrame.Color.B;
                particle->DeltaColorB = (endColor + nextFrame.ColorVariance.B * variance - particle->ColorB) * dt;
            }
            else
                particle->DeltaColorB = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endColor = nextFrame.Color.A;
                particle->DeltaColorA = (endColor + nextFrame.ColorVariance.A * variance - particle->ColorA) * dt;
            }
            else
                particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endSize = nextFrame.Size.X;
                particle->DeltaSizeX = (endSize + nextFrame.SizeVariance.X * variance - particle->SizeX) * dt;
            }
            else
                particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                endSize = nextFrame.Size.Y;
                particle->DeltaSizeY = (endSize + nextFrame.SizeVariance.Y * variance - particle->SizeY) * dt;
            }
            else
                particle->DeltaSizeY = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * variance - particle->Rotate) * dt;
            }
            else
                particle->DeltaRotate = 0;

            // Drawn whether or not the Frame flag is set, because both branches use it. Without
            // the flag, FrameSpeed is drawn again from the emitter for each segment.
            variance = 1 - (random.NextFloat() * 2);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * variance - particle->Frame) * dt;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
