/*
 * Advances one layer of particles by one frame, then spawns new ones. Particles live as
 * Particle15974472 structs packed in the layer's ParticlesData byte array and are reached through
 * a pinned pointer. For each live particle, ProcessLifeTime adds the frame time and StepParticle
 * integrates colour, size, frame and motion. When a keyframe boundary is crossed, NextKeyFrame
 * computes fresh per-second rates, or the particle dies, is swap-removed and becomes a new emitter
 * context in the death layer. Emission runs in two passes: burst counts per context first, then
 * time-accumulated emission that spreads particles over the frame.
 */
namespace Evtero.Particles.Emotion {
    public class LayerUpdater1056163838 : LayerUpdater {
        /// <summary>
        /// Returns the byte size of one particle struct, the stride at which Update reinterprets
        /// layer.ParticlesData, so it must match Particle15974472 exactly.
        /// </summary>
        public override unsafe int ParticleSize {
            get {
                return sizeof(Particle15974472);
            }
        }
        /// <summary>
        /// Fills a new particle from the emitter settings and the spawning context but sets no
        /// per-second rates; callers run NextKeyFrame right after. delta is the fraction of the
        /// frame that has passed since the particle should have appeared, and it is used to place
        /// the spawn point between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta) {
            Vector2D randomOffset = default, offset;
            // 1 - 2r turns r from 0..1 into 1..-1, so each Variance setting is applied
            // symmetrically around its base value; the same pattern recurs for every randomized
            // property below.
            float variance = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;
            Vector2D motion = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0), while delta 0 spawns exactly at the
            // current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out motion);
            Vector2D.Multiply(in motion, delta, out motion);
            Vector2D.Add(in emitterContext.Position, in motion, out (*particle).EmitPosition);
            // The emitter's shape function writes the base offset, which the jitter below then
            // adjusts.
            emitter.Function.Function(random, emitter, out offset);
            // The raw random values are kept in randomOffset because they are reused below to pick
            // the colour-mask pixel, so a particle's mask colour corresponds to where its jitter
            // placed it.
            randomOffset.X = random.NextFloat();
            offset.X += (randomOffset.X * 2f - 1f) * emitter.PositionVariance.X;
            // Subtracting origin makes the offset relative to the origin, so the transform below
            // rotates and scales about that point.
            offset.X += emitter.EmitterPosition.X - origin.X;
            randomOffset.Y = random.NextFloat();
            offset.Y += (randomOffset.Y * 2f - 1f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * offset.X + transform.B * offset.Y;
            (*particle).Position.Y = transform.C * offset.X + transform.D * offset.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            variance = 1f - random.NextFloat() * 2f;
            float cos, sin;
            // Angle is in degrees; the resulting unit direction goes through the same matrix so
            // that emission angles turn with the transform.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out cos, out sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;
            variance = 1f - random.NextFloat() * 2f;
            // Direction is a unit vector up to this point, so multiplying by speed makes it the
            // velocity.
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Mask coordinates truncate the stored random value times (size - 1); e.g. a width of
            // 64 and r = 0.5 give column 31. The image is read as 32-bit ARGB pixels in row-major
            // order.
            int maskX = (int)(randomOffset.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(randomOffset.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* maskPixel = (uint*)(void*)(System.IntPtr)emitter.ColorMaskImage;
            maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color maskColor;
            maskColor.Argb = *maskPixel;
            ColorF mask;
            // 0.003921569 is about 1/255, mapping each byte channel to 0..1.
            mask.R = maskColor.R * 0.003921569f;
            mask.G = maskColor.G * 0.003921569f;
            mask.B = maskColor.B * 0.003921569f;
            mask.A = maskColor.A * 0.003921569f;
            // Each channel starts at keyframe 0's colour times the mask, then blends with the
            // context colour by ColorInheritance (e.g. 0.25 gives 0.75 own plus 0.25 context), and
            // finally adds variance. The mask is stored so NextKeyFrame can tint later targets.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = mask.R;
            (*particle).ColorR *= mask.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = mask.G;
            (*particle).ColorG *= mask.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = mask.B;
            (*particle).ColorB *= mask.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = mask.A;
            (*particle).ColorA *= mask.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * variance;
            // Size follows the same inherit-then-vary pattern as colour but uses SizeInheritance
            // and no mask.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = emitter.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * variance;
            // FrameSpeed set here is the starting rate; NextKeyFrame overwrites it for the first
            // segment.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
        /// <summary>
        /// frameTime is in milliseconds; e.g. 16 becomes 0.016 seconds. inverseSeconds turns
        /// leftover emission time into the delta fraction passed to InitParticle.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
            float seconds = frameTime * 0.001f;
            float inverseSeconds = 1f / seconds;
            // Pinning ParticlesData keeps every particle pointer below valid for the whole update.
            fixed (byte* data = layer.ParticlesData) {
                Particle15974472* particles = (Particle15974472*)data;
                Layer deathLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;
                EmitterContext[] contexts;
                uint limit;
                float emissionRate;
                for (int i = 0; i < layer.ParticlesCount; i++) {
                    // True means the particle is still before the start of its target keyframe, so
                    // it is simply integrated for this frame.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, seconds)) {
                        StepParticle(emitter, &particles[i], seconds);
                    } else {
                        // false means the last keyframe was reached without a loop, so the
                        // particle dies.
                        if (!NextKeyFrame(random, emitter, &particles[i])) {
                            // The dead particle's final position, velocity, colour, size and
                            // lifetime seed a context in the death layer. PrevPosition equals
                            // Position so interpolated spawns there do not smear.
                            ref EmitterContext deathContext = ref deathLayer.AddEmitter();
                            deathContext.Position = particles[i].RenderPosition;
                            deathContext.PrevPosition = deathContext.Position;
                            deathContext.Direction = particles[i].Direction;
                            deathContext.Color.R = particles[i].ColorR;
                            deathContext.Color.G = particles[i].ColorG;
                            deathContext.Color.B = particles[i].ColorB;
                            deathContext.Color.A = particles[i].ColorA;
                            deathContext.Size.X = particles[i].SizeX;
                            deathContext.Size.Y = particles[i].SizeY;
                            // The death emitter's initial count is queued as a burst, which in an
                            // Update like this one is drained regardless of ElapsedTime.
                            deathContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            deathContext.EmitCount = 0f;
                            deathContext.LifeTime = particles[i].LifeTime;
                            // If the probability check fails, ElapsedTime starts at
                            // float.MinValue, so adding frame seconds never brings it into the
                            // start/end window and rate emission never runs for that context.
                            // Burst emission is not affected.
                            deathContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0f : float.MinValue;
                            // Swap-remove: the last particle is copied into slot i, so particle
                            // order is not preserved.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // A new segment began; subtracting the frame time cancels the second
                            // ProcessLifeTime call that the i-- retry makes, so the time is not
                            // counted twice. On loopback ElapsedTime was reset to 0 and ends the
                            // retry back at 0.
                            particles[i].ElapsedTime -= seconds;
                        }
                        // Revisits slot i: after a removal it now holds the moved, not yet
                        // updated, last particle, and after a keyframe change the same particle
                        // continues under its new rates.
                        i--;
                    }
                }
                contexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so spawns never write past the allocated
                // particle buffer.
                limit = (uint)emitter.ParticleLimit;
                if (limit > layer.Capacity) {
                    limit = layer.Capacity;
                }
                // Bursts from each context are drained until its count is zero or the layer is
                // full; any remainder stays in EmitParticleCount for later frames.
                for (int j = 0; j < layer.EmittersCount; j++) {
                    ref EmitterContext context = ref contexts[j];
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < (long)(ulong)limit) {
                        // delta 0 spawns burst particles at the context's current position. The
                        // return value of NextKeyFrame is not checked here.
                        InitParticle(random, emitter, ref context, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }
                // EmissionRate acts as seconds per particle: accumulated time is compared against
                // it. E.g. rate 0.01, carry 0.005 and a 0.016 s frame give 0.021, which emits two
                // particles with 0.011 and 0.001 s of leftover time and carries 0.001.
                emissionRate = emitter.EmissionRate;
                if (emissionRate > 0f) {
                    for (int k = 0; k < layer.EmittersCount; k++) {
                        ref EmitterContext emitContext = ref contexts[k];
                        ref float elapsed = ref emitContext.ElapsedTime;
                        // The context's elapsed time is advanced in place and also copied for the
                        // duration check.
                        float elapsedTime = elapsed = elapsed + seconds;
                        // A Duration of -1 means emission never times out.
                        if (emitter.Duration == -1f || elapsedTime <= emitter.Duration) {
                            // The emission window is a fraction of the context's lifetime, with
                            // the start inclusive and the end exclusive.
                            float startTime = emitter.StartEmitTimePercent * emitContext.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitContext.LifeTime;
                            if (emitContext.ElapsedTime >= startTime && emitContext.ElapsedTime < endTime) {
                                float accumulated = emitContext.EmitCount + seconds;
                                while (accumulated >= emissionRate && layer.ParticlesCount < (long)(ulong)limit) {
                                    accumulated -= emissionRate;
                                    // Earlier particles in the frame get a larger leftover time,
                                    // so they spawn nearer PrevPosition and are then stepped by
                                    // that leftover time, which spreads them evenly along the
                                    // emitter's path.
                                    InitParticle(random, emitter, ref emitContext, in origin, in transform, &particles[layer.ParticlesCount], accumulated * inverseSeconds);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                                    // The particle is kept only if it is still inside its first
                                    // segment after the catch-up step; otherwise the count is not
                                    // incremented and the next iteration overwrites the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, accumulated)) {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], accumulated);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // This is reached only when the limit stopped the loop: whole
                                // intervals are dropped so the backlog does not burst out later,
                                // and only the fraction is carried.
                                if (accumulated >= emissionRate) {
                                    accumulated %= emissionRate;
                                }
                                emitContext.EmitCount = accumulated;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds time and reports whether the particle is still before its target keyframe's start,
        /// which is StartTimePercent of the lifetime; e.g. lifetime 2 and 0.5 put the boundary at 1
        /// s. KeyFrameIndex already points at that target because NextKeyFrame increments it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }
        /// <summary>
        /// Colour, size and frame change linearly at the rates set by NextKeyFrame. Motion then
        /// integrates velocity from radial, tangential, gravity, magnetic and resistance
        /// accelerations, followed by damping and wind.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds) {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            Vector2D accel = Vector2D.Zero;
            Vector2D magnetic, resistance;
            float damping, blend;
            Vector2D radial = default;
            // Position is relative to EmitPosition; at exactly zero there is no outward direction,
            // so the radial and tangential terms are skipped.
            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f) {
                Vector2D.Normalize(in (*particle).Position, out radial);
                // (y, -x) is the outward direction rotated by 90 degrees, giving the tangential
                // axis.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }
            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;
            // The magnetic pull is proportional to the distance between the particle's absolute
            // position and MagneticPoint.
            magnetic.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            Vector2D.Add(in accel, in magnetic, out accel);
            // Air resistance is linear in velocity and opposes it.
            resistance.X = -(*particle).Direction.X * description.AirResistance;
            resistance.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in accel, in resistance, out accel);
            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;
            // Viscosity acts as a per-millisecond factor raised to the whole milliseconds of the
            // step; e.g. 16 ms gives Viscosity^16. The truncation gives exponent 0 for steps under
            // 1 ms.
            damping = Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            (*particle).Direction.X *= damping;
            (*particle).Direction.Y *= damping;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // blend grows with the fraction of lifetime elapsed (reset on loopback) times the
            // multiplier, and RenderPosition is mixed toward BlendPosition by it; the simulated
            // Position is left untouched.
            blend = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, blend, out (*particle).RenderPosition);
        }
        /// <summary>
        /// Starts the next segment by incrementing KeyFrameIndex and setting per-second rates so
        /// that each flagged property reaches the next keyframe's value, plus variance, at that
        /// keyframe's start time. At the last keyframe it returns false unless Loopback is set,
        /// there are at least two keyframes and the lifetime is positive; in that case it restarts
        /// at keyframe 0 with ElapsedTime 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Emitter emitter, Particle15974472* particle) {
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0f) {
                    return false;
                }
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }
            ref KeyFrame2 current = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // The outgoing keyframe's flags decide which properties animate during this segment;
            // unflagged ones get a zero rate and hold their value.
            ParticlesFlags flags = current.UpdateFlags;
            (*particle).KeyFrameIndex++;
            float inverseDuration, variance, targetR, targetG, targetB, targetA;
            ref KeyFrame2 next = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // This is one over the time left until the next keyframe; e.g. lifetime 2,
            // StartTimePercent 0.5 and 0.2 s elapsed give 1/0.8 = 1.25 per second.
            inverseDuration = 1f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                // Targets are tinted by the mask stored at spawn, but ColorInheritance is not
                // reapplied, so inherited colour fades toward the keyframe colours.
                targetR = next.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (targetR + next.ColorVariance.R * variance - (*particle).ColorR) * inverseDuration;
            } else {
                (*particle).DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                targetG = next.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (targetG + next.ColorVariance.G * variance - (*particle).ColorG) * inverseDuration;
            } else {
                (*particle).DeltaColorG = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                targetB = next.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (targetB + next.ColorVariance.B * variance - (*particle).ColorB) * inverseDuration;
            } else {
                (*particle).DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                targetA = next.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (targetA + next.ColorVariance.A * variance - (*particle).ColorA) * inverseDuration;
            } else {
                (*particle).DeltaColorA = 0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * variance - (*particle).SizeX) * inverseDuration;
            } else {
                (*particle).DeltaSizeX = 0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0) {
                variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * variance - (*particle).SizeY) * inverseDuration;
            } else {
                (*particle).DeltaSizeY = 0f;
            }
            // One random draw serves both branches: interpolating toward the next frame index or,
            // when Frame is not flagged, returning to the emitter's randomized frame speed.
            variance = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0) {
                (*particle).FrameSpeed = (next.Frame + next.FrameVariance * variance - (*particle).Frame) * inverseDuration;
            } else {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            return true;
        }
    }
}
