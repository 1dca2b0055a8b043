/*
 * Advances one particle layer per frame and spawns its particles, tinting each one from a colour
 * mask image sampled at its spawn jitter. Update steps or retires existing particles, emits each
 * context's initial burst, then emits at a steady rate, packing particles into the layer's
 * Particle13877320 buffer. InitParticle seeds a particle and stores its mask colour. NextKeyFrame
 * computes per-second rates toward the next key frame and scales the target colours by that stored
 * mask, while ProcessLifeTime and StepParticle age and move the particle. No birth or death layers
 * are touched, so particles here spawn no child emitters.
 */
using System;
using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updater for the Particle13877320 layout, whose particles also carry four ColorMask channels.
    /// All state lives in the layer's pinned byte buffer.
    /// </summary>
    public unsafe class LayerUpdater1054066684 : LayerUpdater
    {
        /// <summary>
        /// Size used to lay out and index the layer's raw particle buffer.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle13877320); } }

        /// <summary>
        /// Seeds a particle the same way as the plain layout, plus a colour mask lookup. The two
        /// random draws that jitter the spawn position also pick the mask pixel, so a particle
        /// placed at the left edge of its variance box reads the mask's left column.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter,ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D variance;

            float value = 1.0f - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitDelta = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitDelta);
            Vector2D.Multiply(in emitDelta, delta, out emitDelta);
            // The spawn point is the context position moved back toward PrevPosition by the frame
            // fraction delta.
            Vector2D.Add(in emitterContext.Position, in emitDelta, out particle->EmitPosition);

            EmitterFunction emitterFunction = emitter.Function;
            emitterFunction.Function(random, emitter, out var pos);
            variance.X = random.NextFloat();
            // variance.X and variance.Y keep the raw draws so that the mask lookup below can reuse
            // them.
            pos.X += (variance.X * 2 - 1) * emitter.PositionVariance.X + emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            pos.Y += (variance.Y * 2 - 1) * emitter.PositionVariance.Y + emitter.EmitterPosition.Y - origin.Y;

            // The transform rotates and scales the local offset; EmitPosition supplies the
            // translation.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2;
            float direction = emitter.Angle + emitter.AngleVariance * value;
            // Angle in degrees, turned by the same transform and then scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(direction), out var cos, out var sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            value = 1.0f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            value = 1.0f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;


            // Adds the inherited share of the emitting context's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps each draw onto a pixel index by truncation: with width 64, a draw of 0.5 gives
            // column 31.
            var x = (int)(variance.X * (emitter.ColorMaskImageSize.Width - 1));
            var y = (int)(variance.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as 32-bit ARGB pixels in rows of Width pixels, so the pixel at (x,
            // y) lies x + y * Width pixels from the start.
            uint* maskPtr = (uint*)emitter.ColorMaskImage;
            maskPtr += x + y * emitter.ColorMaskImageSize.Width;

            Color colorMask = default;
            colorMask.Argb = *maskPtr;

            ColorF maskF = default;
            // Each byte channel is scaled to 0..1, so a channel of 255 leaves the key frame colour
            // unchanged and 0 removes it.
            maskF.R = colorMask.R * (1.0f / 255);
            maskF.G = colorMask.G * (1.0f / 255);
            maskF.B = colorMask.B * (1.0f / 255);
            maskF.A = colorMask.A * (1.0f / 255);


            value = 1.0f - random.NextFloat() * 2;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The mask value is kept on the particle so that later key frame targets are tinted
            // the same way. It is applied before inheritance, so a ColorInheritance of 1 takes the
            // context colour untinted.
            particle->ColorMaskR = maskF.R;
            particle->ColorR *= maskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R  * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskF.G;
            particle->ColorG *= maskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;            
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskF.B;
            particle->ColorB *= maskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskF.A;
            particle->ColorA *= maskF.A;
            particle->ColorA = particle->ColorA  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * value;
            particle->RenderSizeX = particle->SizeX;

            value = 1.0f - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// Runs one frame, with frameTime in milliseconds. Pass 1 steps or removes live particles,
        /// pass 2 emits initial bursts and pass 3 emits by rate; new particles go into slot
        /// ParticlesCount.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float deltaInSeconds = frameTime * 0.001f;
            float frameTimeInv = 1.0f / deltaInSeconds;

            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)particlesPtr;

                Emitter emitter = layer.Emitter;

                // 1. Update

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before its target key frame: the particle is stepped by the whole
                    // frame and the loop moves to the next slot.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(emitter, &particles[i], deltaInSeconds);
                        continue;
                    }

                    // At a key frame boundary, a finished particle is swap-removed, with the last
                    // particle copied into slot i. Otherwise the frame time is taken back, so the
                    // retry counts it once against the new target.
                    if (NextKeyFrame(random, emitter, &particles[i]) == false)
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= deltaInSeconds;
                    }

                    // Re-runs slot i, which now holds the swapped-in particle or the same particle
                    // with new rates.
                    i--;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so that slot writes stay inside the buffer.
                uint particleLimit = (uint)emitter.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // 2. Emit initial

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Initial burst, emitted at the context's current position; an unfinished
                    // burst continues next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // 3. Emit norm (delta)

                float emitRate = emitter.EmissionRate;

                // Rate emission: EmissionRate is the time between particles, and EmitCount holds
                // the time accumulated toward the next one.
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Duration -1 disables the time limit. The clock advances even while the
                        // context is outside its emit window.
                        float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;

                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                            continue;

                        // The window bounds are fractions of the context's LifeTime.
                        float lowerEmit = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                        float upperEmit = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime >= lowerEmit && emitterContext.ElapsedTime < upperEmit)
                        {
                            float emit = emitterContext.EmitCount + deltaInSeconds;

                            // Each particle emitted here is back-dated by the leftover time. With
                            // 0.03 s accumulated and a rate of 0.01, the particles get ages 0.02,
                            // 0.01 and 0, and each is spawned and pre-aged to match.
                            while (emit >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emit -= emitRate;
                                InitParticle(random, emitter, ref emitterContext, origin,transform, &particles[layer.ParticlesCount], emit * frameTimeInv);
                                NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                // Pre-ages the particle by its back-dated time. A particle that
                                // already passes its first target key frame is not counted, and
                                // its slot is reused.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emit))
                                {
                                    StepParticle(emitter, &particles[layer.ParticlesCount], emit);

                                    layer.ParticlesCount++;
                                }

                            }

                            // After a stop at the limit, the leftover is cut below one interval so
                            // that a full layer does not release the missed particles later.
                            if (emit >= emitRate)
                                emit %= emitRate;

                            emitterContext.EmitCount = emit;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Advances the particle clock and returns true while it is short of the start time of key
        /// frame KeyFrameIndex, computed as StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }


        /// <summary>
        /// Integrates one particle. Colour, size and frame change linearly, and radial, tangential,
        /// gravity, magnetic and drag forces feed the velocity. Viscosity then damps it, velocity
        /// plus wind moves the position, and the render position is blended toward BlendPosition.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            // No radial or tangential force applies at the exact emit point, where Position has no
            // direction to normalise.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalize = default;
                Vector2D.Normalize(in particle->Position, out normalize);

                Vector2D radial = normalize;

                Vector2D tangental;
                // Perpendicular to the radial direction.
                tangental.X = normalize.Y;
                tangental.Y = -normalize.X;

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangental.X *= particle->TangentialAccel;
                tangental.Y *= particle->TangentialAccel;

                force.X = radial.X + tangental.X;
                force.Y = radial.Y + tangental.Y;
            }

            Vector2D temp;

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            temp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            temp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in force, in temp, out force);

            temp.X = -particle->Direction.X * description.AirResistance;
            temp.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in force, in temp, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // The damping exponent is the step in whole milliseconds, truncated.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position only, never the stored velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of life used, scaled by
            // BlendAlphaMultiplier, and is applied to a freshly rebuilt RenderPosition on each
            // step.
            float alpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, alpha, out particle->RenderPosition);

        }

        /// <summary>
        /// Advances to the next key frame and sets rates that reach its targets by its start time.
        /// The colour targets are multiplied by the particle's stored mask, so the tint persists
        /// through every segment. Returns false at the last frame unless looping is allowed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // The flags of the frame being left choose what changes.
            ParticlesFlags flags = currFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the seconds remaining until the next frame starts; 0.8 s left gives 1.25.
            float durationInv = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            var value = 0.0f;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                // The target red is the key frame colour times the mask red. With key 1.0, mask
                // 0.5, current red 0.5 and no variance, the rate is 0 and red holds.
                var passiveValue = nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((passiveValue + nextFrame.ColorVariance.R * value) - particle->ColorR) * durationInv;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((passiveValue + nextFrame.ColorVariance.G * value) - particle->ColorG) * durationInv;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((passiveValue + nextFrame.ColorVariance.B * value) - particle->ColorB) * durationInv;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((passiveValue + nextFrame.ColorVariance.A * value) - particle->ColorA) * durationInv;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = ((nextFrame.Size.X + nextFrame.SizeVariance.X * value) - particle->SizeX) * durationInv;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // Drawn regardless of the Frame flag; when the flag is not set, FrameSpeed is
            // re-rolled from the emitter settings.
            value = 1.0f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * value) - particle->Frame) * durationInv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
            }

            return true;
        }
    }
}
