/*
 * Simulates one emitter layer of particles stored in a raw byte buffer read as Particle16236616
 * records, and drives two linked layers from it. Update ages and steps live particles, moves each
 * to its next keyframe segment or swap-removes it, then spawns new particles, first from each
 * context's queued burst count and then from its elapsed-time accumulator. InitParticle fills a
 * fresh record, and NextKeyFrame must follow it to set the segment length and the per-second
 * deltas that StepParticle integrates. Particle i of this layer and emitter i of BirthLayer are
 * kept at the same index, and each removal adds an emitter to DeathLayer.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updater that adds radial and tangential acceleration, a magnetic point, viscosity, rotation,
    /// animation frames and a colour mask. It also feeds two follow-up layers: birthLayer gets one
    /// emitter per live particle, and deathLayer gets an emitter where a particle finally dies.
    /// </summary>
    public class LayerUpdater33014783 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update reads ParticlesData as an array of records
        /// of this size.
        /// </summary>
        public override unsafe int ParticleSize {
            get { return sizeof(Particle16236616); }
        }

        /// <summary>
        /// Fills a fresh record from the emitter's settings and keyframe 0, with position as the
        /// world point its motion is offset from. It leaves LifeTime at 0 and the per-second deltas
        /// untouched, so each caller runs NextKeyFrame straight after to give the first segment its
        /// length and rates.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            in Vector2D position,
            in Vector2D origin,
            in Matrix2D transform,
            Particle16236616* particle
        )
        {
            Emitter description = layer.Emitter;
            (*particle).KeyFrameIndex = 0;
            (*particle).EmitPosition.X = position.X;
            (*particle).EmitPosition.Y = position.Y;

            Vector2D rand;
            rand.X = random.NextFloat();
            rand.Y = random.NextFloat();
            Vector2D localPosition;
            // The same rand pair picks both the shape offset and the colour-mask texel, so a
            // particle's colour matches its place in the mask.
            description.Function(in rand, in description.PositionVariance, out localPosition);
            // The shape offset is moved from the origin to the emitter position and then rotated
            // and scaled by the 2x2 part of transform only; translation comes from EmitPosition,
            // which is added back whenever a world position is needed.
            localPosition.X += description.EmitterPosition.X - origin.X;
            localPosition.Y += description.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            (*particle).Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            // Each 1 - 2r draw centres its variance on the base value: r of 0.25 gives 0.5, so an
            // Angle of 90 with AngleVariance 20 becomes 100 degrees.
            float delta = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * delta), out float cos, out float sin);

            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // Direction holds velocity in units per second: the transformed unit vector scaled by
            // a speed picked the same centred way.
            delta = 1f - random.NextFloat() * 2f;
            float speed = description.Speed + description.SpeedVariance * delta;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential acceleration are fixed per particle here and read by
            // StepParticle on every step.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = description.RadialAccel + description.RadialAccelVariance * delta;

            delta = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * delta;

            (*particle).LifeTime = 0f;

            // Picks a pixel from the 32-bit colour mask, row-major. Scaling by size minus 1 keeps
            // the index inside the image: with width 64, x ranges from 0 to 63.
            int positionX = (int)(rand.X * (description.ColorMaskImageSize.Width - 1));
            // A mask one pixel wide or high gives a factor of 0 on that axis, so it always reads
            // column or row 0.
            int positionY = (int)(rand.Y * (description.ColorMaskImageSize.Height - 1));
            uint* colorMapImage = (uint*)description.ColorMaskImage;
            colorMapImage += positionX + positionY * description.ColorMaskImageSize.Width;

            // The mask factors are stored so NextKeyFrame can tint every later keyframe target
            // with the same texel.
            ColorF colorMask = new ColorF(new Color(*colorMapImage));

            // Colour starts at keyframe 0's colour times the mask, then variance is added without
            // the mask: Color.R 1, mask 0.5, variance 0.2 and delta -1 give 0.3.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR = description.KeyFrames[0].Color.R * colorMask.R + description.KeyFrames[0].ColorVariance.R * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG = description.KeyFrames[0].Color.G * colorMask.G + description.KeyFrames[0].ColorVariance.G * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB = description.KeyFrames[0].Color.B * colorMask.B + description.KeyFrames[0].ColorVariance.B * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA = description.KeyFrames[0].Color.A * colorMask.A + description.KeyFrames[0].ColorVariance.A * delta;

            // Size, rotation and frame start from keyframe 0 without the mask.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * delta;

            delta = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * delta;

            delta = 1f - random.NextFloat() * 2f;
            (*particle).Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * delta;
            // NextKeyFrame overwrites this whenever it moves to a new keyframe, so this value
            // lasts only if that call returns false.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * delta;
        }

        /// <summary>
        /// Runs one frame for the layer in three passes over the same buffer: update or retire
        /// existing particles, spawn queued bursts, then spawn by emission rate. The buffer is
        /// pinned for the whole method so the particle pointers stay valid.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            float frameTime
        )
        {
            // frameTime is in milliseconds while every rate and lifetime below is per second, so
            // 16 ms becomes 0.016.
            float timeInSeconds = frameTime * 0.001f;

            fixed (byte* lParticlesData = layer.ParticlesData) {
                Particle16236616* particleArray = (Particle16236616*)lParticlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;
                int particleIndex = 0;

                // The count is read on each test because removals shrink it inside the loop.
                while (particleIndex < layer.ParticlesCount) {
                    // LifeTime counts down the time left in the current keyframe segment; while it
                    // stays non-negative the particle just moves.
                    if (ProcessLifeTime(&particleArray[particleIndex], timeInSeconds)) {
                        StepParticle(description, &particleArray[particleIndex], timeInSeconds);
                        // Birth emitter i tracks live particle i, so this index only stays right
                        // while the two arrays are kept in the same order.
                        birthLayer.EmitterContexts[particleIndex].Position = particleArray[particleIndex].EmitPosition + particleArray[particleIndex].Position;
                    }
                    else {
                        // The segment has run out, so the particle either starts its next segment
                        // or, with none left and no loop, is removed.
                        if (!NextKeyFrame(random, layer, &particleArray[particleIndex])) {
                            // The birth emitter for this slot is removed before the last particle
                            // is swapped in, keeping the two lists in step. The death emitter is
                            // placed at the particle's final world position.
                            birthLayer.RemoveEmitter(particleIndex);
                            deathLayer.AddEmitter(particleArray[particleIndex].EmitPosition + particleArray[particleIndex].Position);
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle fills this slot, so order is not
                            // kept. When the removed particle was itself last, it is copied onto
                            // itself and the loop ends.
                            particleArray[particleIndex] = particleArray[layer.ParticlesCount];
                        }
                        else {
                            // NextKeyFrame set LifeTime to the new segment's full length; adding
                            // the frame time back means the repeat visit subtracts it again,
                            // leaving the full length, and steps the particle this frame.
                            particleArray[particleIndex].LifeTime += timeInSeconds;
                        }

                        // With the increment below, the same index is handled again, now holding
                        // either the swapped-in particle or this one on its new segment.
                        particleIndex--;
                    }

                    particleIndex++;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)description.ParticleLimit;

                // Clamped so new records at ParticlesCount are written only within Capacity slots
                // of the buffer.
                if (particleLimit > layer.Capacity) {
                    particleLimit = layer.Capacity;
                }

                // Burst requests: EmitParticleCount particles are emitted at once, each with no
                // catch-up step. Any that don't fit under the limit stay queued for later frames.
                for (int i = 0; i < layer.EmittersCount; i++) {
                    // Burst particles keep their keyframe-0 state this frame and are first moved
                    // by the next Update's first pass.
                    while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                        InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particleArray[layer.ParticlesCount]);
                        NextKeyFrame(random, layer, &particleArray[layer.ParticlesCount]);
                        // Every emitted particle gets a matching birth emitter at the same index
                        // it takes in this layer.
                        birthLayer.AddEmitter(particleArray[layer.ParticlesCount].EmitPosition + particleArray[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;
                        emitterContexts[i].EmitParticleCount--;
                    }
                }

                float emissionRate = description.EmissionRate;

                if (emissionRate > 0f) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        // ElapsedTime advances for every context, emitting or not, and is compared
                        // with Duration in seconds.
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means no end; past a finite Duration the context stops
                        // emitting and its EmitCount is left as it was.
                        if (description.Duration == -1f || elapsedTime <= description.Duration) {
                            // EmitCount carries leftover seconds and EmissionRate is seconds per
                            // particle. With rate 0.01, leftover 0.004 and a 16 ms frame, the sum
                            // is 0.02, so two particles are made, aged about 0.01 and 0.
                            float emitCount = emitterContexts[i].EmitCount + timeInSeconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particleArray[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particleArray[layer.ParticlesCount]);

                                // Catch-up: the particle is aged and moved by the part of the
                                // frame left after its spawn time. If that uses up its first
                                // segment, it is not counted and the next spawn overwrites the
                                // slot, with no birth or death emitter.
                                if (ProcessLifeTime(&particleArray[layer.ParticlesCount], emitCount)) {
                                    StepParticle(description, &particleArray[layer.ParticlesCount], emitCount);
                                    // The birth emitter is only added once the particle has
                                    // survived and been counted, so the two lists keep the same
                                    // length.
                                    birthLayer.AddEmitter(particleArray[layer.ParticlesCount].EmitPosition + particleArray[layer.ParticlesCount].Position);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only reached when the limit stopped the loop: with rate 0.01, 0.035
                            // left becomes 0.005, so whole periods of backlog are discarded rather
                            // than emitted later.
                            if (emitCount >= emissionRate) {
                                emitCount %= emissionRate;
                            }

                            emitterContexts[i].EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts LifeTime down by the given seconds and reports whether time is left in the
        /// current segment; exactly 0 still counts as alive.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, float timeInSeconds)
        {
            (*particle).LifeTime -= timeInSeconds;

            // Written as a negated >= test, so a NaN LifeTime also returns false, since every
            // comparison with NaN is false.
            if (!((*particle).LifeTime >= 0f)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Integrates one step: sums per-particle, gravity, turbulence and magnetic accelerations,
        /// updates velocity, damps it, then moves the particle with the new velocity and advances
        /// the keyframe deltas. Position is relative to EmitPosition, so the radial axis,
        /// TurbulenceArea and MagneticPoint all share that relative frame.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
        {
            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential forces need a direction from the origin. At exactly (0,0) none
            // exists, so they are skipped. Tangential is the radial direction turned 90°
            // clockwise.
            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f) {
                // Example: a particle at (3,4) gets radial (0.6,0.8) and tangential (0.8,-0.6)
                // before each is scaled by its acceleration.
                Vector2D.Normalize(in (*particle).Position, out Vector2D radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            // Gravity is added in every case, including a particle at (0,0).
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            Vector2D normalizedTurbulencePoint;
            // Maps the position into the turbulence area as 0..1 fractions; a zero width or height
            // gives an infinite or NaN fraction, which fails the range test, so no turbulence is
            // applied.
            normalizedTurbulencePoint.X = ((*particle).Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            normalizedTurbulencePoint.Y = ((*particle).Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (normalizedTurbulencePoint.X >= 0f && normalizedTurbulencePoint.Y >= 0f
                && normalizedTurbulencePoint.X < 1f && normalizedTurbulencePoint.Y < 1f) {
                byte* map = (byte*)description.TurbulenceMapImage;
                // The map is one byte per texel, row-major; a fraction of 0.5 on a 64-wide map
                // selects column 32.
                map += (int)(normalizedTurbulencePoint.X * description.TurbulenceMapImageSize.Width)
                                        + (int)(normalizedTurbulencePoint.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte is read as an angle over a full turn, 0 to 255 mapped to 0 to 2π: 64
                // gives about 1.58 radians, roughly 90 degrees. The unit vector, scaled by
                // TurbulenceForce, is added as acceleration.
                MathHelper.CosSin(*map / 255f * 6.2831855f, out normalizedTurbulencePoint.X, out normalizedTurbulencePoint.Y);
                Vector2D.Multiply(in normalizedTurbulencePoint, description.TurbulenceForce, out normalizedTurbulencePoint);
                Vector2D.Add(in acceleration, in normalizedTurbulencePoint, out acceleration);
            }

            float distX = description.MagneticPoint.X - (*particle).Position.X;
            float distY = description.MagneticPoint.Y - (*particle).Position.Y;

            // The magnetic pull grows with distance: acceleration is the offset to MagneticPoint
            // times MagneticForce.
            if (distX != 0f || distY != 0f) {
                acceleration.X += distX * description.MagneticForce;
                acceleration.Y += distY * description.MagneticForce;
            }

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            // Viscosity is applied once per whole elapsed millisecond. A 16.7 ms frame uses
            // Viscosity to the 16th power, and under 1 ms it uses the power 0, which is 1.
            float viscositySqrt = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            (*particle).Direction.X *= viscositySqrt;
            (*particle).Direction.Y *= viscositySqrt;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
        }

        /// <summary>
        /// Starts the next keyframe segment: draws its length from the current keyframe, moves the
        /// index on and sets per-second deltas that carry each flagged property from its current
        /// value to the next keyframe's target over that length. Returns false, leaving the
        /// particle untouched, when no next keyframe exists and looping is off or there are fewer
        /// than two keyframes.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle16236616* particle)
        {
            // With one keyframe, index 0 already counts as the last, so such particles always get
            // false here, as do those of an empty keyframe list.
            if ((*particle).KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1) {
                // After a loop the next segment uses keyframe 0's lifetime and flags and heads for
                // keyframe 1's targets, starting from the particle's current values with no jump.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) {
                    (*particle).KeyFrameIndex = 0;
                }
                else {
                    return false;
                }
            }

            float invFactor;
            ParticlesFlags flags;

            // The segment length is the departing keyframe's LifeTime plus its variance times a
            // raw NextFloat draw, not the centred 1 - 2r form used for the other values.
            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex]) {
                flags = (*keyFrame).UpdateFlags;
                (*particle).LifeTime = (*keyFrame).LifeTime + (*keyFrame).LifeTimeVariance * random.NextFloat();
            }

            // invFactor turns a total change into a per-second rate: alpha 1 heading to 0 over 0.5
            // seconds gives a delta of -2 per second. A LifeTime of 0 makes it infinite.
            invFactor = 1f / (*particle).LifeTime;
            (*particle).KeyFrameIndex++;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex]) {
                float invDelta;

                // Each property draws a random value only when its flag is set, so the sequence of
                // draws, and every later value, depends on the flags.
                if ((flags & ParticlesFlags.ColorR) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    // The target colour is tinted by the mask stored at birth, keeping the
                    // particle's mask colour through every keyframe.
                    float endColorR = (*keyFrame).Color.R * (*particle).ColorMaskR;
                    (*particle).DeltaColorR = ((endColorR + (*keyFrame).ColorVariance.R * invDelta) - (*particle).ColorR) * invFactor;
                }
                else {
                    (*particle).DeltaColorR = 0f;
                }

                if ((flags & ParticlesFlags.ColorG) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorG = (*keyFrame).Color.G * (*particle).ColorMaskG;
                    (*particle).DeltaColorG = ((endColorG + (*keyFrame).ColorVariance.G * invDelta) - (*particle).ColorG) * invFactor;
                }
                else {
                    (*particle).DeltaColorG = 0f;
                }

                if ((flags & ParticlesFlags.ColorB) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorB = (*keyFrame).Color.B * (*particle).ColorMaskB;
                    (*particle).DeltaColorB = ((endColorB + (*keyFrame).ColorVariance.B * invDelta) - (*particle).ColorB) * invFactor;
                }
                else {
                    (*particle).DeltaColorB = 0f;
                }

                if ((flags & ParticlesFlags.ColorA) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorA = (*keyFrame).Color.A * (*particle).ColorMaskA;
                    (*particle).DeltaColorA = ((endColorA + (*keyFrame).ColorVariance.A * invDelta) - (*particle).ColorA) * invFactor;
                }
                else {
                    (*particle).DeltaColorA = 0f;
                }

                if ((flags & ParticlesFlags.SizeX) != 0) {
                    invDelta = 1f - (float)random.NextDouble() * 2f;
                    (*particle).DeltaSizeX = (((*keyFrame).Size.X + (*keyFrame).SizeVariance.X * invDelta) - (*particle).SizeX) * invFactor;
                }
                else {
                    (*particle).DeltaSizeX = 0f;
                }

                if ((flags & ParticlesFlags.SizeY) != 0) {
                    invDelta = 1f - (float)random.NextDouble() * 2f;
                    (*particle).DeltaSizeY = (((*keyFrame).Size.Y + (*keyFrame).SizeVariance.Y * invDelta) - (*particle).SizeY) * invFactor;
                }
                else {
                    (*particle).DeltaSizeY = 0f;
                }

                // Any property whose flag is clear gets a zero delta and holds its current value
                // for the whole segment.
                if ((flags & ParticlesFlags.Rotate) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    (*particle).DeltaRotate = ((*keyFrame).Rotate + (*keyFrame).RotateVariance * invDelta - (*particle).Rotate) * invFactor;
                }
                else {
                    (*particle).DeltaRotate = 0f;
                }

                // With the Frame flag set, FrameSpeed is chosen so the frame lands on the next
                // keyframe's value. Without it, the emitter's base FrameSpeed is used and the
                // per-particle variance from InitParticle is dropped.
                if ((flags & ParticlesFlags.Frame) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    (*particle).FrameSpeed = ((*keyFrame).Frame + (*keyFrame).FrameVariance * invDelta - (*particle).Frame) * invFactor;
                }
                else {
                    (*particle).FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }

            return true;
        }
    }
}
