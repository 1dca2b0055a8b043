/*
 * Runs one layer's particles through a frame and spawns new ones in the layer's pinned byte
 * buffer, while a birth layer keeps one emitter per live particle. Each particle added to the
 * buffer gets birthLayer.AddEmitter at its world position (EmitPosition plus Position). Each
 * removal calls RemoveEmitter with the same index before the swap, and every particle that is
 * stepped writes its new position into birthLayer.EmitterContexts[i]. Expired particles also hand
 * their position to the death layer. Spawning always pairs InitParticle with a following
 * NextKeyFrame, which sets the lifetime and the rates that StepParticle uses.
 */
using System;

using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater22529023 : LayerUpdater
    {
        /// <summary>
        /// Size of one record; Update views ParticlesData as a packed array of these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Builds a particle from the emitter and keyframe 0, leaving the lifetime and per-second
        /// rates to NextKeyFrame. Varied values use k = 1 - 2 * NextFloat(), so a draw of 0.75
        /// gives k = -0.5, and an Angle of 90 with AngleVariance 20 becomes 80 degrees. KeyFrames
        /// needs at least one entry.
        /// </summary>
        protected unsafe void InitParticle
        (
            XorshiftRandom random,
            Layer layer,

            in Vector2D position,
            in Vector2D origin,
            in Matrix2D transform,

            Particle5750856* particle
        )
        {
            Emitter e = layer.Emitter;

            particle->KeyFrameIndex = 0;

            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Vector2D point = new Vector2D(random.NextFloat(), random.NextFloat());
            // Function shapes the random pair and PositionVariance into an offset, which is then
            // moved by EmitterPosition minus origin.
            e.Function(point, e.PositionVariance, out Vector2D positionVar);

            positionVar.X += e.EmitterPosition.X - origin.X;
            positionVar.Y += e.EmitterPosition.Y - origin.Y;

            // Only the linear part of the transform applies here, with no translation, since
            // EmitPosition places the particle.
            particle->Position.X = transform.A * positionVar.X + transform.B * positionVar.Y;
            particle->Position.Y = transform.C * positionVar.X + transform.D * positionVar.Y;

            float k = 1f - random.NextFloat() * 2f;
            CosSin(ToRadians(e.Angle + e.AngleVariance * k), out float x, out float y);

            // The transformed unit direction is scaled by speed afterwards, so any scale in the
            // transform also scales the velocity.
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            k = 1f - random.NextFloat() * 2f;
            float speed = e.Speed + e.SpeedVariance * k;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            k = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * k;

            k = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * k;

            // Placeholder until NextKeyFrame sets the first segment's length.
            particle->LifeTime = 0;

            k = 1f - random.NextFloat() * 2f;
            particle->ColorR = e.KeyFrames[0].Color.R + e.KeyFrames[0].ColorVariance.R * k;

            k = 1f - random.NextFloat() * 2f;
            particle->ColorG = e.KeyFrames[0].Color.G + e.KeyFrames[0].ColorVariance.G * k;

            k = 1f - random.NextFloat() * 2f;
            particle->ColorB = e.KeyFrames[0].Color.B + e.KeyFrames[0].ColorVariance.B * k;

            k = 1f - random.NextFloat() * 2f;
            particle->ColorA = e.KeyFrames[0].Color.A + e.KeyFrames[0].ColorVariance.A * k;

            k = 1f - random.NextFloat() * 2f;
            particle->SizeX = e.KeyFrames[0].Size.X + e.KeyFrames[0].SizeVariance.X * k;

            k = 1f - random.NextFloat() * 2f;
            particle->Rotate = e.KeyFrames[0].Rotate + e.KeyFrames[0].RotateVariance * k;

            k = 1f - random.NextFloat() * 2f;
            particle->Frame = e.KeyFrames[0].Frame + e.KeyFrames[0].FrameVariance * k;

            k = 1f - random.NextFloat() * 2f;
            // Unless NextKeyFrame returns false at once, it replaces this value, either with a
            // rate toward the next Frame target or with the emitter's FrameSpeed.
            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * k;
        }

        public override unsafe void Update
        (
            Layer layer,
            XorshiftRandom random,

            in Vector2D origin,
            in Matrix2D transform,

            float frameTime
        )
        {
            // Milliseconds come in and seconds are used: 33 ms becomes 0.033.
            float frameTimeInSeconds = frameTime * 0.001f;

            fixed (byte* raw = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)raw;
                // birthLayer's emitter contexts are addressed by the particle index i, which is
                // why every particle addition and removal below is paired with one on the birth
                // layer.
                Layer birthLayer = layer.BirthLayer, deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;

                for
                (
                    int i = 0;
                    i < layer.ParticlesCount;
                    i++
                )
                {
                    if (ProcessLifeTime(particles + i, frameTimeInSeconds))
                    {
                        StepParticle
                        (
                            description,
                            particles + i,
                            frameTimeInSeconds
                        );
                    }
                    else
                    {
                        // The overshoot beyond the finished segment is dropped; the revisit
                        // charges the new segment the full frame.
                        if (!NextKeyFrame(random, layer, particles + i))
                        {
                            // The birth emitter is removed at the same index the particle leaves,
                            // before the last particle is copied into slot i. Particle order is
                            // not kept.
                            birthLayer.RemoveEmitter(i);
                            deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                            --layer.ParticlesCount;
                            particles[i] = particles[(int)layer.ParticlesCount];
                        }
                        else
                            particles[i].LifeTime += frameTimeInSeconds;

                        // Slot i is visited again. This is either the particle swapped in, or the
                        // same particle with its new segment's lifetime, which is then charged
                        // this frame's time, given back above, once.
                        --i;
                        // Skips the position write below, since the revisited slot writes it on
                        // its own pass. After removing the last particle, i would point past the
                        // live range.
                        continue;
                    }

                    // Birth emitters follow their particles, taking each one's world position
                    // after this frame's step.
                    birthLayer.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
                }

                EmitterContext[] contexts = layer.EmitterContexts;
                // Capped by Capacity so spawning never writes past the buffer; a negative
                // ParticleLimit wraps as uint and lands at Capacity.
                uint limit = (uint)description.ParticleLimit;
                if (limit > layer.Capacity)
                    limit = layer.Capacity;

                // Burst counts drain while room remains, and any remainder stays in
                // EmitParticleCount for a later frame. Burst particles are not stepped until the
                // next call.
                for (int i = 0; i < layer.EmittersCount; i++)

                    while (contexts[i].EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle
                        (
                            random,
                            layer,

                            contexts[i].Position,
                            origin,
                            transform,

                            particles + layer.ParticlesCount
                        );
                        // Ignoring the result means a single keyframe without Loopback leaves
                        // LifeTime at 0, and the next Update removes the particle.
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                        // Added for every burst particle, in the same order in which
                        // ParticlesCount grows.
                        birthLayer.AddEmitter
                        (
                            particles[(int)layer.ParticlesCount].EmitPosition
                          + particles[(int)layer.ParticlesCount].Position
                        );

                        layer.ParticlesCount++;
                        contexts[i].EmitParticleCount--;
                    }

                // EmissionRate is the spacing in seconds between timed spawns; values at or below
                // zero switch timed emission off.
                float emitDuration = description.EmissionRate;
                if (emitDuration > 0)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        float elapsed = contexts[i].ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;

                        // A Duration of -1 emits without end; other values stop emission once the
                        // elapsed time passes them.
                        if (description.Duration == -1f || elapsed <= description.Duration)
                        {
                            // Leftover time from earlier frames plus this frame. With 0.004
                            // stored, a 0.02 s frame and a 0.01 interval, count is 0.024:
                            // particles spawn aged 0.014 s and 0.004 s, and 0.004 is kept.
                            float count = contexts[i].EmitCount + frameTimeInSeconds;

                            while (count >= emitDuration && layer.ParticlesCount < limit)
                            {
                                count -= emitDuration;
                                InitParticle
                                (
                                    random,
                                    layer,

                                    contexts[i].Position,
                                    origin,
                                    transform,

                                    particles + layer.ParticlesCount
                                );
                                NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                                // Each timed particle is aged by the part of the frame after its
                                // spawn moment. If that outlasts its first segment, it is neither
                                // counted nor given a birth emitter, and the next spawn reuses the
                                // slot.
                                if (ProcessLifeTime(particles + layer.ParticlesCount, count))
                                {
                                    StepParticle
                                    (
                                        description,
                                        particles + layer.ParticlesCount,
                                        count
                                    );
                                    birthLayer.AddEmitter
                                    (
                                        particles[(int)layer.ParticlesCount].EmitPosition
                                      + particles[(int)layer.ParticlesCount].Position
                                    );
                                    layer.ParticlesCount++;
                                }
                            }

                            // Leftover time at or above the interval means the limit cut the loop
                            // short. The modulo discards whole intervals, so 0.027 with 0.01 keeps
                            // 0.007.
                            if (count >= emitDuration)
                                count %= emitDuration;

                            contexts[i].EmitCount = count;
                        }
                    }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle5750856* particle, float timeInSeconds)
        {
            // NaN fails the >= test too, so a NaN lifetime reads as expired.
            particle->LifeTime -= timeInSeconds;
            if (!(particle->LifeTime >= 0)) return false;

            return true;
        }

        /// <summary>
        /// Combines radial, tangential, gravity, turbulence and magnetic accelerations into
        /// velocity, damps it, moves the particle and advances its animated values. The turbulence
        /// area and magnetic point are tested against Position, which is relative to EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;
            // No direction exists at the emit point itself, so a particle exactly there gets no
            // radial or tangential push. (y, -x) turns the radial unit vector a quarter turn.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D norm;
                Vector2D.Normalize(in particle->Position, out norm);

                Vector2D norm2 = new Vector2D(norm.Y, -norm.X);
                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                norm2.X *= particle->TangentialAccel;
                norm2.Y *= particle->TangentialAccel;

                force.X = norm.X + norm2.X;
                force.Y = norm.Y + norm2.Y;
            }

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            Vector2D point;
            // Gives 0..1 coordinates inside TurbulenceArea; points outside it skip turbulence.
            point.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            point.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (point.X >= 0f && point.Y >= 0f && point.X < 1f && point.Y < 1f)
            {
                // One byte per pixel, stored row after row: (0.25, 0.5) on a 64x32 image reads
                // column 16, row 16, which is offset 16 + 16 * 64 = 1040.
                byte* map = (byte*)(void*)(IntPtr)description.TurbulenceMapImage +
                    (int)(point.X * description.TurbulenceMapImageSize.Width) + (int)(point.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte maps linearly onto a full turn, with 0 along +X and 128 at about 3.15
                // rad; the unit vector is then scaled by TurbulenceForce.
                CosSin(*map / 255f * (float)Math.PI * 2, out point.X, out point.Y);
                Vector2D.Multiply(in point, description.TurbulenceForce, out point);

                Vector2D.Add(in force, in point, out force);
            }

            // A linear pull toward MagneticPoint that gets stronger with distance.
            float magneticX = description.MagneticPoint.X - particle->Position.X,
                  magneticY = description.MagneticPoint.Y - particle->Position.Y;

            if (magneticX != 0 || magneticY != 0)
            {
                force.X += magneticX * description.MagneticForce;
                force.Y += magneticY * description.MagneticForce;
            }

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // Damping uses the step in whole milliseconds, truncated: a 0.0169 s step gives
            // exponent 16, and anything under 1 ms gives 0. The move below uses the already damped
            // velocity.
            float viscosityPower = Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            particle->Direction.X *= viscosityPower;
            particle->Direction.Y *= viscosityPower;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Rates from NextKeyFrame are per second, so each value arrives at its target as the
            // segment runs out.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Sets up the segment from the particle's present values toward keyframe KeyFrameIndex +
        /// 1. False means no segment is left: the last keyframe was reached without Loopback, or
        /// there are fewer than two keyframes. With Loopback, the index wraps to 0 and keyframe 1
        /// becomes the target, with values unchanged.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle5750856* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                    particle->KeyFrameIndex = 0;
                else
                    return false;
            }

            float frameTime;
            ParticlesFlags flags;

            fixed (KeyFrame* current = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = current->UpdateFlags;
                // The lifetime adds variance times the raw draw, not times k, so it is not centred
                // on LifeTime. The current keyframe's flags decide which values change.
                particle->LifeTime = current->LifeTime + current->LifeTimeVariance * random.NextFloat();
            }

            // The reciprocal of the segment length turns differences into per-second rates: size
            // 10 toward 4 over 0.5 s gives (4 - 10) * 2 = -12 per second.
            frameTime = 1f / particle->LifeTime;

            // KeyFrameIndex now names the target keyframe, which the end check at the top compares
            // against.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* next = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                // Flagged values get a rate toward the target keyframe's value plus its variance;
                // unflagged values hold still.
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f, 
                             colorR = next->Color.R;
                    particle->DeltaColorR = (colorR + next->ColorVariance.R * k - particle->ColorR) * frameTime;
                }
                else particle->DeltaColorR = 0f;

                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f, 
                             colorG = next->Color.G;
                    particle->DeltaColorG = (colorG + next->ColorVariance.G * k - particle->ColorG) * frameTime;
                }
                else particle->DeltaColorG = 0f;

                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f,
                             colorB = next->Color.B;
                    particle->DeltaColorB = (colorB + next->ColorVariance.B * k - particle->ColorB) * frameTime;
                }
                else particle->DeltaColorB = 0f;

                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f, 
                             colorA = next->Color.A;
                    particle->DeltaColorA = (colorA + next->ColorVariance.A * k - particle->ColorA) * frameTime;
                }
                else particle->DeltaColorA = 0f;

                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    float k = 1f - (float)random.NextDouble() * 2f;
                    particle->DeltaSizeX = (next->Size.X + next->SizeVariance.X * k - particle->SizeX) * frameTime;
                }
                else particle->DeltaSizeX = 0f;

                if ((flags & ParticlesFlags.Rotate) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f;
                    particle->DeltaRotate = (next->Rotate + next->RotateVariance * k - particle->Rotate) * frameTime;
                }
                else particle->DeltaRotate = 0f;

                // If flagged, FrameSpeed is derived so that Frame hits the target at the segment's
                // end. Otherwise the emitter's plain FrameSpeed replaces the randomized one from
                // InitParticle.
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    float k = 1f - random.NextFloat() * 2f;
                    particle->FrameSpeed = (next->Frame + next->FrameVariance * k - particle->Frame) * frameTime;
                }
                else particle->FrameSpeed = layer.Emitter.FrameSpeed;
            }
            return true;
        }
    }
}
