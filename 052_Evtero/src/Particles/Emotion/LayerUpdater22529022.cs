/*
 * Advances one layer's particles by a frame and spawns new ones, working in place on the layer's
 * pinned byte buffer as an array of Particle5750856. Update ages each live particle through
 * ProcessLifeTime and moves it with StepParticle while its keyframe segment lasts. Otherwise
 * NextKeyFrame starts the next segment, or, when none remains, the particle's world position goes
 * to the death layer and its slot is swap-removed. Pending burst counts and timed emission then
 * add particles, each through InitParticle and then NextKeyFrame, which must come second because
 * it sets the lifetime and per-second rates. Positions are stored relative to EmitPosition, and
 * the sum of the two is the world position.
 */
using System;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater22529022 : LayerUpdater
    {
        /// <summary>
        /// Size of one record. ParticlesData is read as a packed array of these, so slot n begins n
        /// times this many bytes in.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a fresh particle from the emitter and keyframe 0, but leaves the segment lifetime
        /// and rates to NextKeyFrame. Each varied value is base + variance * k with k = 1 - 2 *
        /// NextFloat(): Speed 10, SpeedVariance 4 and a draw of 0.25 give k = 0.5 and speed 12.
        /// KeyFrames needs at least one entry.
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

            // The emitter's Function turns a random pair and PositionVariance into a spawn offset,
            // which is then shifted by the emitter's position relative to origin.
            Vector2D point = new Vector2D(random.NextFloat(), random.NextFloat());
            e.Function(point, e.PositionVariance, out Vector2D positionVar);

            positionVar.X += e.EmitterPosition.X - origin.X;
            positionVar.Y += e.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the offset is rotated, scaled or
            // sheared but never translated; EmitPosition supplies the placement.
            particle->Position.X = transform.A * positionVar.X + transform.B * positionVar.Y;
            particle->Position.Y = transform.C * positionVar.X + transform.D * positionVar.Y;

            float k = 1f - random.NextFloat() * 2f;
            // Angles are in degrees. The unit direction goes through the same transform before
            // speed scaling, so a scaling transform also changes the launch speed.
            CosSin(ToRadians(e.Angle + e.AngleVariance * k), out float x, out float y);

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

            // Placeholder; NextKeyFrame overwrites it with the first segment's length.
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
            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * k;
        }

        /// <summary>
        /// frameTime arrives in milliseconds: 16 becomes 0.016 s for everything below. Existing
        /// particles are updated before emission, so burst particles spawned this frame are first
        /// moved on the next call.
        /// </summary>
        public override unsafe void Update
        (
            Layer layer,
            XorshiftRandom random,

            in Vector2D origin,
            in Matrix2D transform,

            float frameTime
        )
        {
            float frameTimeInSeconds = frameTime * 0.001f;

            fixed (byte* raw = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)raw;
                Layer deathLayer = layer.DeathLayer;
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
                        // The overshoot past the old segment's end is dropped; once the new
                        // segment starts, the revisit charges it the whole frame.
                        if (!NextKeyFrame(random, layer, particles + i))
                        {
                            // Removal copies the last live particle into slot i, so order is not
                            // kept. When i is already the last slot, the particle copies onto
                            // itself and the revisit ends the loop.
                            deathLayer.AddEmitter(particles[i].EmitPosition + particles[i].Position);

                            --layer.ParticlesCount;
                            particles[i] = particles[(int)layer.ParticlesCount];
                        }
                        else
                            particles[i].LifeTime += frameTimeInSeconds;

                        // Slot i is visited again. This is either the swapped-in particle, or the
                        // same particle charged this frame's time, given back above, once against
                        // its new segment.
                        --i;
                    }
                }

                EmitterContext[] contexts = layer.EmitterContexts;
                // The cap keeps every new slot inside the buffer. A negative ParticleLimit such as
                // -1 wraps to 4294967295 as uint and so ends up at Capacity.
                uint limit = (uint)description.ParticleLimit;
                if (limit > layer.Capacity)
                    limit = layer.Capacity;

                // Burst counts are spent while room remains; whatever is left at the limit stays
                // in EmitParticleCount for a later frame.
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
                        // The result is ignored: with one keyframe and no Loopback, the particle
                        // keeps LifeTime 0 and the next Update removes it.
                        NextKeyFrame(random, layer, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        contexts[i].EmitParticleCount--;
                    }

                // EmissionRate serves as the number of seconds between particles; zero or a
                // negative value turns timed emission off.
                float emitDuration = description.EmissionRate;
                if (emitDuration > 0)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        float elapsed = contexts[i].ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;

                        // A Duration of -1 means no end; otherwise emission stops once the elapsed
                        // time passes Duration.
                        if (description.Duration == -1f || elapsed <= description.Duration)
                        {
                            // count carries unused time from earlier frames. With EmitCount 0.005,
                            // a 0.016 s frame and an interval of 0.01, count is 0.021: two
                            // particles spawn, aged 0.011 s and 0.001 s, and 0.001 is kept.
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

                                // A particle whose age already outlasts its first segment is not
                                // counted, so the next spawn overwrites its slot.
                                if (ProcessLifeTime(particles + layer.ParticlesCount, count))
                                {
                                    StepParticle
                                    (
                                        description,
                                        particles + layer.ParticlesCount,
                                        count
                                    );
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only reached with time left when the limit stopped the loop. The
                            // modulo drops whole missed intervals, so 0.035 with an interval of
                            // 0.01 keeps 0.005.
                            if (count >= emitDuration)
                                count %= emitDuration;

                            contexts[i].EmitCount = count;
                        }
                    }
            }
        }

        /// <summary>
        /// Written as a negated comparison so that a NaN lifetime also counts as expired.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (!(particle->LifeTime >= 0)) return false;

            return true;
        }

        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;
            // Radial and tangential pushes need a direction from the emit point, and none exists
            // at zero. (y, -x) is the radial unit vector turned a quarter turn.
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
            point.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            point.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (point.X >= 0f && point.Y >= 0f && point.X < 1f && point.Y < 1f)
            {
                // The map holds one byte per pixel, row by row: point (0.5, 0.25) on a 32x16 image
                // reads column 16, row 4, which is offset 16 + 4 * 32 = 144.
                byte* map = (byte*)(void*)(IntPtr)description.TurbulenceMapImage +
                    (int)(point.X * description.TurbulenceMapImageSize.Width) + (int)(point.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte spans a full turn of direction, with 0 along +X and 64 at about 1.58
                // rad; the resulting unit vector is scaled by TurbulenceForce.
                CosSin(*map / 255f * (float)Math.PI * 2, out point.X, out point.Y);
                Vector2D.Multiply(in point, description.TurbulenceForce, out point);

                Vector2D.Add(in force, in point, out force);
            }

            // The pull grows linearly with distance to MagneticPoint, measured in the same space
            // as Position.
            float magneticX = description.MagneticPoint.X - particle->Position.X,
                  magneticY = description.MagneticPoint.Y - particle->Position.Y;

            if (magneticX != 0 || magneticY != 0)
            {
                force.X += magneticX * description.MagneticForce;
                force.Y += magneticY * description.MagneticForce;
            }

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // The exponent is the step in whole milliseconds, truncated: 0.0169 s gives 16, and
            // any step under 1 ms gives 0. Velocity changes before the move, so the position
            // update uses the new velocity.
            float viscosityPower = Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            particle->Direction.X *= viscosityPower;
            particle->Direction.Y *= viscosityPower;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // The rates come from NextKeyFrame, so these values reach the next keyframe's targets
            // as the segment ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Starts the segment toward keyframe KeyFrameIndex + 1 from the particle's current values.
        /// It returns false at the last keyframe unless Loopback is set and there are at least two
        /// keyframes. In that case it restarts at keyframe 0 and aims at keyframe 1 without
        /// resetting any value.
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
                // on LifeTime. The current keyframe's UpdateFlags choose which values move during
                // this segment.
                particle->LifeTime = current->LifeTime + current->LifeTimeVariance * random.NextFloat();
            }

            // Turns differences into per-second rates: color 0.2 toward 0.8 over 2 s gives (0.8 -
            // 0.2) * 0.5 = 0.3 per second.
            frameTime = 1f / particle->LifeTime;

            // From here on, KeyFrameIndex names the keyframe being approached, which the end check
            // at the top relies on.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* next = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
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

                // If flagged, FrameSpeed is set so that Frame lands on the target at segment end.
                // If not, the randomized FrameSpeed from InitParticle is replaced by the emitter's
                // own FrameSpeed.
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
