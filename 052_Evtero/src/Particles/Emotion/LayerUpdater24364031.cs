/*
 * Advances a layer's particles each frame, spawns new ones, keeps a second layer's emitters on the
 * live particles and seeds a third layer where particles die. Particles are fixed-size records
 * packed in the layer's byte buffer. Update steps each live particle with StepParticle while
 * ProcessLifeTime reports time left in its keyframe segment. Otherwise it lets NextKeyFrame start
 * the next segment or removes the particle. New particles come from burst counts and from a
 * time-based rate per emitter context, and each one is set up by InitParticle and then
 * NextKeyFrame before use. All random draws come from the caller's XorshiftRandom, so the call
 * order fixes which values each particle receives.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater24364031 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one record in layer.ParticlesData, which Update reads as an array of
        /// Particle7585864.
        /// </summary>
        public override unsafe int ParticleSize {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => sizeof(Particle7585864);
        }

        /// <summary>
        /// Fills a new record from the emitter description. Position and Direction are relative to
        /// EmitPosition, the emitter context's position, so a particle's world position is
        /// EmitPosition + Position. The per-second deltas and the segment lifetime are left for the
        /// caller's NextKeyFrame call.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle7585864* particle)
        {
            var description = layer.Emitter;
            var tmp = 0f;
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Vector2D emit = default;

            // These two draws feed the emitter's shape function, which maps them with
            // PositionVariance to a local offset.
            emit.X = random.NextFloat();
            emit.Y = random.NextFloat();
            Vector2D emitPosition;
            description.Function(in emit, in description.PositionVariance, out emitPosition);
            // The offset is shifted by the emitter position relative to origin, then only the
            // linear 2x2 part of transform (A, B, C, D) is applied; translation comes from
            // EmitPosition instead.
            emitPosition.X += description.EmitterPosition.X - origin.X;
            emitPosition.Y += description.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // Maps a draw in [0, 1) to (-1, 1], so each variance spreads to both sides of its base
            // value; Angle 90 with AngleVariance 30 gives 60 to 120 degrees before the transform.
            tmp = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * tmp), out var cosAngle, out var sinAngle);
            // The unit direction goes through the same matrix as the position, so launch angles
            // rotate and scale with the layer.
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            tmp = 1f - random.NextFloat() * 2f;
            var speed = description.Speed + description.SpeedVariance * tmp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            tmp = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * tmp;

            // Stays zero until NextKeyFrame sets the first segment's lifetime.
            particle->LifeTime = 0f;

            tmp = 1f - random.NextFloat() * 2f;
            // The starting color, size and frame come from keyframe 0, and NextKeyFrame then uses
            // them as the start of the first segment.
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * tmp;
            tmp = 1f - random.NextFloat() * 2f;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * tmp;

            tmp = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * tmp;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, so 16 gives 0.016 seconds.
            var timeInSeconds = frameTime * 0.001f;

            // Pinning keeps the pointer valid for the whole update, including emission, which
            // writes records at ParticlesCount up to particleLimit.
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                var particle = (Particle7585864 *) particlesDataPtr;

                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                var description = layer.Emitter;

                // ParticlesCount changes inside the loop, so the bound is reread on every pass.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particle[i], timeInSeconds))
                    {
                        StepParticle(description, &particle[i], timeInSeconds);
                    }
                    else
                    {
                        // The segment has run out, so the particle either starts its next keyframe
                        // segment or is removed.
                        if (!NextKeyFrame(random, layer, &particle[i]))
                        {
                            // Removal unregisters follower emitter i and seeds the death layer at
                            // the particle's world position before the last record overwrites slot
                            // i, because that position must be read first.
                            birthLayer.RemoveEmitter(i);
                            deathLayer.AddEmitter(particle[i].EmitPosition + particle[i].Position);
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                            particle[i].LifeTime += timeInSeconds;

                        // Slot i is processed again. For an advanced particle, the added frame
                        // time cancels the repeat subtraction, so a new LifeTime of 0.5 becomes
                        // 0.516 and then 0.5 again, and the particle moves once by 0.016 s. After
                        // a removal, the record moved in from the end is processed this frame too.
                        // The continue also skips the position sync below until the slot is
                        // processed again.
                        i--;
                        continue;
                    }
                    // Birth-layer emitter context i follows particle i, so both lists share
                    // indices, and each AddEmitter below matches a particle appended at the end.
                    birthLayer.EmitterContexts[i].Position = particle[i].EmitPosition + particle[i].Position;
                }

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of the emitter's ParticleLimit and the buffer capacity.
                var particleLimit = (uint) description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Burst emission uses the while as the for's body to drain each context's pending
                // count until it reaches zero or the cap is hit. Counts left over stay pending for
                // later frames, and burst particles are first stepped next frame.
                for (var j = 0; j < layer.EmittersCount; j++)
                while (emitterContexts[j].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, in emitterContexts[j].Position, in origin, in transform, &particle[layer.ParticlesCount]);
                    NextKeyFrame(random, layer, &particle[layer.ParticlesCount]);
                    birthLayer.AddEmitter(particle[layer.ParticlesCount].EmitPosition + particle[layer.ParticlesCount].Position);
                    layer.ParticlesCount++;
                    emitterContexts[j].EmitParticleCount--;
                }

                // Rate emission treats EmissionRate as seconds per particle, and EmitCount carries
                // unspent time from frame to frame.
                var emissionRate = description.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var j = 0; j < layer.EmittersCount; j++)
                    {
                        var elapsedTime = emitterContexts[j].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // With a Duration of -1 a context emits without end; otherwise it stops
                        // once its elapsed time passes Duration.
                        if (description.Duration == -1 || elapsedTime <= description.Duration)
                        {
                            var frameEmitCount = emitterContexts[j].EmitCount + timeInSeconds;
                            // Each particle uses up one interval, and the time left after that is
                            // how early in this frame it was born, so it is aged and moved by that
                            // much. With rate 0.01, carried 0.005 and frame 0.016, the total is
                            // 0.021: the first particle is aged 0.011, the second 0.001, and 0.001
                            // is carried.
                            while (frameEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                frameEmitCount -= emissionRate;
                                InitParticle(random, layer, in emitterContexts[j].Position, in origin, in transform, &particle[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particle[layer.ParticlesCount]);
                                // If the first segment is shorter than this catch-up age, the
                                // particle is not counted. The next particle overwrites its slot,
                                // and it never reaches the birth layer.
                                if (ProcessLifeTime(&particle[layer.ParticlesCount], frameEmitCount))
                                {
                                    StepParticle(description, &particle[layer.ParticlesCount], frameEmitCount);
                                    birthLayer.AddEmitter(particle[layer.ParticlesCount].EmitPosition + particle[layer.ParticlesCount].Position);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This applies only when the cap stopped the loop: whole intervals
                            // that could not be emitted are dropped so no backlog builds, and
                            // 0.035 with rate 0.01 keeps 0.005.
                            if (frameEmitCount >= emissionRate)
                                frameEmitCount %= emissionRate;
                            emitterContexts[j].EmitCount = frameEmitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts down the current keyframe segment and returns true while time remains, including
        /// exactly zero.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0f;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. It sums the accelerations, updates and damps
        /// the velocity, moves the position with the new velocity, and advances color, size and
        /// frame by the current segment's deltas.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            var accel = Vector2D.Zero;
            Vector2D turbulence;

            // Radial and tangential pushes need a direction from the emit point, so a particle
            // exactly on that point gets neither, and no zero vector is normalized.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radial;
                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is radial turned a quarter turn, so TangentialAccel pushes the particle
                // around the emit point.
                var tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // Position as a fraction of TurbulenceArea; only points inside [0, 1) on both axes
            // sample the map.
            turbulence.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulence.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (turbulence.X >= 0f && turbulence.Y >= 0f && turbulence.X < 1f && turbulence.Y < 1f)
            {
                var turbulenceMap = (byte*) description.TurbulenceMapImage;
                // Row-major index with one byte per pixel: the column comes from the X fraction
                // and the row from the Y fraction, times the row width.
                turbulenceMap += (int)(turbulence.X * description.TurbulenceMapImageSize.Width) + (int)(turbulence.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
                // The byte value 0 to 255 becomes an angle from 0 to 2π, so 64 gives about 1.58
                // rad, close to +Y; the unit vector is then scaled by TurbulenceForce.
                MathHelper.CosSin(*turbulenceMap / 255f * 6.2831855f, out turbulence.X, out turbulence.Y);
                Vector2D.Multiply(in turbulence, description.TurbulenceForce, out turbulence);
                Vector2D.Add(in accel, in turbulence, out accel);
            }

            // The pull toward MagneticPoint grows with distance, like a spring, and MagneticPoint
            // is measured in the same space as Position, relative to EmitPosition.
            var magneticX = description.MagneticPoint.X - particle->Position.X;
            var magneticY = description.MagneticPoint.Y - particle->Position.Y;
            if (magneticX != 0f || magneticY != 0f)
            {
                accel.X += magneticX * description.MagneticForce;
                accel.Y += magneticY * description.MagneticForce;
            }

            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // Damping is Viscosity raised to the frame's whole milliseconds, so 0.99 over 16 ms
            // gives about 0.851; the cast drops fractions of a millisecond.
            var viscosity = MathHelper.Power(description.Viscosity, (int) (timeInSeconds * 1000f));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // These are linear fades whose deltas, set by NextKeyFrame, bring each flagged value
            // to the next keyframe's target at the end of the segment.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Starts the particle's next keyframe segment: the lifetime comes from keyframe k and the
        /// targets from keyframe k+1, and each flagged channel's delta is (target - current) /
        /// lifetime. It returns false, with the particle unchanged, when the particle is on the
        /// last keyframe and cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7585864* particle)
        {
            // From the last keyframe, the particle loops back to keyframe 0 only when there are at
            // least two keyframes, so the k+1 read below stays in range.
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                    particle->KeyFrameIndex = 0;
                else
                    return false;
            }

            ParticlesFlags updateFlags;
            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags = keyFrame->UpdateFlags;
                // Unlike the other variances, this draw is not centred, so it can only lengthen
                // the segment when LifeTimeVariance is positive.
                particle->LifeTime = keyFrame->LifeTime + keyFrame->LifeTimeVariance * random.NextFloat();
            }

            // The deltas are per second, so ColorA going from 1 to 0 over 2 s gives -0.5.
            var invLifeTime = 1f / particle->LifeTime;
            particle->KeyFrameIndex++;

            fixed (KeyFrame* nextKeyFrame = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float tmp;

                // Channels without their flag in keyframe k get a zero delta and hold their value
                // through the segment.
                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorR = nextKeyFrame->Color.R;
                    particle->DeltaColorR = (colorR + nextKeyFrame->ColorVariance.R * tmp - particle->ColorR) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorR = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorG = nextKeyFrame->Color.G;
                    particle->DeltaColorG = (colorG + nextKeyFrame->ColorVariance.G * tmp - particle->ColorG) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorG = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorB = nextKeyFrame->Color.B;
                    particle->DeltaColorB = (colorB + nextKeyFrame->ColorVariance.B * tmp - particle->ColorB) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorB = 0f;
                }

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    var colorA = nextKeyFrame->Color.A;
                    particle->DeltaColorA = (colorA + nextKeyFrame->ColorVariance.A * tmp - particle->ColorA) * invLifeTime;
                }
                else
                {
                    particle->DeltaColorA = 0f;
                }

                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    tmp = 1f - (float) random.NextDouble() * 2f;
                    particle->DeltaSizeX = (nextKeyFrame->Size.X + nextKeyFrame->SizeVariance.X * tmp - particle->SizeX) * invLifeTime;
                }
                else
                {
                    particle->DeltaSizeX = 0f;
                }

                if ((updateFlags & ParticlesFlags.SizeY) != 0)
                {
                    tmp = 1f - (float) random.NextDouble() * 2f;
                    particle->DeltaSizeY = (nextKeyFrame->Size.Y + nextKeyFrame->SizeVariance.Y * tmp - particle->SizeY) * invLifeTime;
                }
                else
                {
                    particle->DeltaSizeY = 0f;
                }

                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    tmp = 1f - random.NextFloat() * 2f;
                    particle->FrameSpeed = (nextKeyFrame->Frame + nextKeyFrame->FrameVariance * tmp - particle->Frame) * invLifeTime;
                }
                else
                {
                    // Without the Frame flag, FrameSpeed goes back to the emitter's base rate,
                    // which drops the variance InitParticle applied.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
