#nullable enable

using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Drives one layer whose particles are Particle14139464 structs stored back to back in the
    /// layer's byte buffer. Update runs three phases in order: it ages and moves the existing
    /// particles, spawns the pending burst particles for each emitter context, and then spawns
    /// particles at the emission rate. Each live particle is paired with an emitter context in the
    /// birth layer at the same index, and the particle's state is copied into that context every
    /// frame.
    /// </summary>
    public class LayerUpdater1054328829 : LayerUpdater
    {
        /// <summary>
        /// Gives the stride for reading ParticlesData as an array of particles; the buffer and
        /// Capacity are counted in these units.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Sets every starting value of a new particle from the emitter and its parent context.
        /// Here delta is a 0..1 interpolation fraction, not seconds: 0 spawns at the context's
        /// current position and 1 at its previous position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D offset = default, position;

            // Turns NextFloat into a symmetric variance factor: 0.25 gives 0.5 and 0.75 gives
            // -0.5. Each later property draws its own factor.
            float s = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * s;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D kinematicPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With a 0.016 s frame
            // and 0.004 s of leftover time, delta is 0.25, so the particle starts a quarter of the
            // way back along the parent's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out kinematicPosition);
            Vector2D.Multiply(in kinematicPosition, delta, out kinematicPosition);
            Vector2D.Add(in emitterContext.Position, in kinematicPosition, out particle->EmitPosition);

            // The emitter's shape function supplies the base offset, and the box jitter and the
            // emitter offset from the origin are added to it.
            emitter.Function.Function(random, emitter, out position);
            // The raw random value is kept in offset because it also picks the colour mask texel,
            // so the mask sample follows where the particle landed inside the variance box.
            offset.X = random.NextFloat();
            // (r * 2 - 1) spreads the value over plus or minus the variance: r = 0.75 with
            // variance 10 adds 5.
            position.X += (offset.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            offset.Y = random.NextFloat();
            position.Y += (offset.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of transform is applied, with no translation, because
            // Position is stored relative to EmitPosition. RenderPosition is the absolute sum of
            // the two.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            s = 1f - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees. The unit direction is rotated by the same
            // 2x2 matrix before it is scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * s), out float dx, out float dy);
            particle->Direction.X = transform.A * dx + transform.B * dy;
            particle->Direction.Y = transform.C * dx + transform.D * dy;

            s = 1f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * s;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            s = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * s;

            s = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * s;

            // The inherited share of the parent's velocity is added after the transform, so it is
            // not rotated.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the [0,1) value onto a pixel column: width 64 and offset 0.5 give column 31.
            // The row is taken the same way from the height.
            int colorMaskX = (int)(offset.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskY = (int)(offset.Y * (emitter.ColorMaskImageSize.Height - 1));
            // ColorMaskImage must point to at least Width * Height 32-bit ARGB pixels stored row
            // by row with a stride of Width.
            uint* colorMaskPtr = (uint*)(IntPtr)emitter.ColorMaskImage;
            colorMaskPtr += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;
            Color colorMask = new Color { Argb = *colorMaskPtr };

            ColorF colorMaskF;
            // Converts the byte channels to 0..1, so 255 becomes 1.
            colorMaskF.R = colorMask.R * (1f / 255);
            colorMaskF.G = colorMask.G * (1f / 255);
            colorMaskF.B = colorMask.B * (1f / 255);
            colorMaskF.A = colorMask.A * (1f / 255);

            s = 1f - random.NextFloat() * 2;
            // Each channel is the first keyframe's colour times the mask, blended toward the
            // parent's colour by ColorInheritance, plus variance. For example, colour 1, mask 0.5,
            // inheritance 0.25 and parent 0 give 0.375 before variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The mask is stored so that NextKeyFrame can scale each later keyframe target by it
            // and the tint lasts the whole life.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * s;

            s = 1f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * s;

            s = 1f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * s;

            s = 1f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * s;

            s = 1f - random.NextFloat() * 2;
            // Size is inherited like colour but is not masked. RenderSizeX is the value that is
            // read for drawing.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * s;
            particle->RenderSizeX = particle->SizeX;

            s = 1f - random.NextFloat() * 2;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * s;

            s = 1f - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * s;

            s = 1f - random.NextFloat() * 2;
            // NextKeyFrame runs right after this in both spawn paths and always sets FrameSpeed
            // again.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, and the rest of the method works in seconds.
            float delta = frameTime * 0.001f;
            float invDelta = 1f / delta;

            // Pins the byte buffer so it can be walked as a particle array for the length of the
            // block.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesPtr;

                // Particle i of this layer owns birthLayer.EmitterContexts[i]. Adding or removing
                // a particle must add or remove the birth emitter at the same index so the pairing
                // holds.
                Layer birthLayer = layer.BirthLayer;

                Emitter emitter = layer.Emitter;

                // ParticlesCount is read again on each pass because removals shrink it while the
                // loop runs.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    //process lifetime

                    if (ProcessLifeTime(particles + i, emitter.KeyFrames, delta))
                    {
                        // The particle is still before the start of its target keyframe, so it is
                        // integrated for the whole frame.
                        StepParticle(emitter, particles + i, delta);
                    }
                    else
                    {
                        // The target keyframe has been reached. Either new rates toward the
                        // following keyframe are set up, or the particle has expired and is
                        // removed.
                        if (!NextKeyFrame(random, emitter, particles + i))
                        {
                            // The removal swaps the last particle into slot i, so order is not
                            // kept. The birth layer's removal at the same index keeps the pairing.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The revisit below adds this frame's time again, so it is taken back here.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Slot i is visited again: after a removal it now holds the swapped-in
                        // particle, and after a keyframe change it is aged again under the new
                        // segment.
                        i--;
                        continue;
                    }

                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    // The old position is kept as PrevPosition so that children spawned later can
                    // be placed along this frame's movement.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;

                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;

                    emitterContext.Size.X = particles[i].SizeX;
                }

                // This layer's own emitter contexts, one per emitter, are the sources that spawn
                // new particles here.
                var emitterContexts = layer.EmitterContexts;

                // Spawning never goes past the buffer capacity, even if the emitter allows more.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // Burst phase: each context's pending EmitParticleCount is spawned at its current
                // position, with delta 0, until the limit is reached.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // Setting PrevPosition equal to Position stops the first interpolated
                        // spawn from a new child emitter jumping back to an old location.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;

                        // Each new child context starts with the birth emitter's full burst count.
                        // Its lifetime is this particle's, so the start and end emit percentages
                        // scale with that lifetime.
                        birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                        // A context that loses the probability roll starts at float.MinValue.
                        // Adding a frame's delta leaves it hugely negative, so it stays out of the
                        // emit window and does only its burst.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds per particle. The accumulator gains delta and loses
                // one emitRate for each particle spawned.
                float emitRate = emitter.EmissionRate;

                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Age advances even outside the emit window, which moves the context
                        // toward its start time and toward Duration.
                        emitterContext.ElapsedTime += delta;

                        // A Duration of -1 means emission has no time limit.
                        if (emitter.Duration != -1f && emitterContext.ElapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        // The emit window is a fraction of the context's lifetime: with lifetime
                        // 2, start 0.25 and end 0.75, emission runs from 0.5 s to 1.5 s.
                        float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime)
                        {
                            // With emitRate 0.01, a stored 0.003 and delta 0.016, count is 0.019.
                            // One particle is spawned with 0.009 s of leftover age, and 0.009 is
                            // stored for the next frame.
                            float count = emitterContext.EmitCount + delta;

                            while (count >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                count -= emitRate;
                                // count * invDelta is the fraction of the frame that has passed
                                // since this particle's birth. Earlier births sit closer to the
                                // parent's previous position.
                                InitParticle(random, emitter, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, count * invDelta);
                                NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

                                // The newborn is aged by its leftover time. If that already takes
                                // it past its first segment, ParticlesCount is not increased, so
                                // the slot is reused by the next spawn.
                                if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, count))
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition takes the position before the step and Position
                                    // the position after it, so the child context sees the
                                    // movement made during the catch-up step.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    StepParticle(emitter, particles + layer.ParticlesCount, count);

                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;

                                    birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                    // The accumulation here adds delta before it compares.
                                    // Starting at count - delta makes the child's first
                                    // accumulation resume from this particle's age.
                                    birthEmitterContext.EmitCount = count - delta;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }

                            // If the particle limit stopped the loop, whole intervals are dropped
                            // and only the remainder is kept: 0.035 with rate 0.01 becomes 0.005.
                            // This stops a backlog from building up.
                            if (count >= emitRate) 
                            {
                                count %= emitRate;
                            }

                            emitterContext.EmitCount = count;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before the start of its current
        /// target keyframe. With lifetime 2 and start percent 0.5, it returns true until the age
        /// reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Moves colour, size and rotation by the per-second rates that NextKeyFrame set, then sums
        /// the forces, integrates velocity and position, and rebuilds the draw position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            {
                // Radial and tangential acceleration need a direction away from the emit point. At
                // zero offset they are skipped so a zero vector is never normalized.
                if (particle->Position.X != 0f || particle->Position.Y != 0f)
                {
                    Vector2D t = default;
                    Vector2D.Normalize(in particle->Position, out t);

                    // (y, -x) is the radial direction turned a quarter turn: (1, 0) becomes (0,
                    // -1).
                    Vector2D normalize = new Vector2D(t.Y, -t.X);
                    t.X *= particle->RadialAccel;
                    t.Y *= particle->RadialAccel;
                    normalize.X *= particle->TangentialAccel;
                    normalize.Y *= particle->TangentialAccel;

                    acceleration.X = t.X + normalize.X;
                    acceleration.Y = t.Y + normalize.Y;
                }

                acceleration.X += description.Gravity.X;
                acceleration.Y += description.Gravity.Y;

                Vector2D offset;

                // Pull toward MagneticPoint grows with the distance from the particle's absolute
                // position, like a spring scaled by MagneticForce.
                offset.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
                offset.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

                Vector2D.Add(in acceleration, in offset, out acceleration);

                Vector2D normalize2;

                // Air resistance works against the current velocity in proportion to its size.
                normalize2.X = -particle->Direction.X * description.AirResistance;
                normalize2.Y = -particle->Direction.Y * description.AirResistance;

                Vector2D.Add(in acceleration, in normalize2, out acceleration);

                particle->Direction.X += acceleration.X * timeInSeconds;
                particle->Direction.Y += acceleration.Y * timeInSeconds;
            }

            // Viscosity is applied once per whole millisecond: 0.99 over 16 ms gives about 0.85.
            // Time is cut down to whole milliseconds, so 15.9 ms counts as 15.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly rather than the velocity, so viscosity and air
            // resistance do not slow it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The mix weight grows with the share of life used: age 1 of 2 with multiplier 0.5
            // gives 0.25. Only RenderPosition changes, and it is rebuilt from Position on each
            // step, so the blend does not build up.
            float blend = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);
        }

        /// <summary>
        /// Points the particle at the next keyframe and sets rates that reach that keyframe's
        /// values at its start time. It returns false when the particle should expire.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle14139464* particle)
        {
            // At the last keyframe there is no next target. Without Loopback, or with no lifetime,
            // the particle expires; with it, the age and keyframe index restart at 0.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags on the keyframe being left decide which channels animate during this
            // segment. The other channels are held constant with a rate of 0.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // timeInv is one over the seconds left until the target keyframe. With lifetime 2,
            // target start 0.5 and age 0.2, it is 1.25, so moving a colour from 0.2 to 0.6 takes a
            // rate of 0.5 per second.
            float timeInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float s; //variance

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                // The target colour is scaled by the mask stored at spawn, so tinted particles
                // keep their tint at every keyframe.
                var cr = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (cr + nextKeyFrame.ColorVariance.R * s - particle->ColorR) * timeInv;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                var cg = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (cg + nextKeyFrame.ColorVariance.G * s - particle->ColorG) * timeInv;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                var cb = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (cb + nextKeyFrame.ColorVariance.B * s - particle->ColorB) * timeInv;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                var ca = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (ca + nextKeyFrame.ColorVariance.A * s - particle->ColorA) * timeInv;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * s - particle->SizeX) * timeInv;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                s = 1f - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * s - particle->Rotate) * timeInv;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // The frame variance is drawn whether or not the flag is set. Without the flag,
            // FrameSpeed is rolled again from the emitter at each keyframe.
            s = 1f - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * s - particle->Frame) * timeInv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
            }

            return true;
        }
    }
}
