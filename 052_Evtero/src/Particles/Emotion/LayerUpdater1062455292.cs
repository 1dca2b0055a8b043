/*
 * Drives one particle layer per frame. Particles live as raw structs in the layer's byte buffer.
 * Update first ages live particles, moving each one to its next key frame or dropping it when its
 * lifetime runs out, then emits queued bursts, then emits at the emitter's rate. InitParticle
 * seeds each new particle. NextKeyFrame turns the gap to the next key frame into per-second rates,
 * and StepParticle applies those rates along with the physics, blending and turbulence. Random
 * draws happen in a fixed order, so moving any NextFloat call changes which value feeds which
 * property for the same seed.
 */
namespace Evtero.Particles.Emotion
{
    using Evtero.Utils;
    using System;

    /// <summary>
    /// Layer updater bound to the Particle5488712 layout; every pointer into the layer buffer is
    /// cast to that struct.
    /// </summary>
    public class LayerUpdater1062455292 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, so the layer buffer must be sized in multiples of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle5488712);

        /// <summary>
        /// Seeds a freshly allocated particle from the emitter, its per-emitter context and key
        /// frame 0. The delta argument is a fraction of the frame used to place the spawn point
        /// between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D offset;
            // Only X is drawn here; Y is drawn after the shape function runs, and that draw order
            // is part of the random sequence.
            Vector2D variance = new Vector2D {
                X = random.NextFloat()
            };
            // Maps a draw of 0 to +1 and a draw of 0.5 to 0, so each variance is applied
            // symmetrically around its base value.
            float spread = 1f - (random.NextFloat() * 2f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * spread);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D lag = new Vector2D();
            // Interpolates back toward the previous emitter position. With delta 0.25 the spawn
            // point lies a quarter of the way from Position toward PrevPosition, which spreads
            // particles emitted in one frame along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lag);
            Vector2D.Multiply(in lag, delta, out lag);
            Vector2D.Add(in emitterContext.Position, in lag, out particle->EmitPosition);
            // Shape function gives the base offset; jitter and the emitter's position relative to
            // origin are then added per axis.
            emitter.Function.Function(random, emitter, out offset);
            offset.X += ((variance.X * 2f) - 1f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;
            variance.Y = random.NextFloat();
            offset.Y += ((variance.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;
            // Applies the 2x2 part of the transform (A, B, C, D) to the offset. Position is kept
            // relative to EmitPosition, and RenderPosition is their sum.
            particle->Position.X = (transform.A * offset.X) + (transform.B * offset.Y);
            particle->Position.Y = (transform.C * offset.X) + (transform.D * offset.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            spread = 1f - (random.NextFloat() * 2f);
            // Angle is in degrees and becomes a unit vector. That vector goes through the same 2x2
            // transform and is then scaled by the jittered speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * spread)), out float cos, out float sin);
            particle->Direction.X = (transform.A * cos) + (transform.B * sin);
            particle->Direction.Y = (transform.C * cos) + (transform.D * sin);
            spread = 1f - (random.NextFloat() * 2f);
            float speed = emitter.Speed + (emitter.SpeedVariance * spread);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            spread = 1f - (random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * spread);
            spread = 1f - (random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * spread);
            // Adds a share of the emitter's own motion, so SpeedInheritance 1 carries the emitter
            // velocity over in full.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            spread = 1f - (random.NextFloat() * 2f);
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Lerps from key frame 0 toward the context color. For example, inheritance 0.25, key
            // R 1 and context R 0 give 0.75 before jitter is added.
            particle->ColorR = (particle->ColorR * (1f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * spread;
            spread = 1f - (random.NextFloat() * 2f);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * spread;
            spread = 1f - (random.NextFloat() * 2f);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * spread;
            spread = 1f - (random.NextFloat() * 2f);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * spread;
            spread = 1f - (random.NextFloat() * 2f);
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * spread;
            // Render size starts equal to the simulated size; StepParticle resets it every step
            // before adding turbulence.
            particle->RenderSizeX = particle->SizeX;
            spread = 1f - (random.NextFloat() * 2f);
            particle->Frame = emitter.KeyFrames[0].Frame + (emitter.KeyFrames[0].FrameVariance * spread);
            spread = 1f - (random.NextFloat() * 2f);
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * spread);
        }

        /// <summary>
        /// Advances the whole layer by frameTime milliseconds: age and step existing particles,
        /// flush queued bursts, then rate-based emission per emitter context.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Milliseconds to seconds, so 16 becomes 0.016.
            float delta = frameTime * 0.001f;
            // Used to turn leftover emission time into a fraction of the frame; a frameTime of 0
            // makes this infinite.
            float inverseDelta = 1f / delta;
            fixed (byte* data = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*) data;
                Emitter emitter = layer.Emitter;
                EmitterContext[] contexts = layer.EmitterContexts;
                // Clamped to the buffer capacity so writes at particles + ParticlesCount stay
                // inside ParticlesData.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                // When a particle reaches the end of its key frame segment, it is either advanced
                // to the next segment or swap-removed, and then j-- revisits the same slot.
                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    if (!this.ProcessLifeTime(particles + j, emitter.KeyFrames, delta))
                    {
                        if (!this.NextKeyFrame(random, emitter, particles + j))
                        {
                            // Swap-remove: the last particle moves into slot j and is processed on
                            // the revisit. If j was the last slot, the loop simply ends.
                            layer.ParticlesCount--;
                            particles[j] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time that the revisit's ProcessLifeTime adds again, so
                            // the particle is not aged twice this frame.
                            particles[j].ElapsedTime -= delta;
                        }
                        j--;
                    }
                    else
                    {
                        this.StepParticle(emitter, particles + j, delta);
                    }
                }
                for (int m = 0; m < layer.EmittersCount; m++)
                {
                    ref EmitterContext context = ref contexts[m];
                    // Queued bursts spawn at the context's current position (fraction 0) and are
                    // not stepped this frame; whatever exceeds the limit stays queued for later
                    // frames.
                    while ((context.EmitParticleCount > 0) && (layer.ParticlesCount < particleLimit))
                    {
                        this.InitParticle(random, emitter, ref context, origin, transform, particles + layer.ParticlesCount, 0f);
                        this.NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                        layer.ParticlesCount += 1L;
                        context.EmitParticleCount--;
                    }
                }
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int n = 0; n < layer.EmittersCount; n++)
                    {
                        ref EmitterContext context = ref contexts[n];
                        // Context time advances every frame, even outside the emission window.
                        float elapsed = context.ElapsedTime += delta;
                        // A Duration of -1 disables the cutoff.
                        if ((emitter.Duration == -1f) || (elapsed <= emitter.Duration))
                        {
                            // The window is given as fractions of the context lifetime; for
                            // example, 0.1 and 0.5 with a lifetime of 4 emit from 0.4 s up to, but
                            // not including, 2 s.
                            float emitStart = emitter.StartEmitTimePercent * context.LifeTime;
                            float emitEnd = emitter.EndEmitTimePercent * context.LifeTime;
                            if ((context.ElapsedTime >= emitStart) && (context.ElapsedTime < emitEnd))
                            {
                                // EmissionRate acts as seconds per particle. For example, with a
                                // rate of 0.01, a carry of 0.003 and a delta of 0.016, remaining
                                // is 0.019, so one particle spawns and 0.009 carries over.
                                float remaining = context.EmitCount + delta;
                                while ((remaining >= emissionRate) && (layer.ParticlesCount < particleLimit))
                                {
                                    remaining -= emissionRate;
                                    // Each particle's remaining time is its age within this frame.
                                    // It is also passed as a fraction of the frame to position the
                                    // particle along the emitter's path.
                                    this.InitParticle(random, emitter, ref context, origin, transform, particles + layer.ParticlesCount, remaining * inverseDelta);
                                    this.NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                                    // A particle that already passes its first segment within its
                                    // age is not counted, so its slot is overwritten by the next
                                    // spawn.
                                    if (this.ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, remaining))
                                    {
                                        this.StepParticle(emitter, particles + layer.ParticlesCount, remaining);
                                        layer.ParticlesCount += 1L;
                                    }
                                }
                                // Reached only when the particle limit stopped the loop. It keeps
                                // the carry below one interval so the backlog does not grow
                                // without bound.
                                if (remaining >= emissionRate)
                                {
                                    remaining %= emissionRate;
                                }
                                context.EmitCount = remaining;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before the start time of its target
        /// key frame. KeyFrameIndex points at the target after NextKeyFrame has run.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime));
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds using explicit Euler steps: linear rates for
        /// color, size and frame, then forces on the velocity stored in Direction, then position
        /// and render-only effects.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            // The radial direction comes from normalizing Position, so this is skipped when the
            // particle sits exactly on its emit point.
            if ((particle->Position.X != 0f) || (particle->Position.Y != 0f))
            {
                Vector2D radial = new Vector2D();
                Vector2D.Normalize(in particle->Position, out radial);
                // Perpendicular to the radial direction, giving the tangential axis.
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
            // Pulls toward MagneticPoint in proportion to distance, measured from the particle's
            // world position before blending.
            Vector2D magnetic = new Vector2D {
                X = ((description.MagneticPoint.X - particle->EmitPosition.X) - particle->Position.X) * description.MagneticForce,
                Y = ((description.MagneticPoint.Y - particle->EmitPosition.Y) - particle->Position.Y) * description.MagneticForce
            };
            Vector2D.Add(in acceleration, in magnetic, out acceleration);
            // Drag opposes velocity linearly.
            Vector2D drag = new Vector2D {
                X = -particle->Direction.X * description.AirResistance,
                Y = -particle->Direction.Y * description.AirResistance
            };
            Vector2D.Add(in acceleration, in drag, out acceleration);
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // Viscosity is raised to the whole number of elapsed milliseconds. For example, 0.99
            // over 16 ms gives about 0.851; steps shorter than 1 ms truncate to an exponent of 0.
            float damping = MathHelper.Power(description.Viscosity, (int) (timeInSeconds * 1000f));
            particle->Direction.X *= damping;
            particle->Direction.Y *= damping;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly and does not change velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Fraction of life times the multiplier. For example, elapsed 1 of a lifetime of 2
            // with multiplier 0.5 mixes with 0.25 weight toward BlendPosition.
            float blend = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);
            // Render position normalized into the turbulence area; only points inside [0,1) on
            // both axes are affected.
            Vector2D turbulence = new Vector2D {
                X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width,
                Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height
            };
            if ((((turbulence.X >= 0f) && (turbulence.Y >= 0f)) && (turbulence.X < 1f)) && (turbulence.Y < 1f))
            {
                // Turbulence ramps in linearly over TurbulenceFadeInTime and then stays at full
                // strength.
                float fade = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (fade > 1f)
                {
                    fade = 1f;
                }
                byte* map = (byte*) (void*) description.TurbulenceMapImage;
                // The map is read as one byte per pixel, row by row, at column x and row y.
                float sampleX = map[(int) (turbulence.X * description.TurbulenceMapImageSize.Width) + (((int) (turbulence.Y * description.TurbulenceMapImageSize.Height)) * description.TurbulenceMapImageSize.Width)];
                float sampleY = map[(int) (turbulence.Y * description.TurbulenceMapImageSize.Width) + (((int) (turbulence.X * description.TurbulenceMapImageSize.Height)) * description.TurbulenceMapImageSize.Width)];
                // Scales a byte into roughly 0 to 1, so 255 becomes about 1; the following lines
                // map that to -1 to 1.
                sampleX *= 0.003921569f;
                sampleY *= 0.003921569f;
                turbulence.X = (sampleX * 2f) - 1f;
                turbulence.Y = (sampleY * 2f) - 1f;
                Vector2D.Multiply(in turbulence, description.TurbulenceAffectPosition * fade, out turbulence);
                Vector2D.Add(in particle->RenderPosition, in turbulence, out particle->RenderPosition);
                float sizeFactor = description.TurbulenceAffectSize * fade;
                sampleX = (sampleX * 2f) - 1f;
                sampleX *= sizeFactor;
                // Only the render size changes, and it is clamped at zero; the next step starts
                // again from SizeX.
                particle->RenderSizeX += sampleX;
                if (particle->RenderSizeX < 0f)
                {
                    particle->RenderSizeX = 0f;
                }
            }
        }

        /// <summary>
        /// Starts the next key frame segment: it sets per-second rates so that color, size and
        /// frame reach the next key frame's jittered values at its start time. It returns false
        /// when the particle has no segment left and should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= (emitter.KeyFrames.Length - 1))
            {
                // Restarting needs looping, at least two key frames and a positive lifetime;
                // otherwise the particle ends.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Flags come from the key frame being left, and they decide which properties
            // interpolate toward the next one.
            ParticlesFlags updateFlags = current.UpdateFlags;
            particle->KeyFrameIndex += 1;
            ref KeyFrame2 next = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next key frame. For example, R at 0.5
            // heading to 1 with 0.5 s left gives DeltaColorR 1 per second.
            float inverseDuration = 1f / ((next.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) == 0)
            {
                particle->DeltaColorR = 0f;
            }
            else
            {
                float spread = 1f - (random.NextFloat() * 2f);
                float r = next.Color.R;
                particle->DeltaColorR = (((r + (next.ColorVariance.R * spread)) - particle->ColorR) * inverseDuration);
            }
            if ((updateFlags & ParticlesFlags.ColorG) == 0)
            {
                particle->DeltaColorG = 0f;
            }
            else
            {
                float spread = 1f - (random.NextFloat() * 2f);
                float g = next.Color.G;
                particle->DeltaColorG = (((g + (next.ColorVariance.G * spread)) - particle->ColorG) * inverseDuration);
            }
            if ((updateFlags & ParticlesFlags.ColorB) == 0)
            {
                particle->DeltaColorB = 0f;
            }
            else
            {
                float spread = 1f - (random.NextFloat() * 2f);
                float b = next.Color.B;
                particle->DeltaColorB = (((b + (next.ColorVariance.B * spread)) - particle->ColorB) * inverseDuration);
            }
            if ((updateFlags & ParticlesFlags.ColorA) == 0)
            {
                particle->DeltaColorA = 0f;
            }
            else
            {
                float spread = 1f - (random.NextFloat() * 2f);
                float a = next.Color.A;
                particle->DeltaColorA = (((a + (next.ColorVariance.A * spread)) - particle->ColorA) * inverseDuration);
            }
            if ((updateFlags & ParticlesFlags.SizeX) == 0)
            {
                particle->DeltaSizeX = 0f;
            }
            else
            {
                float spread = 1f - (random.NextFloat() * 2f);
                particle->DeltaSizeX = ((next.Size.X + (next.SizeVariance.X * spread)) - particle->SizeX) * inverseDuration;
            }
            // Drawn regardless of the flag so that the random sequence is the same either way.
            float frameSpread = 1f - (random.NextFloat() * 2f);
            if ((updateFlags & ParticlesFlags.Frame) == 0)
            {
                // Without the Frame flag, the frame advances at a fresh jittered emitter speed
                // instead of interpolating.
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * frameSpread);
                return true;
            }
            particle->FrameSpeed = ((next.Frame + (next.FrameVariance * frameSpread)) - particle->Frame) * inverseDuration;
            return true;
        }
    }
}
