/*
 * Advances a layer of particles stored as raw bytes in layer.ParticlesData, read in place as
 * Particle5750856 structs through a fixed pointer. Update runs once per frame. It first ages and
 * moves each live particle, switching it to its next key frame or removing it when a key frame
 * start is reached. It then adds each emitter context's initial burst and finally emits by rate.
 * InitParticle sets up a new particle, NextKeyFrame sets per-second deltas toward the following
 * key frame, and StepParticle applies them with the motion forces. ParticlesCount only grows while
 * it is below the lesser of the emitter's ParticleLimit and the layer Capacity.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary><see cref="LayerUpdater"/> of <see cref="Particle5750856"/> particles.</summary>
    public class LayerUpdater1045940220 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record. Update casts ParticlesData to Particle5750856*, so
        /// this size must describe the same struct.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5750856); }
        }

        /// <summary>Creates a particle with specified values.</summary>
        /// <param name="emitter"><see cref="Emitter.Emitter"/>s from whitch properties of the emitter will be got.</param>
        /// <param name="origin">Origin whitch must be subtracted from the particle final position.</param>
        /// <param name="particle">Description of properties of a particle.</param>
        /// <param name="delta">Weight of particle velocity, position, size, color and other dynamic parameters of the previous states of the emitter and the new ones.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            //Initialize life time
            float mvariance = 1.0f - random.NextFloat() * 2;

            // Each mvariance is 1 - 2r for a fresh random r, so r = 0.25 gives 0.5 and r = 0.75
            // gives -0.5. It scales a variance that is added to a base value, here the lifetime.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * mvariance;
            // Index 0 and zero elapsed time are what NextKeyFrame expects next: both emit paths in
            // Update call it right after this, to aim the particle at key frame 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D interpolatedPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
            // context's current position and delta 1 its previous one. Update passes the share of
            // the frame left after the birth, so earlier births land nearer PrevPosition. E.g.
            // Position (10,0), PrevPosition (0,0) and delta 0.75 give (2.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interpolatedPosition);
            Vector2D.Multiply(in interpolatedPosition, delta, out interpolatedPosition);
            Vector2D.Add(in emitterContext.Position, in interpolatedPosition, out particle->EmitPosition);

            Vector2D emitPt;

            // The emitter's shape function gives a local emission point. Jitter and offsets are
            // added to it before the transform is applied.
            emitter.Function.Function(random, emitter, out emitPt);

            float x = random.NextFloat();

            // (x*2 - 1) turns x into a signed factor, e.g. x = 0.75 gives half of
            // PositionVariance.X. The offset EmitterPosition - origin is added unscaled.
            emitPt.X += (x * 2 - 1) * emitter.PositionVariance.X;
            emitPt.X += emitter.EmitterPosition.X - origin.X;

            float y = random.NextFloat();

            emitPt.Y += (y * 2 - 1) * emitter.PositionVariance.Y;
            emitPt.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is an offset from EmitPosition, mapped by the 2x2 part of transform (A B
            // over C D) with no translation. RenderPosition is EmitPosition plus this offset.
            particle->Position.X = transform.A * emitPt.X + transform.B * emitPt.Y;
            particle->Position.Y = transform.C * emitPt.X + transform.D * emitPt.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            mvariance = 1.0f - random.NextFloat() * 2;

            float dx, dy;
            // Angle is in degrees plus a signed variance. The unit direction dx, dy is transformed
            // like the position, so a rotating or mirroring transform also turns the launch
            // direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * mvariance), out dx, out dy);

            particle->Direction.X = transform.A * dx + transform.B * dy;
            particle->Direction.Y = transform.C * dx + transform.D * dy;

            mvariance = 1.0f - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * mvariance;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * mvariance;

            // Inherited velocity is added after the transform and the speed scaling, so it is
            // neither transformed nor scaled by speed. SpeedInheritance 0.5 adds half of the
            // context's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            mvariance = 1.0f - random.NextFloat() * 2;

            // Each color channel starts from key frame 0, blended with the context color by
            // ColorInheritance: 0 keeps the key frame and 1 takes the context. E.g. R 1.0, context
            // 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8 before the variance. SizeX follows
            // the same steps with SizeInheritance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * mvariance;
            // RenderSizeX mirrors SizeX here and again after each StepParticle.
            particle->RenderSizeX = particle->SizeX;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            // This is the base frame rate. NextKeyFrame replaces it right away, with a delta
            // toward key frame 1, when key frame 0 has the Frame flag.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mvariance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are aged before any are created, so
        /// particles born in this call are not aged or stepped again by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime 500 gives 0.5 s. The reciprocal turns a leftover emit counter into a share
            // of the frame for InitParticle's delta.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsReversed = 1.0f / timeInSeconds;

            fixed (byte* bytes = layer.ParticlesData)
            {
                // Slots 0 to ParticlesCount-1 hold live particles. New particles are written at
                // index ParticlesCount and become live when the count is raised.
                Particle5750856* particles = (Particle5750856*)bytes;
                Emitter emitter = layer.Emitter;

                //Update ttl of particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the particle has reached the start of its current target key
                    // frame. This branch does not move it; the revisit below may.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, timeInSeconds))
                    {
                        // StepParticle gets the whole frame time. ProcessLifeTime has already
                        // added it to ElapsedTime, which StepParticle reads for the blend.
                        StepParticle(emitter, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // On a key frame change, i-- repeats this index. A kept particle has this
                        // frame's time taken back, so the revisit adds it once and, if the particle
                        // is then before its next key frame, steps it once by the full frame time;
                        // if it was removed, the particle swapped in from the end gets processed.
                        // Removal is swap-with-last, so particle order is not kept.
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                //Check if emit limit has been reached:
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity, e.g. ParticleLimit 500
                // with Capacity 200 gives 200.
                uint limit = (uint)emitter.ParticleLimit;

                if (limit > layer.Capacity)
                    limit = layer.Capacity;

                //Initialize N particles (N = InitialParticleCount)
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[e];

                    // The initial burst drains EmitParticleCount for each context. Whatever the
                    // cap stops stays in the count and is tried again on the next Update. Burst
                    // particles get delta 0, so they start at the context's current position, and
                    // they are not aged or stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);

                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                //Emit loop
                float emissionRate = emitter.EmissionRate;

                // EmissionRate acts as the seconds between births: the counter gathers frame time
                // and each birth spends one emissionRate. At 0 or less, rate emission is off and
                // context ElapsedTime is not advanced here either.
                if (emissionRate > 0)
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];

                        float time = emitterContext.ElapsedTime += timeInSeconds;

                        // Duration -1 means no end. Otherwise a context stops rate emission once
                        // its ElapsedTime passes Duration.
                        if (emitter.Duration == -1 || time <= emitter.Duration)
                        {
                            // The emit window is a share of the context's LifeTime. E.g. LifeTime
                            // 2 with StartEmitTimePercent 0.25 and EndEmitTimePercent 0.5 emits
                            // while ElapsedTime is in [0.5, 1.0). Outside the window EmitCount is
                            // left as it was.
                            float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= start &&
                                emitterContext.ElapsedTime < end)
                            {
                                float counter = emitterContext.EmitCount + timeInSeconds;

                                // E.g. emissionRate 0.25, EmitCount 0.125 and a 0.5 s frame give
                                // counter 0.625. Births happen at leftover 0.375 (delta 0.75) and
                                // 0.125 (delta 0.25), then 0.125 is kept for the next frame.
                                while (counter >= emissionRate && layer.ParticlesCount < limit)
                                {
                                    counter -= emissionRate;

                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], counter * timeInSecondsReversed);

                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // The leftover counter is the particle's age at the end of
                                    // this frame, so it is aged and stepped by that much. If that
                                    // age already reaches its next key frame start, ParticlesCount
                                    // is not raised and the next birth reuses the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, counter))
                                    {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], counter);

                                        layer.ParticlesCount++;
                                    }
                                }

                                // Counter can still hold a full interval only when the cap stopped
                                // the loop. The modulo drops that backlog, e.g. counter 0.6 with
                                // rate 0.25 keeps 0.1.
                                if (counter >= emissionRate)
                                    counter %= emissionRate;

                                emitterContext.EmitCount = counter;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Adds the time to ElapsedTime and returns true while the particle is before the start of
        /// the key frame at KeyFrameIndex. After NextKeyFrame, that index is the next key frame.
        /// E.g. LifeTime 2 and StartTimePercent 0.5 give a 1 s boundary: the result turns false
        /// once ElapsedTime reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>Updates particle position and other related parameters.</summary>
        /// <param name="description"><see cref="Emitter.Emitter"/>s from whitch properties of the emitter will be got.</param>
        /// <param name="particle">Description of properties of a particle.</param>
        /// <param name="timeInSeconds">Time passed since previous update.</param>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            //physiacal part
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Deltas are per second and set by NextKeyFrame, so these are linear steps toward the
            // next key frame's values. Properties without their flag have delta 0 and stay put.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame advances by FrameSpeed per second, which is either an emitter rate or a key
            // frame delta.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D a = Vector2D.Zero;

            //calc acceleration
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along Position, the offset from EmitPosition.
                // Tangential is that unit vector turned a quarter, (y, -x), e.g. radial (1,0)
                // gives (0,-1). A zero offset has no direction, so this part is skipped and only
                // the forces below apply.
                Vector2D radial;
                Vector2D.Normalize(in particle->Position, out radial);

                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                a.X = radial.X + tangential.X;
                a.Y = radial.Y + tangential.Y;
            }

            a.X += description.Gravity.X;
            a.Y += description.Gravity.Y;

            Vector2D magnet;

            // The magnet pulls from the particle's absolute place, EmitPosition + Position, toward
            // MagneticPoint, with a pull that grows with distance.
            magnet.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnet.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in a, in magnet, out a);

            Vector2D airResistance;

            // Air resistance opposes the current velocity in proportion to it.
            airResistance.X = -particle->Direction.X * description.AirResistance;
            airResistance.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in a, in airResistance, out a);

            // Velocity is updated before position, so this frame's acceleration already affects
            // this frame's move.
            particle->Direction.X += a.X * timeInSeconds;
            particle->Direction.Y += a.Y * timeInSeconds;

            // The exponent is the step in whole milliseconds, truncated: a 0.0167 s step gives 16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //add wind
            particle->Position.X += description.Wind.X * timeInSeconds;
            // Wind moves the position directly and is not stored in Direction, so air resistance
            // and viscosity do not act on it.
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age: at half the lifetime with BlendAlphaMultiplier 1 it
            // is 0.5. Only RenderPosition is mixed toward BlendPosition; Position is unchanged.
            float interpolation = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, interpolation, out particle->RenderPosition);
        }

        /// <summary>Seeks and sets next key frame.</summary>
        /// <param name="emitter"><see cref="Emitter.Emitter"/>s from whitch properties of the emitter will be got.</param>
        /// <param name="particle">Description of properties of a particle.</param>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            // At or after the last key frame the particle either dies, returning false, or
            // restarts at key frame 0 with its elapsed time cleared when Loopback is set. A
            // particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                    return false;

                //Reset index and time
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Flags come from the key frame being left, so that frame decides which properties
            // change on the way to the next one.
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // time is the reciprocal of the seconds left until the next key frame starts, so each
            // delta reaches its target exactly then. E.g. ColorA 1 heading to 0, next start 0.5 of
            // LifeTime 2 (1 s), and ElapsedTime 0.25 give time = 1/0.75 and DeltaColorA = -4/3 per
            // second.
            float time = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float v;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // A random draw is taken only for flagged properties, so the flags change how many
                // draws one call uses.
                v = 1.0f - random.NextFloat() * 2;

                float nc = next.Color.R;

                particle->DeltaColorR = (nc + next.ColorVariance.R * v - particle->ColorR) * time;
            }
            else particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                v = 1.0f - random.NextFloat() * 2;

                float nc = next.Color.G;

                particle->DeltaColorG = (nc + next.ColorVariance.G * v - particle->ColorG) * time;
            }
            else particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                v = 1.0f - random.NextFloat() * 2;

                float nc = next.Color.B;

                particle->DeltaColorB = (nc + next.ColorVariance.B * v - particle->ColorB) * time;
            }
            else particle->DeltaColorB = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0f - random.NextFloat() * 2;

                float na = next.Color.A;

                particle->DeltaColorA = (na + next.ColorVariance.A * v - particle->ColorA) * time;
            }
            else particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0f - random.NextFloat() * 2;

                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * v - particle->SizeX) * time;
            }
            else particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                v = 1.0f - random.NextFloat() * 2;

                particle->DeltaRotate = (next.Rotate + next.RotateVariance * v - particle->Rotate) * time;
            }
            else particle->DeltaRotate = 0;

            // This draw is taken whether or not Frame is flagged. With the flag, FrameSpeed
            // becomes a delta toward the next Frame; without it, FrameSpeed is a fresh emitter
            // rate with variance.
            v = 1.0f - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * v - particle->Frame) * time;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;


            // Reached whenever a next key frame has been set, including after a loopback restart.
            return true;
        }
    }
}
