/*
 * Runs one layer of a 2D particle system each frame over a byte buffer read as packed
 * Particle5488712 records, with the live ones kept at the front and counted by ParticlesCount.
 * Update first ages and steps the live particles, then spawns the queued burst particles, then
 * spawns particles from the emission rate. Each particle travels from keyframe to keyframe.
 * NextKeyFrame aims it at the next keyframe and sets per-second rates so that color, size and
 * frame arrive on time, ProcessLifeTime ages it and reports whether it has arrived, and
 * StepParticle applies those rates plus the physics. InitParticle leaves the rates unset, so
 * NextKeyFrame must follow it before the particle is aged or stepped. TransformPhysicsParameters
 * fills the stack context that StepParticle reads, so it runs before the simulation loop.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136196588 : LayerUpdater
    {
        /// <summary>
        /// Update reads layer.ParticlesData as an array of these records, so this size is the
        /// stride between particles.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills one fresh record in place from the emitter and keyframe 0. delta is the fraction
        /// of this frame, from 0 to just under 1, by which the spawn point is moved back toward the
        /// emitter's previous position. Random draws are taken in a fixed order, so reordering the
        /// blocks changes what a given seed produces.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            // Cache.
            Vector2D position, var;
            ref Emitter emitter = ref layer.Emitter;

            // Life time.
            float spread = 1.0f - (random.NextFloat() * 2.0f);

            // spread = 1 - 2r maps a draw r to a factor around zero: r = 0 gives 1, r = 0.5 gives
            // 0 and r = 1 gives -1. Each value is therefore its base plus or minus up to its
            // variance. Each later spread is drawn after one block and used by the next.
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * spread);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Main position.
            Vector2D delta0 = new Vector2D();
            // Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give delta0 (-2.5,0) and
            // EmitPosition (7.5,0). Spawns from one frame thus spread along the emitter's path
            // rather than bunching at its end.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta0);
            Vector2D.Multiply(in delta0, delta, out delta0);
            Vector2D.Add(in emitterContext.Position, in delta0, out particle->EmitPosition);

            // Get emitter position and direction.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var);

            // Random origin.
            position.X = random.NextFloat();
            // The offset from EmitPosition, before the transform, is the emitter function's output
            // plus up to ±PositionVariance per axis plus the emitter position relative to origin.
            var.X += ((position.X * 2f) - 1f) * emitter.PositionVariance.X;
            var.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            var.Y += ((position.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            var.Y += emitter.EmitterPosition.Y - origin.Y;

            // Transform emitter origin.
            particle->Position.X = (transform.A * var.X) + (transform.B * var.Y);
            // Together with the X line, this maps the offset as (A·x + B·y, C·x + D·y). There is
            // no translation, because EmitPosition supplies the placement.
            particle->Position.Y = (transform.C * var.X) + (transform.D * var.Y);

            // Render position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // Position stays an offset from EmitPosition for the particle's whole life, and
            // RenderPosition, their sum, is rebuilt from it on every step.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Generate direction.
            var.X += emitter.DirectionOrigin.X;
            // Direction is taken from the untransformed offset shifted by DirectionOrigin. An
            // offset equal to -DirectionOrigin leaves a zero vector, which skips normalizing and
            // gains no speed.
            var.Y += emitter.DirectionOrigin.Y;

            // Normalize direction.
            if (var.X != 0.0f || var.Y != 0.0f)
            {
                Vector2D.Normalize(in var, out var);
            }

            // Transform direction.
            particle->Direction.X = (transform.A * var.X) + (transform.B * var.Y);
            // Normalizing comes before the transform, so a transform that scales or shears also
            // changes the length that speed then multiplies.
            particle->Direction.Y = (transform.C * var.X) + (transform.D * var.Y);
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Speed.
            float speed = emitter.Speed + (emitter.SpeedVariance * spread);

            // Speed scales only the emitter-derived part; the inherited emitter motion added below
            // is not multiplied by it.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Radial acceleration.
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * spread);
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Tangential acceleration.
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * spread);

            // Inherit speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // SpeedInheritance is a direct fraction of the emitter's own velocity; 0.5 adds half
            // of emitterContext.Direction.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Generate base color.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // ColorInheritance blends keyframe 0 toward the emitter's color: 0 keeps the keyframe
            // value and 1 takes the emitter's. Example: keyframe R 1.0, emitter R 0.2 and
            // inheritance 0.25 give 0.8, and variance 0.1 at spread -0.5 then makes it 0.75.
            particle->ColorR = (particle->ColorR * (1f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * spread;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Each channel gets its own spread, so the channels vary independently rather than
            // together.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * spread;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * spread;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * spread;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Generate base size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * spread;
            // StepParticle recopies SizeX into RenderSizeX before adding turbulence, so the
            // turbulence change never builds up in SizeX.
            particle->RenderSizeX = particle->SizeX;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // Generate base frame and frame speed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * spread;
            spread = 1.0f - (random.NextFloat() * 2.0f);

            // NextKeyFrame replaces this value, setting either a speed toward the next keyframe's
            // frame or a fresh random emitter speed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * spread;
        }

        /// <summary>
        /// frameTime is in milliseconds and delta in seconds, so 16 ms gives delta 0.016 and
        /// invdelta 62.5.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Recalculate time.
            float delta = frameTime * 0.001f, invdelta = 1.0f / delta;
            // This only grows across frames, and it scrolls the turbulence map in StepParticle.
            layer.ElapsedTime = layer.ElapsedTime + delta;

            // fixed pins the byte array so the particle pointers stay valid for the frame; none of
            // them may outlive this block.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)data;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];

                // Transform physics parameters first.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per frame here rather than once per particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // Simulate particles.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // The particle stays in its segment while its age is short of the keyframe it
                    // is heading to; otherwise it has arrived.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                    {
                        // Increase particle's life time.
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, delta);
                    }
                    else
                    {
                        // Move to next keyframe and if impossible, then remove particle.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Remove particle.
                            layer.ParticlesCount--;

                            // This is a swap-remove: the last live record fills the hole, so order
                            // is not preserved but the live records stay packed.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The loop revisits this particle and ProcessLifeTime adds delta
                            // again, so this undo makes the age grow by delta once while it is
                            // checked against the new keyframe. A particle can cross several
                            // keyframes in one frame this way. After a loopback, the age goes to
                            // -delta and back to 0.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Index i is revisited. After a removal it holds the unprocessed particle
                        // moved in from the end; after an advance it holds the same particle. If
                        // the removed particle was the last, the next i++ reaches the new count
                        // and the loop ends.
                        i--;
                    }
                }

                // Render emitted particles.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // Cache.
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is the smaller of ParticleLimit and Capacity. The cast turns a
                // negative limit into a large value, which then falls back to Capacity.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }

                // Render by count.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst particles start at the emitter's current position, get their rates,
                    // and are not aged or stepped until the next frame. When the limit stops this
                    // loop, the rest of EmitParticleCount stays queued for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        // Generate particle.
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);

                        // Next keyframe.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;

                        // Count--.
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Cache.
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate serves as the time in seconds between spawns, since it is compared
                // with accumulated time. A value of 0 or less turns rate emission off.
                float frequency = emitterEnvironment.EmissionRate;

                if (frequency > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Validate duration.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // Process emitting in part of life time.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                // The two percents limit emission to a window of the context's
                                // LifeTime. For example, 0.2 and 0.6 of 5 s emit only from 1 s to
                                // 3 s, and the defaults 0 and 1 skip this check.
                                float vali, vale;

                                // Process emission.
                                vali = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                vale = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < vali || emitterContext.ElapsedTime > vale)
                                {
                                    // This skip, like an expired duration, leaves EmitCount
                                    // untouched, so time outside the window does not pile up into
                                    // a catch-up burst.
                                    continue;
                                }
                            }

                            // EmitCount carries less than one period of leftover time. Example:
                            // delta 0.016, period 0.01 and carry 0.006 give ema 0.022. Particles
                            // spawn at 0.012 left (fraction 0.75) and at 0.002 left (0.125), and
                            // 0.002 is carried over.
                            float ema = emitterContext.EmitCount + delta;

                            while (ema >= frequency && layer.ParticlesCount < maxParticles)
                            {
                                // Substruct frequency, probably to 0.
                                ema -= frequency;

                                // Generate particle.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, ema * invdelta);
                                // The rates must be set before ProcessLifeTime and StepParticle
                                // use them. Here ema is also the particle's age, since it was born
                                // that long before the end of the frame.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // A rate-spawned particle is first aged by the time since its
                                // birth. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, ema);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // When the particle is not kept, the count stays put and the next
                                // spawn overwrites the same slot.
                                if (kept)
                                {
                                    // Stepping by ema moves the particle as far as it would have
                                    // gone since birth, which keeps rate-spawned particles evenly
                                    // spaced.
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, ema);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the limit stopped spawning. Whole periods
                            // are dropped, so 0.035 with period 0.01 becomes 0.005.
                            if (ema >= frequency)
                            {
                                ema %= frequency;
                            }

                            emitterContext.EmitCount = ema;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The target time is StartTimePercent of LifeTime for the keyframe being headed to. With
        /// LifeTime 2 s and 0.5, the particle stays in its segment while its age is under 1 s. Age
        /// counts from birth or from the last loopback.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Increase particle's time.
            particle->ElapsedTime += timeInSeconds;

            // Validate particle.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by scale into the per-frame context that StepParticle reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Steps run in order: keyframe rates, forces on velocity, position, then render-only
        /// offsets. Position and Direction carry over between calls, while RenderPosition and
        /// RenderSizeX are rebuilt each call. Blend, curve and turbulence offsets therefore never
        /// accumulate.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // Save some life.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D totalAccel = Vector2D.Zero;
            Vector2D temp;

            // Radial and tangential acceleration follow the offset from EmitPosition. A zero
            // offset has no direction, so both are skipped rather than normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(particle->Position, out Vector2D radial);
                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel swirls
                // particles around the emission point.
                Vector2D tan = new Vector2D(radial.Y, -radial.X);

                // Convert accelerations to vectors.
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tan.X *= particle->TangentialAccel;
                tan.Y *= particle->TangentialAccel;

                // Apply these accelerations.
                totalAccel.X = radial.X + tan.X;
                totalAccel.Y = radial.Y + tan.Y;
            }

            // Apply gravity.
            totalAccel.X += context->Gravity.X;
            totalAccel.Y += context->Gravity.Y;

            // Apply magnetic.
            temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            // The pull grows linearly with the distance from the particle's absolute position,
            // EmitPosition plus Position, to MagneticPoint.
            temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(totalAccel, temp, out totalAccel);

            // Apply air resistance.
            temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // This force opposes the current velocity in proportion to it.
            temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(totalAccel, temp, out totalAccel);

            // Adjust velocity with total acceleration
            particle->Direction.X += totalAccel.X * timeInSeconds;
            // Velocity is updated first, so the position step below uses the new velocity.
            particle->Direction.Y += totalAccel.Y * timeInSeconds;

            // Apply velocity to position.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Apply wind.
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves position directly rather than adding to velocity, so air resistance does
            // not damp it and it does not build up.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Calculate render position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blending process.
            float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            // The render position is drawn toward BlendPosition in step with life and
            // BlendAlphaMultiplier; the physics Position is left alone.
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);

            // Moving by Bezier curve.
            float pcnt = particle->ElapsedTime / particle->LifeTime;

            Vector2D.CubicBezierInterpolation(
                physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint,
                pcnt,
                out Vector2D bp
            );
            // The curve point at the life fraction is added as an offset, not used as the
            // position.
            Vector2D.Add(particle->RenderPosition, bp, out particle->RenderPosition);

            // Make position in right direction.
            // Have to get image coodinate.
            int px, py;
            // The sample point scrolls with layer time times TurbulenceEvolution. It is then
            // truncated to whole pixels and mirrored about 0 by the absolute value.
            px = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            py = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Get abs values.
            px = px < 0 ? -px : px;
            py = py < 0 ? -py : py;

            // tcount counts whole map tiles and cp is the place inside the tile. With width 4, px
            // 6 gives tile 1 and cp 2, and the odd tile flips cp to 1. px 0 to 7 thus read columns
            // 0,1,2,3,3,2,1,0, so the map meets itself at its edges.
            int
                tcountx = px / physicsEnvironment.TurbulenceMapImageSize.Width,
                tcounty = py / physicsEnvironment.TurbulenceMapImageSize.Height,
                cpx = px - (tcountx * physicsEnvironment.TurbulenceMapImageSize.Width),
                cpy = py - (tcounty * physicsEnvironment.TurbulenceMapImageSize.Height);

            // If count is odd, then get inverted coordinate.
            cpx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (cpx << 1)) * (tcountx & 1);
            cpy += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (cpy << 1)) * (tcounty & 1);

            // Fade in into turbulence effect.
            float fade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            // Turbulence ramps in linearly from birth over TurbulenceFadeInTime and then holds at
            // full strength.
            if (fade > 1.0f)
            {
                fade = 1.0f;
            }

            // Get normalized pixel.
            byte* timage = (byte*)((IntPtr)physicsEnvironment.TurbulenceMapImage).ToPointer();
            // The map is read as one byte per pixel, row-major, with Width bytes per row.
            Vector2D offdir;

            offdir.X = timage[cpy * physicsEnvironment.TurbulenceMapImageSize.Width + cpx];
            // Y reads the same column in the vertically flipped row, so one single-channel map
            // yields two offsets.
            offdir.Y = timage[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - cpy) * physicsEnvironment.TurbulenceMapImageSize.Width + cpx];

            Vector2D.Multiply(offdir, 2.0f / 255.0f, out offdir);
            // Each byte maps from 0..255 to -1..1: 0 gives -1, 255 gives 1 and 128 gives about
            // 0.004.
            Vector2D.Subtract(offdir, 1.0f, out offdir);

            // Get pixel.
            Vector2D.Multiply(offdir, physicsEnvironment.TurbulenceAffectPosition * fade, out Vector2D padd);
            Vector2D.Add(particle->RenderPosition, padd, out particle->RenderPosition);

            // Semi-random scaling.
            float sizefade = physicsEnvironment.TurbulenceAffectSize * fade;
            // Only the X offset drives size, and only RenderSizeX changes; the clamp stops the
            // drawn size from going negative.
            particle->RenderSizeX += offdir.X * sizefade;

            // 0.0f is minimal.
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
        }

        /// <summary>
        /// Sets per-second rates so each flagged value, with its variance, reaches the next
        /// keyframe's value just as the age reaches that keyframe's start. When it returns false,
        /// nothing is changed. Keyframe 0 is only a starting point, since a loopback moves the
        /// index from 0 straight to 1.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe the particle ends unless Loopback is set and it has a lifetime.
            // Loopback restarts it at keyframe 0 with its age reset to 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Cache.
            ref KeyFrame2 curFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left and decide which values change in the
            // coming segment. Cleared flags give zero rates, so those values hold.
            ParticlesFlags flags = curFrame.UpdateFlags;

            // Get next.
            particle->KeyFrameIndex++;

            ref KeyFrame2 nxtFrame = ref keyframes[particle->KeyFrameIndex];
            // invTime is the inverse of the time left. Example: LifeTime 2 s, next start 0.5 and
            // age 0.2 s give 1.25, so ColorA going from 1 to 0 gets -1.25 per second and reaches 0
            // after 0.8 s.
            float invTime, rand, val;

            // Process fields.
            invTime = 1.0f / (nxtFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // Color and size draw only when their flag is set, so the set of flags changes how
            // many draws a particle uses.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                val = nxtFrame.Color.R;
                particle->DeltaColorR = ((val + (nxtFrame.ColorVariance.R * rand)) - particle->ColorR) * invTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                val = nxtFrame.Color.G;
                particle->DeltaColorG = ((val + (nxtFrame.ColorVariance.G * rand)) - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                val = nxtFrame.Color.B;
                particle->DeltaColorB = ((val + (nxtFrame.ColorVariance.B * rand)) - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                val = nxtFrame.Color.A;
                particle->DeltaColorA = ((val + (nxtFrame.ColorVariance.A * rand)) - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((nxtFrame.Size.X + (nxtFrame.SizeVariance.X * rand)) - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // That is that rand.
            rand = 1.0f - (random.NextFloat() * 2.0f);

            // The draw above happens whatever the Frame flag is. With the flag, FrameSpeed aims at
            // the next frame; without it, a fresh random emitter speed replaces the old one.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nxtFrame.Frame + (nxtFrame.FrameVariance * rand)) - particle->Frame) * invTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * rand);
            }

            return true;
        }
    }
}
