/*
 * Advances one particle layer per frame and keeps an emitter context of the layer's BirthLayer in
 * step with each surviving particle, so that layer can emit from moving particles. Update first
 * ages every particle with ProcessLifeTime and moves it with StepParticle while it is inside its
 * keyframe segment. When the segment ends it calls NextKeyFrame, and drops the particle and its
 * birth-layer context when no segment is left. It then drains each emitter context's initial burst
 * and runs rate-driven emission, both built on InitParticle and both adding a birth-layer context
 * per kept particle. Particles live in the layer's raw byte buffer, read as Particle5488712
 * records through a pinned pointer.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045678077 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5488712 record; Update reads ParticlesData as a packed array of
        /// these records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings and the spawning emitter context. The
        /// particle keeps an absolute anchor, EmitPosition, and a local offset, Position, which
        /// StepParticle integrates; RenderPosition is their sum. Each variance is 1 - 2*NextFloat,
        /// so for NextFloat in [0,1) it lies in (-1,1] and spreads the matching *Variance setting
        /// evenly around the base value. The draws happen in a fixed order, so reordering them
        /// changes every value produced from the same seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D random2D;
            Vector2D emitPosition;

            float variance = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // Index 0 is only a starting point; the caller's NextKeyFrame moves it to 1 and
            // computes the deltas toward that keyframe.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D prevPosition = default;

            // EmitPosition = Position + (PrevPosition - Position) * delta, a point delta of the
            // way back along the context's last move. Example: Position (10,0), PrevPosition (0,0)
            // and delta 0.75 give (2.5,0); bursts pass 0 and use the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
            Vector2D.Multiply(in prevPosition, delta, out prevPosition);
            Vector2D.Add(in emitterContext.Position, in prevPosition, out particle->EmitPosition);

            // The emitter's shape function gives a local spawn point; a uniform jitter of up to
            // ±PositionVariance per axis and the emitter position relative to origin are added
            // before transforming.
            emitter.Function.Function(random, emitter, out emitPosition);
            random2D.X = random.NextFloat();
            emitPosition.X += (random2D.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            random2D.Y = random.NextFloat();
            emitPosition.Y += (random2D.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B over C, D) is applied, so the offset is
            // rotated, scaled or skewed but never translated; translation comes from EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1 - random.NextFloat() * 2;

            // Angle and AngleVariance are in degrees. The unit direction goes through the same 2x2
            // transform and is then scaled by speed, so Direction is a velocity in units per
            // second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1 - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1 - random.NextFloat() * 2;

            // Radial and tangential accelerations are drawn once here and stay fixed for the
            // particle's life.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1 - random.NextFloat() * 2;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Inherited velocity is added after the speed scaling, so SpeedInheritance 1 adds the
            // context's full direction unscaled.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            variance = 1 - random.NextFloat() * 2;
            // Each channel blends the first keyframe's color with the context's color by
            // ColorInheritance, then adds jitter. Example: keyframe R 1, context R 0.2 and
            // inheritance 0.5 give 0.6, then ±ColorVariance.R.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
            // Only SizeX is animated, so RenderSizeX is a straight copy.
            particle->RenderSizeX = particle->SizeX;

            variance = 1 - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            // Base frame speed; NextKeyFrame overwrites it right after spawning.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds and is turned into seconds, the unit of every lifetime,
        /// interval and velocity here. The three passes run in order: advance existing particles,
        /// drain bursts, then rate emission. New particles are appended at ParticlesCount, so
        /// particles spawned in this call are not advanced by the first pass.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into a fraction of this frame for InitParticle.
            var frameTimeInv = 1f / timeInSeconds;
            // fixed pins the managed array so the pointer stays valid for the whole block; no
            // pointer may be kept after it.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5488712*)ptr;
                // Context i of this layer is refreshed from particle i while the particle lives
                // and removed together with it.
                var deathLayer = layer.BirthLayer;
                var emitter = layer.Emitter;
                var emitterContexts = layer.EmitterContexts;

                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still before its target keyframe; if so it is integrated for the whole
                    // frame.
                    if (ProcessLifeTime(particles + i, emitter.KeyFrames, timeInSeconds))
                        StepParticle(emitter, particles + i, timeInSeconds);
                    else
                    {
                        // No keyframe left means the particle dies: its birth-layer context is
                        // removed and the last particle is copied into slot i, keeping the array
                        // dense but not ordered.
                        if (!NextKeyFrame(random, emitter, particles + i))
                        {
                            deathLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // A new segment began; subtracting the frame time keeps the retry,
                            // whose ProcessLifeTime adds it back, from counting this frame twice.
                            // Example: elapsed 1.02 with frame 0.02 goes to 1.00, then back to
                            // 1.02.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisit slot i: after removal it holds the former last particle, not yet
                        // processed this frame; after a keyframe change it is the same particle
                        // tested against its new segment, so several keyframes can be crossed in
                        // one frame.
                        i--;

                        continue;
                    }

                    // PrevPosition takes the old Position before it is overwritten, so
                    // InitParticle on that layer can interpolate spawn points along this frame's
                    // movement.
                    ref var context = ref deathLayer.EmitterContexts[i];
                    context.PrevPosition = context.Position;
                    context.Position = particles[i].RenderPosition;
                    context.Direction = particles[i].Direction;
                    context.Color.R = particles[i].ColorR;
                    context.Color.G = particles[i].ColorG;
                    context.Color.B = particles[i].ColorB;
                    context.Color.A = particles[i].ColorA;
                    context.Size.X = particles[i].SizeX;
                }

                // Spawning stops at the smaller of the emitter's limit and the layer's capacity;
                // both spawn loops check ParticlesCount against it before writing a slot.
                var capacity = (uint)emitter.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                // Each context drains its EmitParticleCount one particle at a time; a burst cut
                // short by capacity keeps its remainder for the next call.
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var context = ref emitterContexts[i];
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < capacity)
                    {
                        var particle = particles + layer.ParticlesCount;
                        InitParticle(random, emitter, ref context, origin, transform, particle, 0f);
                        // Sets up interpolation toward keyframe 1 before the particle is counted.
                        NextKeyFrame(random, emitter, particle);

                        // Each burst particle gets a birth-layer context at its spawn state;
                        // PrevPosition equals Position, so the first interpolation there has no
                        // offset.
                        ref var newContext = ref deathLayer.AddEmitter();
                        newContext.Position = particle->RenderPosition;
                        newContext.PrevPosition = newContext.Position;
                        newContext.Direction = particle->Direction;
                        newContext.Color.R = particle->ColorR;
                        newContext.Color.G = particle->ColorG;
                        newContext.Color.B = particle->ColorB;
                        newContext.Color.A = particle->ColorA;
                        newContext.Size.X = particle->SizeX;
                        newContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                        newContext.EmitCount = 0f;
                        newContext.LifeTime = particle->LifeTime;
                        // EmitProbability is decided once per context. An ElapsedTime of
                        // float.MinValue does not change when small frame times are added, so it
                        // stays below the emission window's start and the rate loop skips that
                        // context.
                        newContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ?
                            0f : float.MinValue;

                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the interval in seconds between particles: each context
                // accumulates time in EmitCount and emits one particle per whole interval. A value
                // of 0 or less disables this pass.
                var emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref emitterContexts[i];
                        // ElapsedTime advances even when nothing is emitted. Duration -1 means no
                        // time limit; otherwise a context past Duration stops emitting.
                        var elapsedTime = context.ElapsedTime += timeInSeconds;
                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                            continue;

                        // Emission is allowed only inside a window of the context's LifeTime.
                        // Example: LifeTime 2 with percents 0.1 and 0.5 gives [0.2, 1.0).
                        var minElapsedTime = emitter.StartEmitTimePercent * context.LifeTime;
                        var maxElapsedTime = emitter.EndEmitTimePercent * context.LifeTime;
                        if (context.ElapsedTime < minElapsedTime || context.ElapsedTime >= maxElapsedTime)
                            continue;

                        var emitCount = context.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                        {
                            // After taking one interval, emitCount is how long before the end of
                            // this frame the particle was born. Example: EmitCount 0, frame 0.02
                            // and rate 0.005 leave about 0.015, 0.010, 0.005 and 0, so four
                            // particles with delta 0.75, 0.5, 0.25 and 0.
                            emitCount -= emissionRate;

                            var particle = particles + layer.ParticlesCount;
                            InitParticle(random, emitter, ref context, origin, transform, particle, emitCount * frameTimeInv);
                            NextKeyFrame(random, emitter, particle);

                            // The new particle is aged by its leftover time; if that already
                            // reaches its target keyframe, the slot is not counted and the next
                            // spawn overwrites it.
                            if (ProcessLifeTime(particle, emitter.KeyFrames, emitCount))
                            {
                                ref var newContext = ref deathLayer.AddEmitter();
                                // PrevPosition is taken before the partial step and Position after
                                // it, so the birth-layer context sees the particle's movement over
                                // its leftover time.
                                newContext.PrevPosition = particle->RenderPosition;
                                StepParticle(emitter, particle, emitCount);

                                newContext.Position = particle->RenderPosition;
                                newContext.Direction = particle->Direction;
                                newContext.Color.R = particle->ColorR;
                                newContext.Color.G = particle->ColorG;
                                newContext.Color.B = particle->ColorB;
                                newContext.Color.A = particle->ColorA;
                                newContext.Size.X = particle->SizeX;
                                newContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                                // Example: leftover 0.015 with frame 0.02 gives -0.005.
                                newContext.EmitCount = emitCount - timeInSeconds;
                                newContext.LifeTime = particle->LifeTime;
                                newContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ?
                                    0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // When capacity stopped the loop, whole intervals still owed are dropped
                        // so the backlog stays below one interval. Example: 0.017 with rate 0.005
                        // becomes 0.002.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        context.EmitCount = emitCount;
                    }
            }
        }

        /// <summary>
        /// Adds time to ElapsedTime and returns true while it is still before the start of keyframe
        /// KeyFrameIndex, the target set by NextKeyFrame. Example: LifeTime 2 and StartTimePercent
        /// 0.5 give true while ElapsedTime is below 1. KeyFrameIndex must be a valid index.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Explicit Euler step over timeInSeconds: linear keyframe deltas for color and size, frame
        /// advance, then acceleration from the radial, tangential, gravity, magnetic and air terms,
        /// viscosity damping and wind. Position is integrated as an offset from EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var moveAccel = Vector2D.Zero;
            // Radial and tangential acceleration need a direction away from the emit anchor; at a
            // zero offset there is none, so both terms are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalized = default;
                Vector2D.Normalize(in particle->Position, out normalized);

                var tangential = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                moveAccel.X = normalized.X + tangential.X;
                moveAccel.Y = normalized.Y + tangential.Y;
            }

            moveAccel.X += description.Gravity.X;
            moveAccel.Y += description.Gravity.Y;

            Vector2D magnetic;

            // The pull grows with the distance from the absolute position (EmitPosition +
            // Position) to MagneticPoint, like a spring. Example: MagneticForce 2 at 10 units away
            // adds 20 units/s² toward the point.
            magnetic.X = (description.MagneticPoint.X
                - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y
                - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in moveAccel, in magnetic, out moveAccel);

            Vector2D air;

            // Linear drag opposing the current velocity.
            air.X = -particle->Direction.X * description.AirResistance;
            air.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in moveAccel, in air, out moveAccel);

            particle->Direction.X += moveAccel.X * timeInSeconds;
            particle->Direction.Y += moveAccel.Y * timeInSeconds;

            // Viscosity is applied once per whole millisecond of the step, truncated. Example:
            // 16.7 ms with viscosity 0.99 gives 0.99^16, about 0.85; a step under 1 ms gives
            // exponent 0.
            var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and never enters the velocity, so drag and
            // viscosity do not reduce it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age. Example: half way through life with
            // BlendAlphaMultiplier 0.4 gives 0.2.
            var lifeTimePercent = particle->ElapsedTime / particle->LifeTime;
            lifeTimePercent *= description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, lifeTimePercent, out particle->RenderPosition);
        }

        /// <summary>
        /// Starts the next keyframe segment: it advances KeyFrameIndex and sets per-second deltas
        /// so color, size and frame reach the next keyframe's values, plus jitter, at its start
        /// time. It returns false and changes nothing at the last keyframe unless Loopback is set,
        /// there are at least two keyframes and LifeTime is positive. In that case it restarts at
        /// keyframe 0 with ElapsedTime 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The UpdateFlags of the keyframe being left choose which channels animate; unflagged
            // channels get a zero delta and hold their value.
            ref var currentKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            var keyFrameUpdateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the seconds left until the next keyframe starts. Example: LifeTime 2,
            // StartTimePercent 0.75 and ElapsedTime 0.5 give 1/(1.5-0.5) = 1.
            var lifeTimePercentInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;
            if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                var nextColor = nextKeyFrame.Color.R;

                // Delta = (target + jitter - current) * inverse time left. Example: ColorR 1
                // heading to 0 with one second left gives -1 per second, reaching 0 at the
                // keyframe.
                particle->DeltaColorR = (nextColor + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * lifeTimePercentInv;
            }
            else
                particle->DeltaColorR = 0f;

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                var nextColor = nextKeyFrame.Color.G;

                particle->DeltaColorG = (nextColor + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * lifeTimePercentInv;
            }
            else
                particle->DeltaColorG = 0f;

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                var nextColor = nextKeyFrame.Color.B;

                particle->DeltaColorB = (nextColor + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * lifeTimePercentInv;
            }
            else
                particle->DeltaColorB = 0f;

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                var nextColor = nextKeyFrame.Color.A;

                particle->DeltaColorA = (nextColor + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * lifeTimePercentInv;
            }
            else
                particle->DeltaColorA = 0f;

            if ((keyFrameUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * lifeTimePercentInv;
            }
            else
                particle->DeltaSizeX = 0f;

            // One draw is taken in either branch. With the Frame flag the speed interpolates to
            // the next keyframe's frame; otherwise it is redrawn from the emitter's base speed and
            // variance.
            variance = 1f - random.NextFloat() * 2;
            if ((keyFrameUpdateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * lifeTimePercentInv;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
