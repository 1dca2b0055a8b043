/*
 * Advances one particle layer per frame. The particles live in the layer's byte buffer as
 * fixed-size structs. Update ages each live particle. It steps a particle's physics while the
 * particle is inside a key-frame segment, moves it to its next key frame at a boundary, and
 * removes it by copying the last particle into its slot. It then emits burst and timed particles
 * up to a limit. Each new particle goes through InitParticle and then NextKeyFrame, which sets its
 * KeyFrameIndex and per-second deltas before StepParticle or ProcessLifeTime use them.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1071105532 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one particle, which is the stride that Update relies on when it treats
        /// ParticlesData as an array of Particle14139464.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills every field a new particle needs from the emitter, the emitter context, the color
        /// mask and key frame 0. The delta argument places the particle between the context's
        /// current position (0) and its previous position (1) to spread emission along the
        /// emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D positionRandom;
            Vector2D offset;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a random r to 1 - 2r, so r = 0 gives 1, r = 0.5 gives 0 and r = 1 gives -1;
            // each variance below is a symmetric spread around a base value.
            float variance = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;
            Vector2D emitterOffset = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; for example, delta 0.25
            // lands a quarter of the way back toward last frame's position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterOffset);
            Vector2D.Multiply(in emitterOffset, delta, out emitterOffset);
            Vector2D.Add(in emitterContext.Position, in emitterOffset, out (*particle).EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);
            // The random value is kept in positionRandom because the color-mask lookup reuses it,
            // so a particle's mask pixel matches its position jitter inside the variance box.
            positionRandom.X = random.NextFloat();
            offset.X += (positionRandom.X * 2f - 1f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;
            positionRandom.Y = random.NextFloat();
            offset.Y += (positionRandom.Y * 2f - 1f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * offset.X + transform.B * offset.Y;
            (*particle).Position.Y = transform.C * offset.X + transform.D * offset.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            variance = 1f - random.NextFloat() * 2f;
            // The emit angle is in degrees, and the direction is rotated by the same transform as
            // the offset so the particles follow the emitter's orientation.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out var cos, out var sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;
            variance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Scales the 0–1 jitter value to a pixel index that is truncated toward zero; for
            // example, with a width of 64 and r = 0.5 it gives (int)31.5 = 31.
            int maskX = (int)(positionRandom.X * (float)(emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(positionRandom.Y * (float)(emitter.ColorMaskImageSize.Height - 1));
            uint* maskPixel = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            // Row-major offset into the mask image: column plus row times width.
            maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color color = default(Color);
            color.Argb = *maskPixel;
            ColorF colorF = default(ColorF);
            // Scales each 8-bit channel so that 0 maps to 0 and 255 maps to about 1.
            colorF.R = (float)color.R * 0.003921569f;
            colorF.G = (float)color.G * 0.003921569f;
            colorF.B = (float)color.B * 0.003921569f;
            colorF.A = (float)color.A * 0.003921569f;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorF.R;
            (*particle).ColorR *= colorF.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorF.G;
            (*particle).ColorG *= colorF.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorF.B;
            (*particle).ColorB *= colorF.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorF.A;
            (*particle).ColorA *= colorF.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Runs one frame: ages and steps the live particles, then emits pending burst particles,
        /// then emits particles at EmissionRate. frameTime is in milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, frameTime 16 gives 0.016 s, and delta becomes 62.5, the factor that
            // turns a time inside the frame into a fraction of it.
            float deltaSeconds = frameTime * 0.001f;
            float delta = 1f / deltaSeconds;
            layer.ElapsedTime += deltaSeconds;
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesData;
                // One shared context per frame holds the layer time and the scaled gravity and
                // wind, so every StepParticle call this frame sees the same values.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its target key frame's start, so it
                    // is stepped by the whole frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], deltaSeconds);
                        continue;
                    }
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        layer.ParticlesCount--;
                        // Removal is unordered: the last particle moves into slot i and the count
                        // drops, so the buffer stays packed.
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= deltaSeconds;
                    }
                    // Runs for both outcomes. After a key frame advance the same particle is
                    // processed again and the time taken back above is re-added, so it counts
                    // once and one frame can cross several short key frames. After a removal the
                    // swapped-in particle gets its turn.
                    i--;
                }
                // Prepare runs once before any of this frame's emissions call Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is capped at Capacity so that writes at index ParticlesCount stay
                // inside the buffer; a negative limit turns into a large uint here and is capped
                // the same way.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];
                    // Burst particles pending in EmitParticleCount are emitted at the context's
                    // current position (delta 0) and are not stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // The negated test also returns when EmissionRate is NaN, so rate emission needs a
                // positive value.
                if (!(emissionRate > 0f))
                {
                    return;
                }
                for (int k = 0; k < layer.EmittersCount; k++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[k];
                    ref float elapsedTime = ref emitterContext.ElapsedTime;
                    float emitterElapsed = (elapsedTime += deltaSeconds);
                    // A context that failed its probability roll never emits over time.
                    if (emitterElapsed < 0) continue;
                    // A Duration of -1 means the context emits for as long as it lives.
                    if (emitterEnvironment.Duration == -1f || emitterElapsed <= emitterEnvironment.Duration)
                    {
                        // The window check is skipped for the default 0..1 window. Otherwise, with
                        // a context LifeTime of 10 and a window of 0.2..0.5, emission happens only
                        // while ElapsedTime is between 2 and 5.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * (float)emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * (float)emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }
                        // EmitCount carries leftover time between frames, and EmissionRate is the
                        // time between two particles. For example, rate 0.01, carry 0.004 and
                        // frame 0.02 give 0.024, which emits two particles with emitTime 0.014 and
                        // 0.004 and keeps 0.004.
                        float emitTime = emitterContext.EmitCount + deltaSeconds;
                        while (emitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitTime -= emissionRate;
                            // After the subtraction, emitTime is how long ago in this frame the
                            // particle was emitted, so emitTime * delta is that fraction of the
                            // frame, which positions it along the emitter's path.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitTime * delta);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // Catches up the time this particle would have lived since its emission
                            // moment inside the frame. If that time passes a keyframe, the particle
                            // moves on to its next keyframe as a live particle does, and it is not
                            // counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTime);
                            // Each pass moves one key frame ahead, and the zero-time
                            // ProcessLifeTime only retests against the new segment's start.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitTime);
                                // A particle that was not kept leaves the count unchanged, so the
                                // next emission overwrites its slot.
                                layer.ParticlesCount++;
                            }
                        }
                        // When the particle limit stopped the loop early, the backlog is reduced
                        // to less than one interval so it does not build up into a burst later;
                        // for example, 0.034 % 0.01 leaves 0.004.
                        if (emitTime >= emissionRate)
                        {
                            emitTime %= emissionRate;
                        }
                        emitterContext.EmitCount = emitTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start of the key
        /// frame at KeyFrameIndex. After NextKeyFrame has run, that index is the target the deltas
        /// lead to, so false means the segment is finished.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale into the per-frame context; the unscaled
        /// environment values are left unchanged.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D wind = environment.Wind;
            Vector2D.Multiply(in scaleValue, in gravity, out (*context).Gravity);
            Vector2D.Multiply(in scaleValue, in wind, out (*context).Wind);
        }

        /// <summary>
        /// Moves a particle forward by timeInSeconds. It first applies the linear key-frame deltas,
        /// then the forces on the velocity, then the velocity on the position, and finally builds
        /// the render position with blend and turbulence, which never feed back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point, so a
            // particle exactly on it gets none rather than normalizing a zero vector.
            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
            {
                Vector2D radial = default(Vector2D);
                Vector2D.Normalize(in (*particle).Position, out radial);
                // (y, -x) is the radial direction turned by a right angle, which gives the
                // tangential direction.
                Vector2D tangential = new Vector2D(radial.Y, 0f - radial.X);
                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }
            acceleration.X += (*context).Gravity.X;
            acceleration.Y += (*context).Gravity.Y;
            Vector2D magnetic = default(Vector2D);
            // The magnetic pull grows with the particle's distance from MagneticPoint, measured
            // from its absolute position EmitPosition + Position.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magnetic, out acceleration);
            // Air resistance opposes the current velocity in proportion to it.
            Vector2D resistance = new Vector2D((0f - (*particle).Direction.X) * physicsEnvironment.AirResistance, (0f - (*particle).Direction.Y) * physicsEnvironment.AirResistance);
            Vector2D.Add(in acceleration, in resistance, out acceleration);
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // The weight grows with the fraction of life used; for example, halfway through life
            // with a multiplier of 1 gives 0.5 toward BlendPosition.
            float blendFactor = (*particle).ElapsedTime / (float)(*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D blendPosition = physicsEnvironment.BlendPosition;
            Vector2D.Mix(in (*particle).RenderPosition, in blendPosition, blendFactor, out (*particle).RenderPosition);
            int turbulenceX = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            int turbulenceY = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            // Negative coordinates are made positive so that the divisions below produce
            // non-negative tile indices and remainders.
            turbulenceX = ((turbulenceX < 0) ? (-turbulenceX) : turbulenceX);
            turbulenceY = ((turbulenceY < 0) ? (-turbulenceY) : turbulenceY);
            int tileX = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tileY = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int mapX = turbulenceX - tileX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int mapY = turbulenceY - tileY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Every odd tile is mirrored so the map repeats without seams. With a width of 100, x
            // = 150 is tile 1 with remainder 50 and becomes 50 + (99 - 100) = 49, which is 99 -
            // 50.
            mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (tileX & 1);
            mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (tileY & 1);
            // Turbulence ramps in linearly over TurbulenceFadeInTime and then stays at full
            // strength.
            float fadeIn = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeIn > 1f)
            {
                fadeIn = 1f;
            }
            byte* turbulenceMap = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence = default(Vector2D);
            turbulence.X = turbulenceMap[mapX + mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
            // The Y component is read from the vertically flipped row, so one map gives two
            // different values for the same point.
            turbulence.Y = turbulenceMap[mapX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            Vector2D.Multiply(in turbulence, 2f / 255f, out turbulence);
            // Maps a byte of 0 to -1 and a byte of 255 to 1.
            Vector2D.Subtract(in turbulence, 1f, out turbulence);
            Vector2D turbulenceOffset = default(Vector2D);
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out turbulenceOffset);
            Vector2D.Add(in (*particle).RenderPosition, in turbulenceOffset, out (*particle).RenderPosition);
            float sizeFactor = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            (*particle).RenderSizeX += turbulence.X * sizeFactor;
            if ((*particle).RenderSizeX < 0f)
            {
                (*particle).RenderSizeX = 0f;
            }
        }

        /// <summary>
        /// Moves the particle into its next key-frame segment and sets per-second deltas that bring
        /// each flagged value to the next key frame's target just at its start time. Returns false
        /// when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // On the last key frame, the particle dies unless the emitter loops and it has a
            // lifetime. Looping restarts at frame 0 with its elapsed time reset.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs at least two key frames and a positive lifetime; otherwise the
                // particle ends here.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
                {
                    return false;
                }
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags come from the key frame being left, so they decide which values change
            // during the coming segment.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The reciprocal of the time left until the next key frame starts. For example, with
            // LifeTime 2, a start of 0.5 (1.0 s) and an elapsed time of 0.4, it is 1/0.6. A color
            // going from 0.2 to 0.8 then gets a delta of 1.0 per second and reaches 0.8 at the
            // boundary.
            float timeScale = 1f / (nextKeyFrame.StartTimePercent * (float)(*particle).LifeTime - (*particle).ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                // The target is scaled by the particle's stored mask, so the mask tint set in
                // InitParticle is kept through every key frame.
                float target = nextKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (target + nextKeyFrame.ColorVariance.R * variance - (*particle).ColorR) * timeScale;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = nextKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (target + nextKeyFrame.ColorVariance.G * variance - (*particle).ColorG) * timeScale;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = nextKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (target + nextKeyFrame.ColorVariance.B * variance - (*particle).ColorB) * timeScale;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = nextKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (target + nextKeyFrame.ColorVariance.A * variance - (*particle).ColorA) * timeScale;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - (*particle).SizeX) * timeScale;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - (*particle).Rotate) * timeScale;
            }
            else
            {
                (*particle).DeltaRotate = 0f;
            }
            // The frame variance is drawn before the branch, so both outcomes take one random
            // value and the random sequence stays the same for either flag setting.
            float frameVariance = 1f - random.NextFloat() * 2f;
            // With the flag set, FrameSpeed becomes the rate that reaches the target frame at the
            // boundary; without it, FrameSpeed goes back to the emitter's speed with a fresh
            // variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * frameVariance - (*particle).Frame) * timeScale;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameVariance;
            }
            return true;
        }
    }
}
