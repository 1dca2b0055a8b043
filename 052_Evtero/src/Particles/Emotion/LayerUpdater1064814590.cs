/*
 * Advances one particle layer by one frame. Update moves live particles along their keyframe
 * segments, removes finished ones and spawns burst and rate-based particles for each emitter
 * context, with InitParticle setting each new particle's starting state. ProcessLifeTime advances
 * a particle's clock and reports whether it is still before its target keyframe. When it is not,
 * NextKeyFrame either sets per-second deltas toward the following keyframe or ends the particle,
 * which then becomes a new emitter context on the death layer. StepParticle integrates those
 * deltas together with forces, position blending and turbulence, and every particle is a raw
 * struct in the layer's byte buffer reached through pointers.
 */
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1064814590 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle struct; Update reads the layer's ParticlesData as a packed
        /// array of structs of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle7848008);
            }
        }

        /// <summary>
        /// Fills every field of a fresh particle from the emitter's settings, keyframe 0 and the
        /// emitting context. The random draws happen in a fixed order, so reordering them changes
        /// the particles produced from a given generator state. The delta argument runs from 0 to 1
        /// and places the emission point between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            // A draw r becomes 1 − 2r, so r in [0,1] gives a variance factor between −1 and 1; the
            // same mapping is used for each later spread.
            float spread = (1f - (random.NextFloat() * 2f));
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * spread);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D offset = default(Vector2D);
            // EmitPosition = Position + (PrevPosition − Position) × delta. For example, delta 0
            // gives the current position, and delta 0.5 with Position (10,0) and PrevPosition
            // (0,0) gives (5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);
            Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);
            // The emitter's shape function supplies the local start offset, which is then jittered
            // by PositionVariance and shifted by the emitter position relative to origin.
            emitter.Function.Function(random, emitter, out Vector2D position);
            Vector2D randomVector = default(Vector2D);
            randomVector.X = random.NextFloat();
            position.X += ((randomVector.X * 2 - 1) * emitter.PositionVariance.X);
            position.X += emitter.EmitterPosition.X - origin.X;
            randomVector.Y = random.NextFloat();
            position.Y += ((randomVector.Y * 2 - 1) * emitter.PositionVariance.Y);
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2×2 linear part (A, B, C, D) of the transform is applied; the offset is
            // kept separate from EmitPosition, and the two are summed into RenderPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            spread = (1f - (random.NextFloat() * 2f));
            // The angle is in degrees, and the unit direction goes through the same linear
            // transform as the position before it is scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * spread)), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            spread = (1f - (random.NextFloat() * 2f));
            float speed = emitter.Speed + (emitter.SpeedVariance * spread);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            spread = (1f - (random.NextFloat() * 2f));
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * spread);
            spread = (1f - (random.NextFloat() * 2f));
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * spread);
            // Part of the emitter context's own velocity is added after the speed scaling, so
            // SpeedInheritance 0 ignores it and 1 adds all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            spread = (1f - (random.NextFloat() * 2f));
            // Color from emitter.KeyFrames[0].Color, emitterContext.Color, emitter.ColorInheritance
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Linear mix of the keyframe colour and the context colour. For example, keyframe R 1,
            // context R 0 and inheritance 0.25 give 0.75 before variance is added.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * spread;
            spread = (1f - (random.NextFloat() * 2f));
            // Color from emitter.KeyFrames[0].Color, emitterContext.Color, emitter.ColorInheritance
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * spread;
            spread = (1f - (random.NextFloat() * 2f));
            // Color from emitter.KeyFrames[0].Color, emitterContext.Color, emitter.ColorInheritance
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * spread;
            spread = (1f - (random.NextFloat() * 2f));
            // Color from emitter.KeyFrames[0].Color, emitterContext.Color, emitter.ColorInheritance
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * spread;
            spread = (1f - (random.NextFloat() * 2f));
            // 2D from emitter.KeyFrames[0].Size, emitterContext.Size, emitter.SizeInheritance
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * spread;
            // RenderSize starts equal to Size. StepParticle resets it from Size on every step, so
            // turbulence changes to it never accumulate.
            particle->RenderSizeX = particle->SizeX;
            spread = (1f - (random.NextFloat() * 2f));
            // 2D from emitter.KeyFrames[0].Size, emitterContext.Size, emitter.SizeInheritance
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * spread;
            particle->RenderSizeY = particle->SizeY;
            spread = (1f - (random.NextFloat() * 2f));
            particle->Rotate = emitter.KeyFrames[0].Rotate + (emitter.KeyFrames[0].RotateVariance * spread);
            spread = (1f - (random.NextFloat() * 2f));
            particle->Frame = emitter.KeyFrames[0].Frame + (emitter.KeyFrames[0].FrameVariance * spread);
            spread = (1f - (random.NextFloat() * 2f));
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * spread);
        }

        /// <summary>
        /// Runs in three passes over the layer: update or retire existing particles, emit each
        /// context's pending burst, then emit by time according to EmissionRate.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, and all particle timing below is in seconds.
            float timeInSeconds = frameTime * 0.001f;
            // Turns leftover emission time into a fraction of this frame for InitParticle's
            // position interpolation.
            float inverseTime = 1f / timeInSeconds;
            // Pins the byte buffer so the struct pointers stay valid for the whole update.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)particlesData;
                Layer deathLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still inside its current segment and just
                    // integrates; false means its clock has reached the target keyframe.
                    if (ProcessLifeTime(particles + i, emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, emitter, particles + i))
                        {
                            // A finished particle becomes a new emitter on the death layer,
                            // handing over its final render position, velocity, colour, size and
                            // lifetime.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].SizeX;
                            emitterContext.Size.Y = particles[i].SizeY;
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // When the probability roll fails, the context's clock starts at
                            // float.MinValue, so for any non-negative start time it never enters
                            // its emit window; its initial burst below does not check the clock.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0f : float.MinValue;
                            // Removes the particle by moving the last one into its slot. The i--
                            // below then processes the moved-in particle, and when i was the last
                            // index the loop simply ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The keyframe advanced, so the time just added is taken back; the i--
                            // re-runs ProcessLifeTime, which adds it again against the new target.
                            // After a loopback reset this leaves the clock at 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Revisits the same index in both branches, either for the swapped-in
                        // particle or for the same particle against its next keyframe.
                        i--;
                    }
                }
                EmitterContext[] emitters = layer.EmitterContexts;
                // The emitter's limit is capped by the buffer capacity so writes at ParticlesCount
                // stay inside the buffer.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitters[i];
                    // Burst emission: each context emits its pending count in full unless the
                    // limit is hit, and any remainder stays in EmitParticleCount for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Delta 0 places burst particles at the context's current position, and
                        // NextKeyFrame then aims them at keyframe 1.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0f);
                        NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitters[i];
                        emitterContext.ElapsedTime += timeInSeconds;
                        // Duration −1 means the emitter emits for as long as it exists; otherwise
                        // emission stops once the context's clock passes Duration.
                        if (emitter.Duration == -1 || emitterContext.ElapsedTime <= emitter.Duration)
                        {
                            float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime)
                            {
                                // EmitCount carries unspent seconds between frames, and
                                // EmissionRate is compared against seconds as the interval per
                                // particle.
                                float emitCount = emitterContext.EmitCount + timeInSeconds;
                                // Worked example: rate 0.1, carried 0.05 and frame 0.16 give 0.21.
                                // The first particle gets age 0.11 and the second age 0.01, with
                                // 0.01 carried over.
                                while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionRate;
                                    // The leftover emitCount is the particle's age within this
                                    // frame, so older particles are placed nearer the previous
                                    // position.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * inverseTime);
                                    NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                                    // Ages the new particle by its birth offset. If that already
                                    // reaches its target keyframe, ParticlesCount is not advanced
                                    // and the slot is overwritten by the next emission.
                                    if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, emitCount))
                                    {
                                        StepParticle(emitter, particles + layer.ParticlesCount, emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the particle limit stopped the loop; the
                                // backlog is dropped to less than one interval so it cannot burst
                                // out later.
                                if (emitCount >= emissionRate)
                                {
                                    emitCount %= emissionRate;
                                }
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle clock and compares it with the start time of the keyframe at
        /// KeyFrameIndex, which after NextKeyFrame is the segment's target. For example, lifetime 2
        /// and StartTimePercent 0.5 put the boundary at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            return (particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Explicit Euler step: the linear deltas set by NextKeyFrame are applied first, then the
        /// forces change velocity (Direction), and velocity and wind move Position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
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
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration use the unit vector from the emission point and
            // are skipped at that point itself, where there is no direction to normalize.
            if ((particle->Position.X != 0 || particle->Position.Y != 0))
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radial);
                // The tangential vector is the radial unit vector rotated a quarter turn, (y, −x).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;
            Vector2D magnetic = default(Vector2D);
            // Pull toward MagneticPoint grows linearly with the distance from the particle's
            // absolute position (EmitPosition + Position).
            magnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in acceleration, in magnetic, out acceleration);
            Vector2D resistance = default(Vector2D);
            // Air resistance opposes the current velocity in proportion to its size.
            resistance.X = -particle->Direction.X * description.AirResistance;
            resistance.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in acceleration, in resistance, out acceleration);
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // Damping is applied once per whole millisecond, and the truncation matters: a 16.7 ms
            // step gives exponent 16, so viscosity 0.99 scales velocity by about 0.85.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly without changing the stored velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from EmitPosition + Position each step, so the blend below
            // never compounds across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The blend weight grows with the particle's age fraction and is scaled by
            // BlendAlphaMultiplier; a zero multiplier gives weight 0.
            float blend = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);
            Vector2D turbulencePosition = default(Vector2D);
            // Maps the render position into the turbulence area's unit square, and turbulence only
            // applies where both coordinates fall in [0,1).
            turbulencePosition.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulencePosition.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if ((turbulencePosition.X >= 0 && turbulencePosition.Y >= 0 && turbulencePosition.X < 1f && turbulencePosition.Y < 1f))
            {
                // Turbulence strength ramps linearly from 0 to full over TurbulenceFadeInTime,
                // then stays capped at 1.
                float fadeIn = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (fadeIn > 1f)
                {
                    fadeIn = 1f;
                }
                byte* turbulenceMap = (byte*)(void*)(System.IntPtr)description.TurbulenceMapImage;
                // The map is read as one byte per pixel in row-major order (column + row × width).
                // The Y sample reads it with the two normalized coordinates exchanged, so one map
                // yields two different values.
                float turbulenceX = *(turbulenceMap + (int) (turbulencePosition.X * description.TurbulenceMapImageSize.Width) + (int) (turbulencePosition.Y * description.TurbulenceMapImageSize.Height) * (int) description.TurbulenceMapImageSize.Width);
                float turbulenceY = *(turbulenceMap + (int) (turbulencePosition.Y * description.TurbulenceMapImageSize.Width) + (int) (turbulencePosition.X * description.TurbulenceMapImageSize.Height) * (int) description.TurbulenceMapImageSize.Width);
                // Scales a byte from 0..255 to 0..1, and the next lines map that to −1..1, so 0
                // gives −1, 255 gives 1 and about 128 gives about 0.
                turbulenceX *= 0.003921569f;
                turbulenceY *= 0.003921569f;
                turbulencePosition.X = turbulenceX * 2 - 1;
                turbulencePosition.Y = turbulenceY * 2 - 1;
                Vector2D.Multiply(in turbulencePosition, description.TurbulenceAffectPosition * fadeIn, out turbulencePosition);
                Vector2D.Add(in particle->RenderPosition, in turbulencePosition, out particle->RenderPosition);
                float sizeFactor = description.TurbulenceAffectSize * fadeIn;
                // turbulenceX still holds the 0..1 value here, so it is remapped to −1..1
                // separately for the size offset.
                turbulenceX = turbulenceX * 2 - 1;
                turbulenceX = turbulenceX * sizeFactor;
                particle->RenderSizeX += turbulenceX;
                // Negative render sizes are clamped to zero; Size itself is left untouched.
                if ((particle->RenderSizeX < 0))
                {
                    particle->RenderSizeX = 0f;
                }
                turbulenceY = turbulenceY * 2 - 1;
                turbulenceY = turbulenceY * sizeFactor;
                particle->RenderSizeY += turbulenceY;
                if ((particle->RenderSizeY < 0))
                {
                    particle->RenderSizeY = 0f;
                }
            }
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
        {
            // At the last keyframe the particle either ends (false) or, with Loopback, starts its
            // cycle over from keyframe 0 with its clock reset. A particle with no lifetime ends
            // even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            // The segment runs from the current keyframe to the next one. The current keyframe's
            // flags choose which channels animate, and unflagged channels get a zero delta and
            // hold steady.
            KeyFrame2 currentFrame = emitter.KeyFrames[particle->KeyFrameIndex];
            ParticlesFlags flags = currentFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            KeyFrame2 nextFrame = emitter.KeyFrames[particle->KeyFrameIndex];
            // Reciprocal of the time left until the target keyframe. For example, lifetime 2,
            // target start 0.5 and elapsed 0.3 give 1 / 0.7, so each delta reaches its target
            // exactly at the boundary.
            float inverseDuration = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                float target = nextFrame.Color.R;
                // Delta = (target + variance − current) × inverseDuration, which is the per-second
                // rate StepParticle applies.
                particle->DeltaColorR = (target + nextFrame.ColorVariance.R * spread - particle->ColorR) * inverseDuration;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                float target = nextFrame.Color.G;
                particle->DeltaColorG = (target + nextFrame.ColorVariance.G * spread - particle->ColorG) * inverseDuration;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                float target = nextFrame.Color.B;
                particle->DeltaColorB = (target + nextFrame.ColorVariance.B * spread - particle->ColorB) * inverseDuration;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                float target = nextFrame.Color.A;
                particle->DeltaColorA = (target + nextFrame.ColorVariance.A * spread - particle->ColorA) * inverseDuration;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * spread - particle->SizeX) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                particle->DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * spread - particle->SizeY) * inverseDuration;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                float spread = (1f - (random.NextFloat() * 2f));
                particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * spread - particle->Rotate) * inverseDuration;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            // This draw happens whether or not the Frame flag is set; unlike the colour, size and
            // rotation draws, it is never skipped.
            float frameSpread = (1f - (random.NextFloat() * 2f));
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * frameSpread - particle->Frame) * inverseDuration;
            }
            else
            {
                // Without the Frame flag, the animation speed is redrawn from the emitter's base
                // speed and variance instead of being aimed at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * frameSpread);
            }
            return true;
        }
    }
}
