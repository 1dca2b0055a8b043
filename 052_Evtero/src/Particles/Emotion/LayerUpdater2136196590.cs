/*
 * Advances one particle layer per frame. Update converts the frame time from milliseconds to
 * seconds and ages every live Particle5488712 in the layer's raw byte buffer. Particles still
 * inside their current keyframe get a physics step; the rest move on to their next keyframe or
 * retire into the death layer as new emitter contexts. Update then spawns new particles, first as
 * per-context bursts and then at a steady time-based rate. InitParticle seeds a particle from the
 * emitter and keyframe 0, and NextKeyFrame sets per-second rates toward the next keyframe.
 * ProcessLifeTime tests the keyframe boundary, and StepParticle integrates motion and adds
 * render-only offsets. Every spawn calls InitParticle before NextKeyFrame, because the color, size
 * and frame deltas StepParticle applies are set only by NextKeyFrame.
 */
using System;
using System.Numerics;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Perfomance <see cref="LayerInstance"/> updater.
    /// </summary>
    public class LayerUpdater2136196590 : LayerUpdater
    {
        /// <summary>
        /// Size of active particles in bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Init active particle struct in memory.
        /// </summary>
        /// <param name="random">Random generator.</param>
        /// <param name="layer">Updatable layer.</param>
        /// <param name="emitterContext">Emitter context of active particle.</param>
        /// <param name="origin">Origin of emitters.</param>
        /// <param name="particle">Pointer to acitve particle struct.</param>
        /// <param name="delta">Delta time after emit.</param>
        protected unsafe void InitParticle(
            XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            // Fills every field of a fresh particle except the color and size deltas. delta is a
            // fraction of the frame, not seconds: it places the emit point between the context's
            // current and previous positions, so delta 0 gives Position and delta 1 gives
            // PrevPosition.
            Vector2D t;
            Vector2D p;
            ref Emitter emitter = ref layer.Emitter;

            // Each variance term uses 1 - 2v for a NextFloat value v, so v = 0.25 gives 0.5 and v
            // = 0.75 gives -0.5, spreading a base value by up to its variance in both directions.
            float rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            // Age and keyframe index start at 0; the NextKeyFrame call that follows every
            // InitParticle in Update advances the index to 1 and derives the rates.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D emitterMoveDelta;
            // Computes Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, the particle is emitted at (7.5,0).
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitterMoveDelta);
            Vector2D.Multiply(emitterMoveDelta, delta, out emitterMoveDelta);
            Vector2D.Add(emitterContext.Position, emitterMoveDelta, out particle->EmitPosition);

            // The emitter function writes a local offset p; per-axis jitter and the emitter's
            // offset from origin are added before the 2x2 transform is applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);

            t.X = random.NextFloat();
            p.X += ((t.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;
            t.Y = random.NextFloat();
            p.Y += ((t.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is stored relative to EmitPosition, so the transform rotates or scales the
            // offset only, never the emit point.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction reuses the untransformed offset p, shifted by DirectionOrigin, so
            // particles fly away from that point; a zero vector is left unnormalized, which gives
            // no direction speed.
            p.X += emitter.DirectionOrigin.X;
            p.Y += emitter.DirectionOrigin.Y;
            if (p.X != 0 || p.Y != 0)
            {
                Vector2D.Normalize(p, out p);
            }

            particle->Direction.X = transform.A * p.X + transform.B * p.Y;
            particle->Direction.Y = transform.C * p.X + transform.D * p.Y;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;

            // Direction holds a velocity from here on: unit direction times the randomized speed,
            // plus the emitting context's own velocity scaled by SpeedInheritance.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            rnd = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe 0 with the context's color by ColorInheritance before adding
            // variance. Color.R 1, context 0 and inheritance 0.25 give 0.75.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            // RenderSizeX starts equal to SizeX; StepParticle later adds turbulence to RenderSizeX
            // only, so SizeX keeps the pure keyframe value.
            particle->RenderSizeX = particle->SizeX;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// Update current <see cref="LayerInstance"/> from <see cref="LayerDefinition"/>.
        /// </summary>
        /// <param name="layer">Layer instance.</param>
        /// <param name="random">Random generator.</param>
        /// <param name="origin">Origin of emitters.</param>
        /// <param name="frameTime">Delta frame in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Seconds are used throughout; frameTime 16 gives delta 0.016 and invDelta 62.5, which
            // converts leftover emission time into the frame fraction InitParticle expects.
            float delta = frameTime * 0.001f;
            float invDelta = 1.0f / delta;

            layer.ElapsedTime += delta;
            // Pinning the byte array lets it be read as Particle5488712 records; the particle
            // slots are valid only while it is pinned, so all particle work stays inside this
            // block.
            fixed(byte* particlesData = layer.ParticlesData)
            {
                Particle5488712* at = (Particle5488712*)particlesData;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this stack context and shared by
                // every StepParticle call below.
                PhysicsEnvironmentContext* environment = stackalloc PhysicsEnvironmentContext[1];
                environment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environment);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // On the keyframe-boundary path the particle is revisited through i-- instead
                    // of being stepped this frame.
                    if (ProcessLifeTime(&at[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, environment, &at[i], delta);
                    }
                    else
                    {
                        // A false result means the particle has expired, so it is turned into an
                        // emitter context of the death layer carrying its render position,
                        // velocity, color, size and lifetime.
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &at[i]) == false)
                        {
                            ref EmitterContext emit = ref deathLayer.AddEmitter();

                            emit.Position = at[i].RenderPosition;
                            emit.PrevPosition = emit.Position;
                            emit.Direction = at[i].Direction;
                            emit.Color.R = at[i].ColorR;
                            emit.Color.G = at[i].ColorG;
                            emit.Color.B = at[i].ColorB;
                            emit.Color.A = at[i].ColorA;
                            emit.Size.X = at[i].RenderSizeX;
                            // The burst count is always set, and the burst loop below does not
                            // check ElapsedTime, so even a context that fails the probability roll
                            // still emits its initial particles.
                            emit.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emit.EmitCount = 0.0f;
                            emit.LifeTime = at[i].LifeTime;

                            emit.ElapsedTime =
                                random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Removal swaps the last live particle into slot i; i-- then makes the
                            // loop process that moved particle instead of skipping it.
                            layer.ParticlesCount--;
                            at[i] = at[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging, because the i-- revisit adds delta again
                            // in ProcessLifeTime. After a loopback reset the age goes 0 to -delta
                            // and back to 0.
                            at[i].ElapsedTime -= delta;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // ParticlesCount never reaches particleLimit, and particleLimit never exceeds
                // Capacity, so every at[ParticlesCount] write stays inside the pinned buffer.
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // Burst emission: each context spends its EmitParticleCount at its current
                // position with delta 0; once the limit is reached, the unspent count stays on the
                // context for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitters[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, &at[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &at[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitEnv = ref layer.EmitterEnvironment;
                float emitRate = emitEnv.EmissionRate;

                // EmissionRate is seconds per particle, since accumulated seconds are compared
                // against it; a rate of 0 or less turns off time-based emission.
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emit = ref emitters[i];
                        float elapsedTime = emit.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // Duration -1 means emitting never ends; otherwise a context stops once
                        // its own age passes Duration.
                        if (emitEnv.Duration != -1 && elapsedTime > emitEnv.Duration)
                        {
                            continue;
                        }
                        // The window is a fraction of the context's lifetime. LifeTime 2, start
                        // 0.25 and end 0.5 allow emission only while the age is between 0.5 and
                        // 1.0 s. Skipped contexts keep their EmitCount unchanged.
                        if (emitEnv.StartEmitTimePercent != 0.0f || emitEnv.EndEmitTimePercent != 1.0f)
                        {
                            float start = emitEnv.StartEmitTimePercent * emit.LifeTime;
                            float end = emitEnv.EndEmitTimePercent * emit.LifeTime;
                            if (emit.ElapsedTime < start || emit.ElapsedTime > end)
                            {
                                continue;
                            }
                        }

                        // len is the time bank. EmitCount 0.005, delta 0.016 and rate 0.01 give
                        // len 0.021, which pays for two particles and leaves 0.001.
                        float len = emit.EmitCount + delta;
                        while (len >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            len -= emitRate;
                            // After the subtraction, len is how long ago inside this frame the
                            // particle was born. Earlier births get a larger fraction and sit
                            // nearer PrevPosition; the 0.011 of 0.016 left in the example gives
                            // 0.6875.
                            InitParticle(random, layer, ref emit, origin, transform, &at[layer.ParticlesCount], len * invDelta);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &at[layer.ParticlesCount]);

                            // Pre-ages the new particle by its remaining time. If that time passes
                            // a keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&at[layer.ParticlesCount], layer.KeyFrames, len);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &at[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&at[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The physics step uses the same leftover time, so a particle born
                                // early in the frame has already moved as far as one that had
                                // existed since then.
                                StepParticle(layer.PhysicsEnvironment, environment, &at[layer.ParticlesCount], len);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped the loop; the modulo drops
                        // the backlog, so filling freed slots later does not cause a burst.
                        if (len >= emitRate)
                        {
                            len %= emitRate;
                        }

                        emit.EmitCount = len;
                    }
                }
            }
        }

        /// <summary>
        /// Processing life time of particle with <see cref="KeyFrame"/>.
        /// </summary>
        /// <param name="particle">Pointer to active particle struct.</param>
        /// <param name="keyFrames">Keyframes of <see cref="LayerDefinition"/>.</param>
        /// <param name="timeInSeconds">Delta time.</param>
        /// <returns><see langword="true"/> if particle has not yet reached the start time of its current keyframe.</returns>
        protected unsafe bool ProcessLifeTime(
            Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // The particle's current KeyFrameIndex is the keyframe it is heading toward. With
            // LifeTime 2 and that keyframe's StartTimePercent 0.5, this stays true until an age of
            // 1.0 s.
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Process physics parameters to transform them in space scale.
        /// </summary>
        /// <param name="environment">Physics parameters.</param>
        /// <param name="context">Transformed parameters.</param>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Only gravity and wind go through scale; the magnetic, blend, curve and turbulence
            // values are read unscaled in StepParticle.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applying physics to particle.
        /// </summary>
        /// <param name="particle">Target particle.</param>
        /// <param name="timeInSeconds">Delta time.</param>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // Color, size and frame change linearly at the rates NextKeyFrame set, so they reach
            // the next keyframe's values at its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D pointAccel = Vector2D.Zero;

            // Radial and tangential acceleration act along the particle's offset from its emit
            // point; a particle exactly at that point gets neither. Offset (3,4) normalizes to
            // (0.6,0.8) with tangent (0.8,-0.6).
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D p);
                Vector2D tangDir = new Vector2D(p.Y, -p.X);

                p.X *= particle->RadialAccel;
                p.Y *= particle->RadialAccel;

                tangDir.X *= particle->TangentialAccel;
                tangDir.Y *= particle->TangentialAccel;

                pointAccel.X = p.X + tangDir.X;
                pointAccel.Y = p.Y + tangDir.Y;
            }

            pointAccel.X += context->Gravity.X;
            pointAccel.Y += context->Gravity.Y;

            // The magnetic pull is proportional to the distance from the particle's absolute
            // position, EmitPosition + Position, to MagneticPoint, like a spring.
            Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out Vector2D u);
            Vector2D.Subtract(u, particle->Position, out u);
            Vector2D.Multiply(u, physicsEnvironment.MagneticForce, out u);
            Vector2D.Add(pointAccel, u, out pointAccel);

            Vector2D nAir;
            // Drag opposes the current velocity in proportion to AirResistance.
            Vector2D.Multiply(-particle->Direction, physicsEnvironment.AirResistance, out nAir);
            Vector2D.Add(pointAccel, nAir, out pointAccel);

            // Velocity is updated first and the position is then advanced with the new velocity.
            // Wind is added straight to the position, so it moves particles without building up
            // velocity.
            particle->Direction.X += pointAccel.X * timeInSeconds;
            particle->Direction.Y += pointAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // From here on only RenderPosition changes; Position keeps the pure simulated path, so
            // the blend, curve and turbulence offsets are rebuilt every step and do not build up.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            {
                // Pulls the render position toward BlendPosition by the particle's age fraction
                // times BlendAlphaMultiplier.
                float ratio = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
                Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, ratio, out particle->RenderPosition);
            }
            {
                float ratio = particle->ElapsedTime / particle->LifeTime;
                // Adds an offset from the cubic Bezier curve through StartPoint, CPoint1, CPoint2
                // and EndPoint, sampled at the age fraction.
                Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, ratio, out Vector2D curvatureOffset);
                Vector2D.Add(particle->RenderPosition, curvatureOffset, out particle->RenderPosition);
            }

            // The turbulence sample point drifts with the layer's total elapsed time times
            // TurbulenceEvolution, so the noise field scrolls even under a particle that stands
            // still.
            int posX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int posY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            posX = posX < 0 ? -posX : posX;
            posY = posY < 0 ? -posY : posY;

            int tWidthMod = posX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tHeightMod = posY / physicsEnvironment.TurbulenceMapImageSize.Height;

            // Splits the position into a tile index and a coordinate inside the tile; the two
            // lines after this mirror odd tiles (c becomes size - 1 - c). With width 64, x 70
            // gives tile 1 and coordinate 6, which mirrors to 57.
            int coordX = posX - tWidthMod * physicsEnvironment.TurbulenceMapImageSize.Width;
            int coordY = posY - tHeightMod * physicsEnvironment.TurbulenceMapImageSize.Height;

            coordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (coordX << 1)) * (tWidthMod & 0x1);
            coordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (coordY << 1)) * (tHeightMod & 0x1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's age
            // and stays at full strength after that.
            float fadeInTime = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInTime > 1.0f)
            {
                fadeInTime = 1.0f;
            }

            byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();

            Vector2D noiseOffset;
            noiseOffset.X = turbulenceMap[coordX + coordY * physicsEnvironment.TurbulenceMapImageSize.Width];
            // The Y noise reads the same column from the vertically flipped row, so both axes come
            // from one single-channel byte map.
            noiseOffset.Y = turbulenceMap[coordX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - coordY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps a byte 0..255 to -1..1: 255 becomes 1, 0 becomes -1 and 127.5 would be 0.
            Vector2D.Multiply(noiseOffset, 1 / 127.5f, out noiseOffset);
            Vector2D.Subtract(noiseOffset, 1.0f, out noiseOffset);
            Vector2D.Multiply(noiseOffset, physicsEnvironment.TurbulenceAffectPosition * fadeInTime, out Vector2D noiseOffsetPosition);
            Vector2D.Add(particle->RenderPosition, noiseOffsetPosition, out particle->RenderPosition);

            float turbulenceSizeOffsetFactor = physicsEnvironment.TurbulenceAffectSize * fadeInTime;
            // Size turbulence uses only the X noise value, and the result is clamped so the render
            // size never goes negative.
            particle->RenderSizeX += noiseOffset.X * turbulenceSizeOffsetFactor;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
        }

        /// <summary>
        /// Switch to next <see cref="KeyFrame"/> for particle.
        /// </summary>
        /// <param name="random">Random generator.</param>
        /// <param name="emitter">Emitter.</param>
        /// <param name="keyframes">All keyframes.</param>
        /// <param name="particle">Target particle.</param>
        /// <returns><see langword="true"/> if next keyframe is available, else <see langword="false"/> if all keyframes are exhausted.</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe, a looping emitter restarts the particle from keyframe 0 at age
            // 0. A non-looping emitter reports that the particle has expired. A particle with no
            // lifetime expires even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the keyframe being left and select which properties change on the
            // way to the next one; properties whose flag is off get a zero delta and hold their
            // value.
            ParticlesFlags flags = keyframes[particle->KeyFrameIndex].UpdateFlags;

            particle->KeyFrameIndex++;

            // The rate is (target - current) / time remaining. Current 0.2, target 1.0, target
            // time 1.0 s and age 0.2 s give 0.8 per second, so the target is reached exactly at
            // the keyframe.
            float invDeltaTime = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                float colorR = keyframes[particle->KeyFrameIndex].Color.R;
                particle->DeltaColorR = (colorR + keyframes[particle->KeyFrameIndex].ColorVariance.R * rnd - particle->ColorR) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                float colorG = keyframes[particle->KeyFrameIndex].Color.G;
                particle->DeltaColorG = (colorG + keyframes[particle->KeyFrameIndex].ColorVariance.G * rnd - particle->ColorG) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                float colorB = keyframes[particle->KeyFrameIndex].Color.B;
                particle->DeltaColorB = (colorB + keyframes[particle->KeyFrameIndex].ColorVariance.B * rnd - particle->ColorB) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                float colorA = keyframes[particle->KeyFrameIndex].Color.A;
                particle->DeltaColorA = (colorA + keyframes[particle->KeyFrameIndex].ColorVariance.A * rnd - particle->ColorA) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframes[particle->KeyFrameIndex].Size.X + keyframes[particle->KeyFrameIndex].SizeVariance.X * rnd - particle->SizeX) * invDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // The random value is drawn before the branch, so both paths use one value from the
            // generator. With the Frame flag the frame speed is set to reach the target frame;
            // without it the emitter's frame speed is drawn again.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame + keyframes[particle->KeyFrameIndex].FrameVariance * rnd - particle->Frame) * invDeltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
