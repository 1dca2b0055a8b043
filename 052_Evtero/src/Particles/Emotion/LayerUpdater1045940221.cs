/*
 * Advances a layer of particles, stored as raw Particle5750856 records in layer.ParticlesData,
 * each of which also drives a child emitter context in layer.BirthLayer. Update ages and moves
 * every live particle, then copies its new position, velocity, color and size into the BirthLayer
 * context at the same index. It adds a context with each new particle and removes the one at the
 * particle's index when that particle dies. InitParticle, NextKeyFrame, ProcessLifeTime and
 * StepParticle set up, retarget, age and move a single particle, and Update calls them in that
 * order for rate births. ParticlesCount only grows while it is below the lesser of ParticleLimit
 * and Capacity.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary><see cref="LayerUpdater"/> of <see cref="Particle5750856"/> particles.</summary>
    public class LayerUpdater1045940221 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record. Update reads ParticlesData as Particle5750856*, so
        /// this size must describe that struct.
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

            // Each mvariance is 1 - 2r for a fresh random r, so r = 0.25 gives 0.5. It scales a
            // variance added to a base value, here the lifetime. The particle's lifetime is also
            // copied to its child context as that context's LifeTime.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * mvariance;
            // Index 0 and zero elapsed time are what NextKeyFrame expects, and Update calls it
            // right after this call.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D interpolatedPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 is the
            // context's current position and delta 1 its previous one. E.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.75 give (2.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interpolatedPosition);
            Vector2D.Multiply(in interpolatedPosition, delta, out interpolatedPosition);
            Vector2D.Add(in emitterContext.Position, in interpolatedPosition, out particle->EmitPosition);

            Vector2D emitPt;

            // The shape function gives a local emission point. Jitter and the EmitterPosition -
            // origin offset are added to it before the transform is applied.
            emitter.Function.Function(random, emitter, out emitPt);

            float x = random.NextFloat();

            // (x*2 - 1) turns x into a signed factor, e.g. x = 0.75 gives half of
            // PositionVariance.X.
            emitPt.X += (x * 2 - 1) * emitter.PositionVariance.X;
            emitPt.X += emitter.EmitterPosition.X - origin.X;

            float y = random.NextFloat();

            emitPt.Y += (y * 2 - 1) * emitter.PositionVariance.Y;
            emitPt.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform (A B over C D) is applied, with no translation. The
            // offset stays relative to EmitPosition.
            particle->Position.X = transform.A * emitPt.X + transform.B * emitPt.Y;
            particle->Position.Y = transform.C * emitPt.X + transform.D * emitPt.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            mvariance = 1.0f - random.NextFloat() * 2;

            float dx, dy;
            // Angle is in degrees plus a signed variance. The direction is transformed like the
            // position, then scaled by speed.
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

            // Inherited velocity is added after the transform and speed scaling, so it is neither
            // transformed nor scaled by speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            mvariance = 1.0f - random.NextFloat() * 2;

            // Each channel blends key frame 0 with the context color by ColorInheritance, then
            // adds variance. E.g. R 1.0, context 0.2 and inheritance 0.25 give 0.8 before the
            // variance. SizeX uses SizeInheritance the same way.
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
            particle->RenderSizeX = particle->SizeX;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * mvariance;

            mvariance = 1.0f - random.NextFloat() * 2;

            // NextKeyFrame replaces this right away when key frame 0 has the Frame flag.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mvariance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles and their child contexts are updated
        /// before any new particles are created.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime 500 gives 0.5 s. The reciprocal converts a leftover emit counter into a
            // share of the frame for InitParticle's delta.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsReversed = 1.0f / timeInSeconds;

            fixed (byte* bytes = layer.ParticlesData)
            {
                // Slots 0 to ParticlesCount-1 are live, and new particles are written at index
                // ParticlesCount.
                Particle5750856* particles = (Particle5750856*)bytes;

                // Each parent particle i owns EmitterContexts[i] in this birth layer. Contexts are
                // added, read and removed at the same indices as the particle slots.
                Layer birthLayer = layer.BirthLayer;
                Emitter emitter = layer.Emitter;

                //Update ttl of particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the particle reached the start of its current target key frame.
                    // It is not stepped and its child context is not updated in this branch.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, &particles[i], timeInSeconds);

                        // The context is filled after the step, so PrevPosition to Position spans
                        // the particle's move in this frame.
                        ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Position = particles[i].RenderPosition;
                        // The child sees the parent's current velocity, color and size, which its
                        // own emitter can inherit through its inheritance settings.
                        emitterContext.Direction = particles[i].Direction;
                        emitterContext.Color.R = particles[i].ColorR;
                        emitterContext.Color.G = particles[i].ColorG;
                        emitterContext.Color.B = particles[i].ColorB;
                        emitterContext.Color.A = particles[i].ColorA;
                        emitterContext.Size.X = particles[i].SizeX;
                    }
                    else
                    {
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            // The child context at index i is removed together with the particle
                            // in slot i, before the last particle is moved into that slot.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // i-- reprocesses the particle moved into slot i, or revisits one that
                        // changed key frame: the time taken back above is re-added, so it counts
                        // once, and if the particle is before its next key frame it is stepped
                        // once by the full frame time.
                        i--;
                    }
                }

                //Check if emit limit has been reached:
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity, e.g. 500 and 200 give 200.
                uint limit = (uint)emitter.ParticleLimit;

                if (limit > layer.Capacity)
                    limit = layer.Capacity;

                //Initialize N particles (N = InitialParticleCount)
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[e];

                    // Burst particles get delta 0 and are not aged or stepped this frame. Whatever
                    // the cap stops stays in EmitParticleCount and is tried again on the next
                    // Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);

                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        // Each new particle gets its own child context, added in the same order
                        // that ParticlesCount grows.
                        ref EmitterContext childContext = ref birthLayer.AddEmitter();

                        childContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so a burst-born child has no motion to
                        // spread over on its first frame.
                        childContext.PrevPosition = childContext.Position;
                        childContext.Direction = particles[layer.ParticlesCount].Direction;
                        childContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        childContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        childContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        childContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        childContext.Size.X = particles[layer.ParticlesCount].SizeX;
                        // The child starts with the birth emitter's initial burst count and an
                        // empty accumulator. Its LifeTime is the particle's, so its emit window is
                        // a share of its parent particle's life.
                        childContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        childContext.EmitCount = 0.0f;
                        childContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A draw at or below EmitProbability sets ElapsedTime to 0 and lets the
                        // child emit by rate. Otherwise float.MinValue, the most negative float,
                        // keeps ElapsedTime far below any non-negative start time, so the window
                        // test in the emit loop fails.
                        childContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                //Emit loop
                float emissionRate = emitter.EmissionRate;

                // EmissionRate is the seconds between births. At 0 or less, rate emission is off
                // and context ElapsedTime is not advanced.
                if (emissionRate > 0)
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];

                        float time = emitterContext.ElapsedTime += timeInSeconds;

                        // Duration -1 means no end. Otherwise rate emission stops once the
                        // context's ElapsedTime passes Duration.
                        if (emitter.Duration == -1 || time <= emitter.Duration)
                        {
                            // LifeTime 2 with percents 0.25 and 0.5 emits while ElapsedTime is in
                            // [0.5, 1.0).
                            float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= start &&
                                emitterContext.ElapsedTime < end)
                            {
                                float counter = emitterContext.EmitCount + timeInSeconds;

                                // E.g. rate 0.25, EmitCount 0.125 and a 0.5 s frame give counter
                                // 0.625. Births happen at leftover 0.375 (delta 0.75) and 0.125
                                // (delta 0.25), then 0.125 is kept.
                                while (counter >= emissionRate && layer.ParticlesCount < limit)
                                {
                                    counter -= emissionRate;

                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], counter * timeInSecondsReversed);

                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // The leftover counter is the particle's age at the end of the
                                    // frame. The context is added only if the particle is still
                                    // before its next key frame, which keeps contexts in step with
                                    // ParticlesCount. Otherwise the next birth reuses the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, counter))
                                    {
                                        ref EmitterContext childContext = ref birthLayer.AddEmitter();
                                        // PrevPosition is taken before the step and Position after
                                        // it, so the child's first frame spans the particle's
                                        // motion since birth.
                                        childContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                        StepParticle(emitter, &particles[layer.ParticlesCount], counter);

                                        childContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                        childContext.Direction = particles[layer.ParticlesCount].Direction;
                                        childContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                        childContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                        childContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                        childContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                        childContext.Size.X = particles[layer.ParticlesCount].SizeX;
                                        childContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // counter is the particle's age, so counter -
                                        // timeInSeconds sets the child's accumulator back by the
                                        // part of the frame before the birth. E.g. age 0.125 in a
                                        // 0.5 s frame gives -0.375.
                                        childContext.EmitCount = counter - timeInSeconds;
                                        childContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        childContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                                        layer.ParticlesCount++;
                                    }
                                }

                                // Counter can still hold a full interval only when the cap stopped
                                // the loop. The modulo drops that backlog, e.g. 0.6 with rate 0.25
                                // keeps 0.1.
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
        /// the key frame at KeyFrameIndex, the next one after NextKeyFrame. E.g. LifeTime 2 and
        /// StartTimePercent 0.5 turn the result false at 1 s.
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
            // Deltas are per second and set by NextKeyFrame. The stepped color and size values are
            // what Update copies into the child context.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame advances by FrameSpeed per second, either an emitter rate or a key frame
            // delta.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D a = Vector2D.Zero;

            //calc acceleration
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration follows the offset from EmitPosition, and tangential is that
                // unit vector turned a quarter, (y, -x). A zero offset has no direction, so this
                // part is skipped.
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

            // The magnet pulls from EmitPosition + Position toward MagneticPoint, with a pull that
            // grows with distance.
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

            // The exponent is the step in whole milliseconds, truncated: 0.0167 s gives 16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //add wind
            particle->Position.X += description.Wind.X * timeInSeconds;
            // Wind moves the position directly and is not stored in Direction, which is what the
            // child context inherits.
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age: half the lifetime with multiplier 1 gives 0.5. The
            // blended RenderPosition is what the child context gets as its Position.
            float interpolation = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, interpolation, out particle->RenderPosition);
        }

        /// <summary>Seeks and sets next key frame.</summary>
        /// <param name="emitter"><see cref="Emitter.Emitter"/>s from whitch properties of the emitter will be got.</param>
        /// <param name="particle">Description of properties of a particle.</param>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            // Past the last key frame the particle dies, or restarts at key frame 0 with its time
            // cleared when Loopback is set. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                    return false;

                //Reset index and time
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Flags come from the key frame being left and decide which properties change on the
            // way to the next one.
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // time is the reciprocal of the seconds left until the next key frame starts, so each
            // delta reaches its target exactly then. E.g. 0.75 s left and ColorA going from 1 to 0
            // give -4/3 per second.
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

            // This draw is taken whether or not Frame is flagged. Without the flag, FrameSpeed is
            // re-rolled from the emitter's rate and variance.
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
