/*
 * Runs one layer of particles stored as Particle5488712 structs in a byte buffer. Each Update
 * first advances live particles and removes the ones that end, then spawns burst particles and
 * then rate-timed particles from each emitter context. InitParticle seeds a particle from the
 * emitter and keyframe 0. NextKeyFrame sets per-second rates toward the next keyframe,
 * ProcessLifeTime advances the particle clock and checks it against that keyframe's start, and
 * StepParticle integrates values and motion. A new particle needs InitParticle and then
 * NextKeyFrame before it is stepped, because stepping uses the rates NextKeyFrame writes.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136196604 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle struct, which lets the layer's byte buffer be read in Update
        /// as an array of Particle5488712.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle5488712); } }

        /// <summary>
        /// Fills a fresh particle. The delta argument places its emit point between the context's
        /// current position (0) and its previous position (1), so particles spawned within one
        /// update spread along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D pos, emitOffset;
            ref Emitter emitter = ref layer.Emitter;

            // Maps NextFloat to a signed factor, so a base value plus variance times var spreads
            // around the base; with LifeTime 2 and variance 0.5 the result lies in about 1.5 to
            // 2.5.
            float var = 1f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D emitterDelta = default;

            // EmitPosition = Position + (PrevPosition - Position) * delta; delta 0.25 puts it a
            // quarter of the way back toward the previous position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
            Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);
            Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);
            // The emitter function supplies a shape offset; a uniform jitter of up to
            // ±PositionVariance and the emitter's offset from origin are then added to it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitOffset);

            pos.X = random.NextFloat();
            emitOffset.X += (pos.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitOffset.X += emitter.EmitterPosition.X - origin.X;

            pos.Y = random.NextFloat();
            emitOffset.Y += (pos.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitOffset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, and only to the local offset;
            // EmitPosition stays untransformed, and RenderPosition is always EmitPosition +
            // Position.
            particle->Position.X = transform.A * emitOffset.X + transform.B * emitOffset.Y;
            particle->Position.Y = transform.C * emitOffset.X + transform.D * emitOffset.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            var = 1f - random.NextFloat() * 2f;
            // The angle is in degrees and goes through the same matrix as the offset, so a rotated
            // or mirrored transform also turns the launch direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float cosP, out float sinP);
            particle->Direction.X = transform.A * cosP + transform.B * sinP;
            particle->Direction.Y = transform.C * cosP + transform.D * sinP;

            var = 1f - random.NextFloat() * 2f;
            // Speed multiplies the transformed direction, so any scale in the matrix also scales
            // launch speed.
            float magnitude = emitter.Speed + emitter.SpeedVariance * var;
            particle->Direction.X *= magnitude;
            particle->Direction.Y *= magnitude;

            var = 1f - random.NextFloat() * 2f;
            // Radial and tangential accelerations are drawn once here and applied in StepParticle,
            // measured from the particle's offset to its emit point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            // Emitter velocity is added after the speed scaling, so SpeedInheritance alone scales
            // the inherited part; 0 ignores emitter motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            var = 1f - random.NextFloat() * 2f;
            // Each color channel blends keyframe 0 with the context color by ColorInheritance and
            // then adds variance; with keyframe R 1, context R 0 and inheritance 0.25 this gives
            // 0.75 ± ColorVariance.R.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;

            var = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;

            var = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;

            var = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            var = 1f - random.NextFloat() * 2f;
            // Size follows the same inheritance rule; RenderSizeX starts equal to SizeX, and
            // StepParticle later adds turbulence to it without changing SizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            particle->RenderSizeX = particle->SizeX;

            var = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;

            var = 1f - random.NextFloat() * 2f;
            // NextKeyFrame, which Update calls right after this, overwrites FrameSpeed whenever it
            // returns true.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// frameTime is in milliseconds; 16 ms becomes 0.016 s, and all particle times below are in
        /// seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1f / timeInSeconds;

            // The accumulated layer time is passed to StepParticle, which shifts the turbulence
            // lookup by it.
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned only inside this block, so no particle pointer may be kept
            // after Update returns.
            fixed (byte* layerParticles = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)layerParticles;

                // A single per-update context holds gravity and wind already scaled by scale, so
                // each particle step does not rescale them.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // A particle whose clock has passed its target keyframe is either ended or moved
                // to the next keyframe, and in both cases the same slot is processed again.
                for (int layerParticleIndex = 0; layerParticleIndex < layer.ParticlesCount; layerParticleIndex++)
                {
                    if (ProcessLifeTime(&particles[layerParticleIndex], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[layerParticleIndex], timeInSeconds);
                        continue;
                    }

                    // An ended particle is swap-removed: the last live particle moves into this
                    // slot, so particle order is not kept.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layerParticleIndex]))
                    {
                        layer.ParticlesCount--;
                        particles[layerParticleIndex] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back the time ProcessLifeTime already added, because the repeated
                        // pass over this slot adds it again.
                        particles[layerParticleIndex].ElapsedTime -= timeInSeconds;
                    }

                    // Revisits this index, which now holds either the moved-in last particle or
                    // the same particle with its new keyframe target.
                    layerParticleIndex--;
                }

                // Called once before any Emit call in this update.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // The spawn cap is the smaller of the environment limit and the buffer capacity,
                // so writes at ParticlesCount stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref var emitterContext = ref emitters[emitterIndex];

                    // Burst particles appear at the context's current position with no
                    // pre-advance. A count left over when the cap is reached stays pending for a
                    // later update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;
                // EmissionRate is the number of seconds between timed spawns, since it is
                // subtracted from accumulated time; zero or less turns timed emission off.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emitters[emitterIndex];

                        // Advances the context's clock and uses the updated value for the checks
                        // below.
                        float emitterTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterTime < 0) continue;

                        // A Duration of -1 means the context emits for an unlimited time.
                        if (environment.Duration != -1f && emitterTime > environment.Duration) continue;

                        // The emission window is a fraction of the context's LifeTime; the
                        // defaults 0 and 1 skip the check.
                        if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime) continue;
                        }

                        // EmitCount carries the seconds left over from earlier updates. With rate
                        // 0.01, carry 0.006 and frame 0.016, the total is 0.022, so two particles
                        // spawn with leftovers 0.012 and 0.002, and 0.002 is stored.
                        float emitterElapsedTime = emitterContext.EmitCount + timeInSeconds;

                        while (emitterElapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitterElapsedTime -= emissionRate;

                            // The leftover is how long ago this particle was due; in the example
                            // above, delta is 0.012 / 0.016 = 0.75, placing the older particle
                            // nearer the previous position.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitterElapsedTime * invTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Pre-advances the particle by the time since its spawn moment. If that
                            // time passes a keyframe, the particle moves on to its next keyframe as
                            // a live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitterElapsedTime);
                            // The zero-time recheck compares against the new target keyframe
                            // without adding the spawn time a second time.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Steps the particle by its spawn age, so it moves as if it had
                                // been alive since its due moment.
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitterElapsedTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only when the cap stopped spawning: whole periods are dropped, so
                        // particles missed while capped are not caught up later.
                        if (emitterElapsedTime >= emissionRate) emitterElapsedTime %= emissionRate;
                        emitterContext.EmitCount = emitterElapsedTime;
                    }
                }
            }
        }

        /// <summary>
        /// True while the particle has not reached the start of the keyframe at KeyFrameIndex,
        /// which after NextKeyFrame is its target. With LifeTime 2 and a target StartTimePercent of
        /// 0.5, it returns true until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Only gravity and wind are scaled; magnetic, blend, bezier and turbulence parameters
            // are used unscaled.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);

            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Velocity is updated before position, so position
        /// uses the new velocity. The render-only offsets are applied after that.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle5488712* particle,
            float timeInSeconds)
        {
            // Linear change at the rates NextKeyFrame set, so each channel reaches its target at
            // the keyframe boundary.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential forces need a direction from the emit point, which a zero
            // offset lacks, so they are skipped there.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normal = default;

                Vector2D.Normalize(in particle->Position, out normal);

                // (y, -x) is the normal turned by a right angle, giving the tangential direction.
                Vector2D tangents = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangents.X *= particle->TangentialAccel;
                tangents.Y *= particle->TangentialAccel;

                acceleration.X = normal.X + tangents.X;
                acceleration.Y = normal.Y + tangents.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The pull grows linearly with the distance from the particle's world position
            // (EmitPosition + Position) to MagneticPoint.
            Vector2D force = new Vector2D(
                (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);

            Vector2D.Add(in acceleration, in force, out acceleration);

            // Drag is proportional to velocity and opposes it.
            Vector2D airResistance = new Vector2D(-particle->Direction.X * physicsEnvironment.AirResistance, -particle->Direction.Y * physicsEnvironment.AirResistance);

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from Position here, so the blend, bezier and turbulence
            // offsets below never build up in the simulated position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Life fraction times BlendAlphaMultiplier, passed to Vector2D.Mix as the weight
            // toward BlendPosition.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // Life fraction used as the bezier parameter; the curve point is added as an offset to
            // the render position.
            float t = particle->ElapsedTime / particle->LifeTime;

            Vector2D localPositionOffset = default;

            Vector2D.CubicBezierInterpolation(
                in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint, t, out localPositionOffset);

            Vector2D.Add(in particle->RenderPosition, in localPositionOffset, out particle->RenderPosition);

            // Turbulence sample coordinates come from the render position shifted by
            // TurbulenceEvolution times layer time, then truncated and made non-negative.
            int imageX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int imageY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            imageX = imageX < 0 ? -imageX : imageX;
            imageY = imageY < 0 ? -imageY : imageY;

            // Mirrored tiling: odd tiles read the map flipped. With width 64 and imageX 70, the
            // tile is 1 and the offset is 6, so the code reads column 6 + (63 - 12) = 57.
            int texXC = imageX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int texYC = imageY / physicsEnvironment.TurbulenceMapImageSize.Height;

            int
                texXD = (int)(imageX - texXC * physicsEnvironment.TurbulenceMapImageSize.Width),
                texYD = (int)(imageY - texYC * physicsEnvironment.TurbulenceMapImageSize.Height);

            texXD += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (texXD << 1)) * (texXC & 1);
            texYD += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (texYD << 1)) * (texYC & 1);

            // Turbulence ramps in over TurbulenceFadeInTime seconds of particle age and is held at
            // full strength after that.
            float turbulenceFadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceFadeIn > 1f) turbulenceFadeIn = 1f;

            Vector2D turbulence;

            byte* fluxMap = (byte*)((System.IntPtr)physicsEnvironment.TurbulenceMapImage).ToPointer();

            // One byte per pixel, row-major; X reads row texYD and Y reads the vertically mirrored
            // row, so the two components differ.
            turbulence.X = *(fluxMap + texXD + texYD * physicsEnvironment.TurbulenceMapImageSize.Width);
            turbulence.Y = *(fluxMap + texXD + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - texYD) * physicsEnvironment.TurbulenceMapImageSize.Width);

            // Maps a byte to [-1, 1] as v * 2 / 255 - 1: 0 gives -1, 255 gives 1.
            Vector2D.Multiply(in turbulence, 1f / byte.MaxValue * 2f, out turbulence);
            Vector2D.Subtract(in turbulence, 1f, out turbulence);
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out Vector2D turbulencePositionOffset);
            Vector2D.Add(in particle->RenderPosition, in turbulencePositionOffset, out particle->RenderPosition);

            float turbulenceAffectSizeFactor = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;

            // Only the X sample changes the render size, and the size is held at zero or above.
            particle->RenderSizeX += turbulence.X * turbulenceAffectSizeFactor;

            if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
        }

        /// <summary>
        /// Returns false when the particle should end. Otherwise it targets the next keyframe and
        /// sets per-second rates that reach the target's values, with fresh variance, at its start
        /// time. invFrameDelta is 1 / (target start - elapsed): with LifeTime 2, target 0.5 and
        /// elapsed 0 it is 1, so ColorR 0.2 heading to 1.0 gets 0.8 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe there is no target left. Looping restarts the particle's clock
            // at keyframe 0. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which channels change during this
            // segment; a channel without its flag keeps its value.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];

            float invFrameDelta = 1f / ((keyFrame2.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            float var, offset;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                offset = keyFrame2.Color.R;
                particle->DeltaColorR = (offset + keyFrame2.ColorVariance.R * var - particle->ColorR) * invFrameDelta;
            }
            else particle->DeltaColorR = 0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                offset = keyFrame2.Color.G;
                particle->DeltaColorG = (offset + keyFrame2.ColorVariance.G * var - particle->ColorG) * invFrameDelta;
            }
            else particle->DeltaColorG = 0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                offset = keyFrame2.Color.B;
                particle->DeltaColorB = (offset + keyFrame2.ColorVariance.B * var - particle->ColorB) * invFrameDelta;
            }
            else particle->DeltaColorB = 0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                offset = keyFrame2.Color.A;
                particle->DeltaColorA = (offset + keyFrame2.ColorVariance.A * var - particle->ColorA) * invFrameDelta;
            }
            else particle->DeltaColorA = 0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyFrame2.Size.X + keyFrame2.SizeVariance.X * var - particle->SizeX) * invFrameDelta;
            }
            else particle->DeltaSizeX = 0f;

            // One random value is drawn whether or not Frame is set. Without the flag, FrameSpeed
            // is re-rolled from the emitter instead of being aimed at the target frame.
            var = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0) particle->FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * var - particle->Frame) * invFrameDelta;
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;

            return true;
        }
    }
}
