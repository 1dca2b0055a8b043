/*
 * Advances one particle layer per frame and emits new particles into it, with particles stored as
 * Particle7585864 structs packed into the layer's byte buffer. Update first ages every live
 * particle through ProcessLifeTime. A particle still inside its current keyframe interval moves
 * with StepParticle, one that crosses a boundary goes through NextKeyFrame, and one with no
 * keyframe after it is removed. Update then emits pending burst particles for each emitter
 * context, followed by rate-based particles, each set up by InitParticle and then NextKeyFrame.
 * The particle count is capped by the smaller of the emitter's ParticleLimit and the layer
 * capacity, and one random generator is drawn from throughout, so the order of draws fixes the
 * outcome for a given seed.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047775228 : LayerUpdater
    {
        /// <summary>
        /// Reports the byte size of one Particle7585864, which is the stride at which particles are
        /// laid out in the layer's byte buffer.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle7585864); } }
        /// <summary>
        /// Fills a fresh particle from the emitter settings and the emitting context. delta runs
        /// from 0 to 1 and places the spawn point between the context's current position (0) and
        /// its previous position (1), so particles emitted earlier within a frame start nearer
        /// where the emitter was. Only keyframe 0 values are used here; the rates toward the next
        /// keyframe are set by NextKeyFrame afterwards.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle7585864* particle, float delta)
        {
            float r;
            // Each variance draw uses r = 1 - 2n for a NextFloat result n, so base + variance * r
            // spreads around the base in both directions; e.g. LifeTime 2 with variance 0.5 and n
            // = 0.25 gives 2.25.
            r = (1.0f - random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);
            // The emitter's shape function supplies the local spawn offset. The offset is then
            // jittered by PositionVariance and shifted by EmitterPosition relative to origin.
            emitter.Function.Function(random, emitter, out Vector2D sourcePosition);
            r = random.NextFloat();
            sourcePosition.X += (r * 2.0f - 1.0f) * emitter.PositionVariance.X;
            sourcePosition.X += emitter.EmitterPosition.X - origin.X;
            r = random.NextFloat();
            sourcePosition.Y += (r * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            sourcePosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform (A, B, C, D) is applied, so the local offset is
            // rotated or scaled without translation. Position stays relative to EmitPosition, and
            // RenderPosition is the sum of the two.
            particle->Position.X = transform.A * sourcePosition.X + transform.B * sourcePosition.Y;
            particle->Position.Y = transform.C * sourcePosition.X + transform.D * sourcePosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            r = 1.0f - random.NextFloat() * 2.0f;
            float cos, sin;
            // Angle is in degrees. Its unit vector passes through the same 2x2 transform, so the
            // launch direction follows the layer's rotation or mirroring, and the random speed
            // then scales it.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            r = (1.0f - random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
            // Adds a share of the emitting context's velocity; with SpeedInheritance 1 the
            // particle keeps the full motion of whatever it spawned from.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Each color channel blends keyframe 0 with the context color by ColorInheritance
            // before variance is added. For example, R 1.0, context 0.2 and inheritance 0.25 give
            // 0.75 + 0.05 = 0.8, plus variance. Size follows the same pattern with
            // SizeInheritance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * r;
            // RenderSize mirrors Size so that a new particle has a drawable size before its first
            // step.
            particle->RenderSizeX = particle->SizeX;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * r;
            particle->RenderSizeY = particle->SizeY;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }
        /// <summary>
        /// frameTime is in milliseconds and updateTime is the same span in seconds, e.g. 16 ms
        /// becomes 0.016 s. inverseUpdateTime turns leftover emission time into the 0..1 delta
        /// fraction that InitParticle expects; a frameTime of 0 would make it infinite.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float updateTime = frameTime * 0.001f;
            float inverseUpdateTime = 1.0f / updateTime;
            // The buffer is pinned so the struct pointer stays valid for the whole update. Live
            // particles occupy slots 0..ParticlesCount-1 with no gaps.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesPtr;
                Emitter description = layer.Emitter;
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not yet reached its current target keyframe, so
                    // it only advances by updateTime.
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, updateTime))
                        StepParticle(description, &particles[i], updateTime);
                    else
                    {
                        // False from NextKeyFrame means no keyframe follows, so the particle dies.
                        // The last live particle is copied into slot i and the count shrinks,
                        // which keeps the array packed but does not preserve order.
                        if (!NextKeyFrame(random, description, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The i-- below makes this slot run through ProcessLifeTime again, so
                            // the time just added is taken back here; otherwise updateTime would
                            // be counted twice. After a removal, the same re-run processes the
                            // particle moved into the slot.
                            particles[i].ElapsedTime -= updateTime;
                        }
                        i--;
                    }
                }
                var emitterContexts = layer.EmitterContexts;
                // ParticleLimit is clamped to Capacity so that emission never writes past the end
                // of the buffer.
                uint particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission drains each context's EmitParticleCount into new particles
                    // with delta 0, placing them at the context's current position, until the
                    // limit is hit. Any remainder stays for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, origin: origin, transform: transform, particle: &particles[layer.ParticlesCount],
                            emitterContext: ref emitterContext, delta: 0.0f);
                        // The result is ignored, so a burst particle is kept even when
                        // NextKeyFrame finds no following keyframe.
                        NextKeyFrame(random, description, particle: &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                float emissionRate = description.EmissionRate;
                // EmissionRate is used as seconds between particles. A value of 0 or less turns
                // off rate-based emission, but the bursts above still run.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        emitterContext.ElapsedTime += updateTime;
                        // Duration -1 means the emitter never stops by time; otherwise a context
                        // older than Duration emits nothing more. Emission also needs ElapsedTime
                        // to lie in [StartEmitTimePercent, EndEmitTimePercent) of the context's
                        // LifeTime. ElapsedTime advances even on the frames that are skipped.
                        if (description.Duration != -1 && emitterContext.ElapsedTime > description.Duration)
                            continue;
                        var emitStart = description.StartEmitTimePercent * emitterContext.LifeTime;
                        var emitEnd = description.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < emitStart || emitterContext.ElapsedTime >= emitEnd)
                            continue;
                        // EmitCount carries leftover time between frames. For example, rate 0.02
                        // s, EmitCount 0.01 and updateTime 0.05 give 0.06, which emits three
                        // particles with remaining ages 0.04, 0.02 and 0 and leaves 0.
                        var elapsedTime = emitterContext.EmitCount + updateTime;
                        while (elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedTime -= emissionRate;
                            InitParticle(random, description, origin: origin, transform: transform, particle: &particles[layer.ParticlesCount],
                                emitterContext: ref emitterContext, delta: elapsedTime * inverseUpdateTime);
                            NextKeyFrame(random, description, particle: &particles[layer.ParticlesCount]);
                            // A particle whose age already passes its first keyframe boundary is
                            // not counted, so the next emission in this loop reuses its slot.
                            if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, elapsedTime))
                            {
                                StepParticle(description, &particles[layer.ParticlesCount], elapsedTime);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stopped emission, the backlog is cut to less than one
                        // interval so it cannot build up while the layer is full; e.g. 0.07 with
                        // rate 0.02 becomes 0.01.
                        if (elapsedTime >= emissionRate)
                            elapsedTime %= emissionRate;
                        emitterContext.EmitCount = elapsedTime;
                    }
                }
            }
        }
        /// <summary>
        /// Adds time to the particle's age and reports whether the particle is still before the
        /// start time of keyframe KeyFrameIndex, which NextKeyFrame leaves pointing at the keyframe
        /// being approached. For example, StartTimePercent 0.5 and LifeTime 2 put the boundary at 1
        /// s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }
        /// <summary>
        /// Advances a particle by timeInSeconds using explicit Euler steps. Color, size and frame
        /// change linearly at the rates set by NextKeyFrame, then forces change the velocity
        /// (Direction), and finally velocity and wind move Position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            // Radial and tangential acceleration act along and across the particle's offset from
            // EmitPosition. At the exact spawn point that offset has no direction, so both are
            // skipped. The tangent (y, -x) is the offset direction turned a quarter turn.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalized = default, radial, tangential;
                Vector2D.Normalize(in particle->Position, out normalized);
                tangential = new Vector2D { X = normalized.Y, Y = -normalized.X };
                radial.X = normalized.X * particle->RadialAccel;
                radial.Y = normalized.Y * particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }
            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;
            Vector2D distance;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint.
            distance.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            distance.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in force, in distance, out force);
            Vector2D frictional;
            // Air resistance is a force opposite to the current velocity and proportional to it.
            frictional.X = -particle->Direction.X * description.AirResistance;
            frictional.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in force, in frictional, out force);
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Viscosity damps velocity once per whole millisecond of the step, with the count
            // truncated; e.g. 0.99 over 16.7 ms uses exponent 16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves Position directly and is never stored in Direction, so it does not build
            // up in the velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The render position is blended toward BlendPosition by the fraction of lifetime
            // elapsed times BlendAlphaMultiplier. ElapsedTime restarts on loopback, so the weight
            // restarts too.
            float renderValue = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, renderValue, out particle->RenderPosition);
        }
        /// <summary>
        /// Moves the particle into the next keyframe interval and computes per-second rates, so
        /// each flagged channel reaches the next keyframe's value plus variance exactly at that
        /// keyframe's start time. It returns false without changing anything when the last keyframe
        /// is reached and looping is off, when there are fewer than two keyframes, or when LifeTime
        /// is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                // Looping restarts at keyframe 0 with age 0, and the current color and size become
                // the start values of the new interval.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so that keyframe decides which channels
            // change during the coming interval. Unflagged channels get a zero rate and hold
            // steady.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float invIntervalTime, r;
            ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // This is the inverse of the seconds remaining until the next keyframe. For example,
            // StartTimePercent 0.5, LifeTime 2 and age 0.2 give 1/0.8 = 1.25, so ColorA going from
            // 1 to 0 gets a delta of -1.25 per second.
            invIntervalTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.R;
                particle->DeltaColorR = (end + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * invIntervalTime;
            }
            else
                particle->DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.G;
                particle->DeltaColorG = (end + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * invIntervalTime;
            }
            else
                particle->DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.B;
                particle->DeltaColorB = (end + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * invIntervalTime;
            }
            else
                particle->DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.A;
                particle->DeltaColorA = (end + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * invIntervalTime;
            }
            else
                particle->DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * invIntervalTime;
            }
            else
                particle->DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r - particle->SizeY) * invIntervalTime;
            }
            else
                particle->DeltaSizeY = 0.0f;
            // This draw is made whether or not Frame is flagged. Without the flag, FrameSpeed
            // takes a fresh random emitter rate instead of a rate that reaches the next keyframe's
            // frame.
            r = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * invIntervalTime;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
            return true;
        }
    }
}
