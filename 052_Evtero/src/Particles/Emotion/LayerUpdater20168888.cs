/*
 * Advances one layer's particles and emits new ones, keeping them as Particle3391496 records in
 * the layer's pinned byte data. A particle passes through its emitter's keyframes in segments.
 * NextKeyFrame gives it a lifetime and per-second color and size deltas toward the next keyframe,
 * StepParticle applies velocity, gravity, turbulence and those deltas, and ProcessLifeTime counts
 * the lifetime down. Update first steps the live particles, moving each to its next segment or
 * removing it when a segment ends. It then lets each emitter context emit new particles from
 * accumulated time, up to the layer limit. On a new particle InitParticle must run before
 * NextKeyFrame, because the deltas are measured from the starting color and size.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater20168888 : LayerUpdater
    {
        /// <summary>
        /// Tells the layer how many bytes each particle record takes in its byte data.
        /// </summary>
        public override unsafe int ParticleSize {
            get { return sizeof(Particle3391496); }
        }

        /// <summary>
        /// Fills a new particle from keyframe 0 with random variance. Its lifetime and deltas stay
        /// unset until NextKeyFrame runs.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            in Vector2D position,
            in Vector2D origin,
            in Matrix2D transform,
            Particle3391496* particle
        )
        {
            Emitter description = layer.Emitter;
            (*particle).KeyFrameIndex = 0;
            (*particle).EmitPosition.X = position.X;
            (*particle).EmitPosition.Y = position.Y;

            // Two random values pick a spawn point. The emitter's Function maps them, together
            // with PositionVariance, to a local offset.
            Vector2D rand;
            rand.X = random.NextFloat();
            rand.Y = random.NextFloat();
            Vector2D localPosition;
            description.Function(in rand, in description.PositionVariance, out localPosition);
            // The offset is made relative to origin before the transform is applied, so the
            // transform pivots around origin.
            localPosition.X += description.EmitterPosition.X - origin.X;
            localPosition.Y += description.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            (*particle).Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            // delta maps a random value from 0..1 onto 1..-1. For example, Angle 90 with
            // AngleVariance 30 gives a direction between 60 and 120 degrees.
            float delta = 1f - random.NextFloat() * 2f;
            // The direction goes through the same transform as the position, so emission angles
            // follow it.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * delta), out float cos, out float sin);

            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            delta = 1f - random.NextFloat() * 2f;
            // Speed is folded into Direction, which from here on holds the velocity in units per
            // second.
            float speed = description.Speed + description.SpeedVariance * delta;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            (*particle).LifeTime = 0f;

            // Each channel draws its own variance, so R, G, B and A vary independently.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * delta;

            // SizeX and SizeY draw separate variances as well.
            delta = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * delta;
            delta = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * delta;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            float frameTime
        )
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;

            // The byte array stays pinned so particle pointers remain valid through both the
            // stepping and the emission passes.
            fixed (byte* lParticlesData = layer.ParticlesData) {
                Particle3391496* particleArray = (Particle3391496*)lParticlesData;
                Emitter description = layer.Emitter;
                int particleIndex = 0;

                // ParticlesCount is read again on each pass because removals shrink it during the
                // loop.
                while (particleIndex < layer.ParticlesCount) {
                    // A particle still inside its segment just moves. A particle whose lifetime
                    // has run out goes through NextKeyFrame.
                    if (ProcessLifeTime(&particleArray[particleIndex], timeInSeconds)) {
                        StepParticle(description, &particleArray[particleIndex], timeInSeconds);
                    }
                    else {
                        // When a keyframe segment runs out, the particle either moves to the next
                        // segment or is removed. Removal swaps the last particle into this slot,
                        // so order is not kept. In both cases the index is stepped back so this
                        // slot is processed again. The fresh lifetime, given back this frame's
                        // time, then has it taken off once, or the swapped-in particle gets its
                        // own update.
                        if (!NextKeyFrame(random, layer, &particleArray[particleIndex])) {
                            layer.ParticlesCount--;
                            particleArray[particleIndex] = particleArray[layer.ParticlesCount];
                        }
                        else {
                            particleArray[particleIndex].LifeTime += timeInSeconds;
                        }

                        particleIndex--;
                    }

                    particleIndex++;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission stops at the smaller of the emitter's ParticleLimit and the layer's
                // Capacity.
                uint particleLimit = (uint)description.ParticleLimit;

                if (particleLimit > layer.Capacity) {
                    particleLimit = layer.Capacity;
                }

                // EmissionRate works as seconds per particle: EmitCount gathers time, and one
                // particle comes out for every EmissionRate seconds. With a rate of 0.01 and 0.035
                // s pending, three particles are emitted and 0.005 s is kept for the next frame.
                float emissionRate = description.EmissionRate;

                if (emissionRate > 0f) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 has no end. Any other value stops emission once the
                        // elapsed time passes it.
                        if (description.Duration == -1f || elapsedTime <= description.Duration) {
                            float emitCount = emitterContexts[i].EmitCount + timeInSeconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
                                emitCount -= emissionRate;
                                // The new particle is built in the first free slot, past the live
                                // count, so the stepping loop above never sees it.
                                InitParticle(random, layer, in emitterContexts[i].Position, in origin, in transform, &particleArray[layer.ParticlesCount]);
                                NextKeyFrame(random, layer, &particleArray[layer.ParticlesCount]);

                                // The time left in emitCount is how long ago this particle would
                                // have been emitted within the frame, so it is aged and moved by
                                // that much, which spreads a burst along its path. The count is
                                // raised only if the particle outlives that step; otherwise the
                                // next emission overwrites the slot.
                                if (ProcessLifeTime(&particleArray[layer.ParticlesCount], emitCount)) {
                                    StepParticle(description, &particleArray[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit ends the loop early, the leftover time is cut below
                            // one interval so the backlog does not come out all at once when room
                            // frees up. For example, 0.035 with a rate of 0.01 becomes 0.005.
                            if (emitCount >= emissionRate) {
                                emitCount %= emissionRate;
                            }

                            // The remainder carries over to the next frame.
                            emitterContexts[i].EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the lifetime down and reports whether the particle is still inside its current
        /// segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle3391496* particle, float timeInSeconds)
        {
            (*particle).LifeTime -= timeInSeconds;

            // Written as a negated comparison so that a NaN lifetime also counts as expired.
            if (!((*particle).LifeTime >= 0f)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Velocity is updated before position, so the position step already uses the new velocity.
        /// Color and size then change linearly by their per-second deltas.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle3391496* particle, float timeInSeconds)
        {
            // Acceleration starts from the emitter gravity and may gain a turbulence push below.
            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            Vector2D normalizedTurbulencePoint;
            // The position is mapped into TurbulenceArea, so that 0 to 1 on each axis covers the
            // area.
            normalizedTurbulencePoint.X = ((*particle).Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            normalizedTurbulencePoint.Y = ((*particle).Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            // Outside the area there is no turbulence. A zero width or height gives an infinite or
            // NaN coordinate that fails these tests, so such an area is never sampled.
            if (normalizedTurbulencePoint.X >= 0f && normalizedTurbulencePoint.Y >= 0f
                && normalizedTurbulencePoint.X < 1f && normalizedTurbulencePoint.Y < 1f) {
                // The map is read as one byte per cell, in rows of TurbulenceMapImageSize.Width. A
                // point at 0.5, 0.25 on an 8 by 8 map reads cell 4 + 2 * 8 = 20.
                byte* map = (byte*)description.TurbulenceMapImage;
                map += (int)(normalizedTurbulencePoint.X * description.TurbulenceMapImageSize.Width)
                                        + (int)(normalizedTurbulencePoint.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;

                // The byte maps 0..255 onto a full turn. For example, 64 gives about 1.58 radians,
                // a push mostly along +Y, which TurbulenceForce then scales.
                MathHelper.CosSin(*map / 255f * 6.2831855f, out normalizedTurbulencePoint.X, out normalizedTurbulencePoint.Y);
                Vector2D.Multiply(in normalizedTurbulencePoint, description.TurbulenceForce, out normalizedTurbulencePoint);
                Vector2D.Add(in acceleration, in normalizedTurbulencePoint, out acceleration);
            }

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
        }

        /// <summary>
        /// Starts the segment from the current keyframe to the next one. It sets LifeTime from the
        /// current keyframe and per-second deltas so that each flagged value reaches the next
        /// keyframe's value, with its variance, when the lifetime ends. Returns false at the last
        /// keyframe unless Loopback is set, in which case the particle restarts at keyframe 0.
        /// With fewer than two keyframes there is no KeyFrameIndex + 1, so it returns false.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle3391496* particle)
        {
            // KeyFrameIndex is the keyframe the segment starts from. At the last keyframe there is
            // nothing left to move toward.
            if ((*particle).KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1) {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) {
                    (*particle).KeyFrameIndex = 0;
                }
                else {
                    return false;
                }
            }

            float invFactor;
            ParticlesFlags flags;

            // The lifetime comes from the starting keyframe, and so do the flags that pick which
            // values change over the segment.
            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex]) {
                flags = (*keyFrame).UpdateFlags;
                (*particle).LifeTime = (*keyFrame).LifeTime + (*keyFrame).LifeTimeVariance * random.NextFloat();
            }

            // invFactor turns a total change into a change per second.
            invFactor = 1f / (*particle).LifeTime;
            (*particle).KeyFrameIndex++;

            fixed (KeyFrame* keyFrame = &layer.Emitter.KeyFrames[(*particle).KeyFrameIndex]) {
                float invDelta;

                // Each delta is (target - current) / lifetime, measured from the particle's actual
                // value. For example, alpha going from 1 to 0 over 2 s gets -0.5 per second and
                // reaches the target as the lifetime ends. A channel whose flag is clear gets a
                // zero delta and keeps its value for the whole segment.
                if ((flags & ParticlesFlags.ColorR) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorR = (*keyFrame).Color.R;
                    (*particle).DeltaColorR = ((endColorR + (*keyFrame).ColorVariance.R * invDelta) - (*particle).ColorR) * invFactor;
                }
                else {
                    (*particle).DeltaColorR = 0f;
                }

                if ((flags & ParticlesFlags.ColorG) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorG = (*keyFrame).Color.G;
                    (*particle).DeltaColorG = ((endColorG + (*keyFrame).ColorVariance.G * invDelta) - (*particle).ColorG) * invFactor;
                }
                else {
                    (*particle).DeltaColorG = 0f;
                }

                if ((flags & ParticlesFlags.ColorB) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorB = (*keyFrame).Color.B;
                    (*particle).DeltaColorB = ((endColorB + (*keyFrame).ColorVariance.B * invDelta) - (*particle).ColorB) * invFactor;
                }
                else {
                    (*particle).DeltaColorB = 0f;
                }

                if ((flags & ParticlesFlags.ColorA) != 0) {
                    invDelta = 1f - random.NextFloat() * 2f;
                    float endColorA = (*keyFrame).Color.A;
                    (*particle).DeltaColorA = ((endColorA + (*keyFrame).ColorVariance.A * invDelta) - (*particle).ColorA) * invFactor;
                }
                else {
                    (*particle).DeltaColorA = 0f;
                }

                // Size follows the same rule as color, separately for each axis.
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
            }

            return true;
        }
    }
}
