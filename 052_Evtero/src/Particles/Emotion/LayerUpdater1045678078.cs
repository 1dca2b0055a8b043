/*
 * Advances one particle layer per frame and, when a particle runs out of keyframes, turns it into
 * a new emitter context on the layer's DeathLayer seeded with its final state. Update ages each
 * particle with ProcessLifeTime, integrates it with StepParticle inside a keyframe segment, and
 * calls NextKeyFrame at segment ends, removing the particle when no segment remains. It then
 * drains each emitter context's initial burst and runs rate-driven emission, both creating
 * particles through InitParticle. Particles are Particle5488712 records in the layer's byte
 * buffer, reached through a pinned pointer and kept dense by swap-removal.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045678078 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; Update steps through ParticlesData in records of
        /// this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Sets up a new particle from emitter settings and the spawning context. EmitPosition is
        /// an absolute anchor, Position a local offset that StepParticle integrates, and
        /// RenderPosition their sum. Every variance is 1 - 2*NextFloat, in (-1,1] for NextFloat in
        /// [0,1), applied symmetrically to its *Variance setting. The draw order fixes which random
        /// value feeds which property for a given seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D random2D;
            Vector2D emitPosition;

            float variance = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D prevPosition = default;

            // Anchor = Position + (PrevPosition - Position) * delta. Example: Position (4,8),
            // PrevPosition (0,0) and delta 0.5 give (2,4); a delta of 0 keeps the current
            // position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
            Vector2D.Multiply(in prevPosition, delta, out prevPosition);
            Vector2D.Add(in emitterContext.Position, in prevPosition, out particle->EmitPosition);

            // Shape point plus up to ±PositionVariance jitter per axis plus the emitter position
            // relative to origin, all in local space.
            emitter.Function.Function(random, emitter, out emitPosition);
            random2D.X = random.NextFloat();
            emitPosition.X += (random2D.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            random2D.Y = random.NextFloat();
            emitPosition.Y += (random2D.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the linear 2x2 part of the transform; translation is carried by
            // EmitPosition instead.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1 - random.NextFloat() * 2;

            // The angle is given in degrees; the transformed unit vector is scaled by speed into a
            // velocity per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1 - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1 - random.NextFloat() * 2;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1 - random.NextFloat() * 2;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // The context's direction is added unscaled by speed, weighted by SpeedInheritance.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            variance = 1 - random.NextFloat() * 2;
            // Blend of the first keyframe's color and the context's color, then jitter. Example:
            // keyframe G 0.8, context G 0 and inheritance 0.25 give 0.6 before ±ColorVariance.G.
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
            // Same blend for size; RenderSizeX mirrors SizeX.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1 - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            // Temporary frame speed; the NextKeyFrame call after spawning replaces it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime arrives in milliseconds and is converted to seconds. The passes run in order:
        /// step existing particles, spawn bursts, then spawn by rate. Particles appended in this
        /// call sit past the range the first pass walked and are not stepped by it.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            // Converts leftover emission time into a fraction of the frame for InitParticle.
            var frameTimeInv = 1f / timeInSeconds;
            // The pin lasts only for this block; particle pointers are not valid outside it.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5488712*)ptr;
                var deathLayer = layer.DeathLayer;
                var emitter = layer.Emitter;
                var emitterContexts = layer.EmitterContexts;

                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before the target keyframe after adding the frame time: integrate for
                    // the full frame.
                    if (ProcessLifeTime(particles + i, emitter.KeyFrames, timeInSeconds))
                        StepParticle(emitter, particles + i, timeInSeconds);
                    else
                    {
                        // No further keyframe: the particle ends here.
                        if (!NextKeyFrame(random, emitter, particles + i))
                        {
                            // The dying particle becomes a DeathLayer emitter context at its final
                            // state; PrevPosition equals Position, so that context's first spawns
                            // get no interpolation offset.
                            ref var context = ref deathLayer.AddEmitter();
                            context.Position = particles[i].RenderPosition;
                            context.PrevPosition = context.Position;
                            context.Direction = particles[i].Direction;
                            context.Color.R = particles[i].ColorR;
                            context.Color.G = particles[i].ColorG;
                            context.Color.B = particles[i].ColorB;
                            context.Color.A = particles[i].ColorA;
                            context.Size.X = particles[i].SizeX;
                            // Fresh burst count and an empty emission accumulator. LifeTime is
                            // copied from the particle, so the death emitter's emission window is
                            // measured against the dead particle's lifetime.
                            context.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            context.EmitCount = 0f;
                            context.LifeTime = particles[i].LifeTime;
                            // A context drawn above EmitProbability gets ElapsedTime
                            // float.MinValue, which small frame times cannot move, so it stays
                            // below the emission window and never emits by rate.
                            context.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ?
                                0f : float.MinValue;
                            layer.ParticlesCount--;

                            // Swap-remove: the last particle fills slot i, which keeps the array
                            // dense and does not keep order.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undo this frame's time so the retry's ProcessLifeTime does not add
                            // it twice. Example: 0.70 with a 0.02 frame becomes 0.68, then 0.70
                            // again.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Reprocess slot i, now either the moved-in last particle or the same
                        // particle in its new segment; nothing follows in the loop body, so no
                        // continue is needed.
                        i--;
                    }
                }

                // Both spawn loops stop when ParticlesCount reaches the smaller of the emitter's
                // limit and the layer's capacity.
                var capacity = (uint)emitter.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                // Bursts leave one particle at a time; whatever capacity cuts off stays in
                // EmitParticleCount for later calls.
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var context = ref emitterContexts[i];
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < capacity)
                    {
                        var particle = particles + layer.ParticlesCount;
                        InitParticle(random, emitter, ref context, origin, transform, particle, 0f);
                        // Targets keyframe 1 and computes its deltas before the particle is
                        // counted.
                        NextKeyFrame(random, emitter, particle);

                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }

                // EmissionRate works as seconds per particle; zero or negative turns rate emission
                // off.
                var emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref emitterContexts[i];
                        // Duration -1 disables the time limit; otherwise a context past Duration
                        // emits nothing.
                        var elapsedTime = context.ElapsedTime += timeInSeconds;
                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                            continue;

                        // The window is a fraction of the context's LifeTime. Example: LifeTime 4
                        // with percents 0.25 and 0.75 allows [1, 3).
                        var minElapsedTime = emitter.StartEmitTimePercent * context.LifeTime;
                        var maxElapsedTime = emitter.EndEmitTimePercent * context.LifeTime;
                        if (context.ElapsedTime < minElapsedTime || context.ElapsedTime >= maxElapsedTime)
                            continue;

                        var emitCount = context.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                        {
                            // What is left after an interval is the particle's age within this
                            // frame. Example: EmitCount 0.004, frame 0.016 and rate 0.01 leave
                            // 0.01, then 0, so two particles with delta 0.625 and 0.
                            emitCount -= emissionRate;

                            var particle = particles + layer.ParticlesCount;
                            // delta = leftover / frame time places the spawn that far back along
                            // the context's movement this frame.
                            InitParticle(random, emitter, ref context, origin, transform, particle, emitCount * frameTimeInv);
                            NextKeyFrame(random, emitter, particle);

                            // The particle is aged by its leftover time; if it has already reached
                            // its target keyframe it is not counted, and its slot is reused by the
                            // next spawn.
                            if (ProcessLifeTime(particle, emitter.KeyFrames, emitCount))
                            {
                                StepParticle(emitter, particle, emitCount);

                                layer.ParticlesCount++;
                            }
                        }

                        // Capacity stopped emission; excess whole intervals are discarded so less
                        // than one interval carries over. Example: 0.034 with rate 0.01 becomes
                        // 0.004.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        context.EmitCount = emitCount;
                    }
            }
        }

        /// <summary>
        /// Adds the step to ElapsedTime and returns true while it is below the target keyframe's
        /// StartTimePercent * LifeTime. Example: LifeTime 3 and StartTimePercent 0.2 give true
        /// below 0.6.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// One Euler step: keyframe deltas for color, size and frame, then acceleration from
        /// radial, tangential, gravity, magnetic and drag terms, viscosity, wind, and finally the
        /// render position blended toward BlendPosition.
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
            // A zero offset from the anchor has no radial direction, so radial and tangential
            // acceleration are left out.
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

            // A spring-like pull toward MagneticPoint from the particle's absolute position,
            // scaled by MagneticForce.
            magnetic.X = (description.MagneticPoint.X
                - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y
                - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in moveAccel, in magnetic, out moveAccel);

            Vector2D air;

            air.X = -particle->Direction.X * description.AirResistance;
            air.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in moveAccel, in air, out moveAccel);

            particle->Direction.X += moveAccel.X * timeInSeconds;
            particle->Direction.Y += moveAccel.Y * timeInSeconds;

            // The exponent is the whole number of milliseconds in the step. Example: 33.3 ms with
            // viscosity 0.98 gives 0.98^33, about 0.51.
            var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly and stays outside the velocity, so drag and
            // viscosity leave it untouched.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age. Example: age 0.75 of LifeTime with
            // BlendAlphaMultiplier 1 gives 0.75.
            var lifeTimePercent = particle->ElapsedTime / particle->LifeTime;
            lifeTimePercent *= description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, lifeTimePercent, out particle->RenderPosition);
        }

        /// <summary>
        /// Begins the next keyframe segment by advancing KeyFrameIndex and setting per-second
        /// deltas that reach the next keyframe's values, with jitter, at its start time. At the
        /// last keyframe it returns false untouched unless Loopback holds with two or more
        /// keyframes and a positive LifeTime, in which case it restarts at keyframe 0 with
        /// ElapsedTime 0.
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

            // The flags of the keyframe being left decide which channels animate; unflagged ones
            // get delta 0.
            ref var currentKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            var keyFrameUpdateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // One over the seconds remaining to the next keyframe. Example: LifeTime 4,
            // StartTimePercent 0.5 and ElapsedTime 1 give 1/(2-1) = 1.
            var lifeTimePercentInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;
            if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2;
                var nextColor = nextKeyFrame.Color.R;

                // Example: ColorR 0.2 heading to 0.8 with two seconds left gives a delta of 0.3
                // per second.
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

            // Drawn in both branches: with the Frame flag the speed heads to the next keyframe's
            // frame; without it, it is drawn again from the emitter's base speed.
            variance = 1f - random.NextFloat() * 2;
            if ((keyFrameUpdateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * lifeTimePercentInv;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
