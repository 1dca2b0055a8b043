/*
 * Three layer updaters advance and emit particles stored as packed structs in a layer's byte
 * buffer, and each class has its own particle layout. Each Update first ages the live particles. A
 * particle that reaches a keyframe boundary moves on to the next segment, and one with no segment
 * left is removed by swapping in the last record. Each emitter context then spawns particles at
 * fixed time intervals into free slots, up to the particle limit. New particles are placed along
 * the emitter's path back toward its previous position and aged by their leftover time, so births
 * spread evenly across a frame. Per-second deltas computed in NextKeyFrame drive alpha, size or
 * rotation, while StepParticle integrates velocity and the offset from the emit point.
 */
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Animates alpha and X size through keyframes and moves particles with per-particle radial and
    /// tangential acceleration around their emit point; the initial velocity is a transformed unit
    /// vector with no speed factor.
    /// </summary>
    public class LayerUpdater1179736 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads ParticlesData as an array of this struct,
        /// and slots up to index Capacity − 1 may be written, so the buffer must hold Capacity
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1179720);
        /// <summary>
        /// Fills a fresh record in place for one new particle; delta is the fraction of the frame
        /// that has passed since its birth and sets how far back along the emitter's path it
        /// starts. The random draws happen in a fixed order, so reordering or adding draws changes
        /// the particles that a given seed produces.
        /// </summary>
        protected unsafe void InitParticle(
            Utils.XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1179720* particle,
            float delta)
        {
            Vector2D emitDirection, position;
            ref var e = ref layer.Emitter;
            // Maps a draw v to 1 − 2v, so v = 0.3 gives 0.4; LifeTime 2 and LifeTimeVariance 0.5
            // then yield a lifetime of 2.2 seconds.
            float variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = e.LifeTime + e.LifeTimeVariance * variance;
            // Starts at index 0 with zero elapsed time; Update calls NextKeyFrame right after,
            // which moves the index to 1 and sets the first deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D diff = default;
            // Interpolates from the emitter's current position back toward its previous one: delta
            // 0.7 with Position (10,0) and PrevPosition (0,0) gives EmitPosition (3,0), so
            // particles born earlier in the frame sit nearer the old position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
            Vector2D.Multiply(in diff, delta, out diff);
            Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);
            // EmitterFunction supplies the base offset from the emit point; jitter and the
            // emitter's offset from origin are added, and then the 2×2 transform maps the sum into
            // Position.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitDirection);
            // Each axis gets a uniform jitter scaled by PositionVariance, using v·2 − 1; the
            // position local only holds these draws.
            position.X = random.NextFloat();
            emitDirection.X += (position.X * 2.0f - 1.0f) * e.PositionVariance.X;
            emitDirection.X += e.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            emitDirection.Y += (position.Y * 2.0f - 1.0f) * e.PositionVariance.Y;
            emitDirection.Y += e.EmitterPosition.Y - origin.Y;
            // Position is the offset from EmitPosition, not a world position; StepParticle moves
            // this offset, and the radial acceleration points along it.
            particle->Position.X = transform.A * emitDirection.X + transform.B * emitDirection.Y;
            particle->Position.Y = transform.C * emitDirection.X + transform.D * emitDirection.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Angle plus variance goes through ToRadians, so Angle is in degrees; the resulting
            // unit vector (cos, sin) passes through the same transform, so the length of the
            // starting velocity comes from the transform alone.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(e.Angle + e.AngleVariance * variance), out var a, out var s);
            particle->Direction.X = transform.A * a + transform.B * s;
            particle->Direction.Y = transform.C * a + transform.D * s;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Both accelerations are fixed per particle at birth, and StepParticle applies them on
            // every step.
            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * variance;
            // This draw is taken before ColorA is set and serves as the alpha variance for
            // keyframe 0.
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
        }
        /// <summary>
        /// Advances one frame in two phases: it ages and moves live particles, then emits new ones
        /// into free slots. frameTime is scaled by 0.001, so 16 gives delta 0.016, and dt is the
        /// reciprocal of delta, used to turn leftover time into a fraction of the frame.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f, dt = 1.0f / delta;
            layer.ElapsedTime += delta;
            // Pins the particle buffer so the raw pointers stay valid; they must not be kept past
            // this block.
            fixed(byte* data_ = layer.ParticlesData)
            {
                Particle1179720* particles = (Particle1179720*)data_;
                // One per-frame physics context on the stack, filled by TransformPhysicsParameters
                // before any particle is stepped.
                var physics = stackalloc PhysicsEnvironmentContext[1];
                physics->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physics);
                ref var physicsEnvironment = ref layer.PhysicsEnvironment;
                #region movement
                // The bound is re-read on each pass because removals shrink ParticlesCount during
                // the loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // the start of the keyframe it is heading to; only then is it moved for this
                    // frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in physicsEnvironment, physics, &particles[i], delta);
                    }
                    else
                    {
                        // At a keyframe boundary the particle either ends or begins its next
                        // segment.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal copies the last live record into slot i, so order is not
                            // kept, and the moved record, not yet updated this frame, is processed
                            // next. When i was the last slot, the copy is onto itself and the loop
                            // then ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time so that the retry adds delta once, not
                            // twice; if the new segment is also already past, the particle
                            // advances again, so it can cross several keyframes in one frame
                            // before moving.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Offsets the loop's increment so slot i is processed again, now holding
                        // either the swapped-in record or the same particle on its new keyframe.
                        i -= 1;
                    }
                }
                #endregion
                #region emit
                // Prepare runs once per frame, before any Emit call for this layer.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitters = layer.EmitterContexts;
                // The cast is unsigned, so a negative ParticleLimit such as −1 becomes a huge
                // value and is clamped to Capacity; the result caps how many records may be live.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref var environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the time between births: rate below accumulates seconds,
                // and one particle is born for each emissionRate seconds. A value of zero or less
                // turns emission off.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitter = ref emitters[e];
                        // The compound assignment advances the context's elapsed time and reads
                        // the new value back in one step.
                        float emitterRunningTimeInSeconds = emitter.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitterRunningTimeInSeconds < 0) continue;
                        // Duration −1 means there is no end; otherwise emission stops once the
                        // running time passes Duration. A skip leaves EmitCount unchanged, so time
                        // spent outside these windows does not pile up births.
                        if (environment.Duration == -1 || emitterRunningTimeInSeconds <= environment.Duration)
                        {
                            // Any window other than the full 0 to 1 range limits emission to a
                            // share of the context's LifeTime: with LifeTime 4,
                            // StartEmitTimePercent 0.25 and EndEmitTimePercent 0.5, births happen
                            // only between 1 and 2 seconds.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float start = environment.StartEmitTimePercent * emitter.LifeTime;
                                float end = environment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < start)
                                    continue;
                                if (emitter.ElapsedTime > end)
                                    continue;
                            }
                            // EmitCount carries the unused time from the last frame. Example:
                            // emissionRate 0.25, EmitCount 0.1 and delta 0.5 give rate 0.6; births
                            // occur at leftovers 0.35 and 0.1, and then 0.1 is stored.
                            float rate = emitter.EmitCount + delta;
                            while (rate >= emissionRate && layer.ParticlesCount < limit)
                            {
                                rate -= emissionRate;
                                // The record is written just past the live ones and becomes live
                                // only when ParticlesCount is increased; a dropped particle's slot
                                // is reused by the next birth.
                                var particle = particles + layer.ParticlesCount;
                                // rate is now the time since this birth; multiplied by dt it
                                // becomes a fraction of the frame, 0.35 × 2 = 0.7 in the example
                                // above.
                                InitParticle(random, layer, ref emitter, in origin, in transform, particle, rate * dt);
                                // Sets up the segment from keyframe 0 to keyframe 1 before the
                                // particle is aged.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
                                // The particle is aged by its leftover time so it matches particles
                                // born earlier. If that time passes a keyframe, the particle moves
                                // on to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, rate);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Applies the leftover time to motion, alpha and size, so a
                                    // particle born 0.35 seconds ago has already moved for 0.35
                                    // seconds.
                                    StepParticle(in physicsEnvironment, physics, particle, rate);
                                    layer.ParticlesCount++;
                                }
                            }
                            // This holds only when the loop stopped at the particle limit; the
                            // modulo keeps less than one interval, so births that found no slot
                            // are dropped rather than released later. For example, 1.1 with
                            // emissionRate 0.25 becomes 0.1.
                            if (rate >= emissionRate)
                                rate %= emissionRate;
                            emitter.EmitCount = rate;
                        }
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Adds the time and returns true while the elapsed time is before StartTimePercent ×
        /// LifeTime of the keyframe at KeyFrameIndex; with LifeTime 2 and StartTimePercent 0.5 it
        /// stays true until 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1179720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Fills the per-frame physics context from the environment and scale; this class sets
        /// nothing in it.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// Moves one particle by timeInSeconds: alpha and size change by their per-second deltas,
        /// then acceleration updates velocity before velocity updates the offset, the order of
        /// semi-implicit Euler.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179720* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            var gravity = Vector2D.Zero;
            Vector2D diff = default;
            // The radial and tangential terms need a direction from the emit point, so they are
            // skipped when the offset is exactly zero, where Normalize has no direction to give.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out diff);
                // (y, −x) is the radial unit vector turned a quarter turn. Example: offset (3,4)
                // gives (0.6,0.8) and orth (0.8,−0.6); RadialAccel 10 and TangentialAccel 5 then
                // give an acceleration of (10,5).
                Vector2D orth = new Vector2D(diff.Y, -diff.X);
                diff.X *= particle->RadialAccel;
                diff.Y *= particle->RadialAccel;
                orth.X *= particle->TangentialAccel;
                orth.Y *= particle->TangentialAccel;
                gravity.X = diff.X + orth.X;
                gravity.Y = diff.Y + orth.Y;
            }
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Starts the segment that ends at the following keyframe. The flags of the keyframe being
        /// left choose which properties change, and each chosen one gets a per-second delta that
        /// reaches a randomized target just as the next keyframe starts. Returns false when the
        /// particle has no segment left.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179720* particle)
        {
            // At the last keyframe, Loopback restarts the track from keyframe 0 and resets the
            // elapsed time. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A LifeTime of zero or less makes every keyframe time zero, so a looping particle
                // could never be before a keyframe and the movement loop would return to it
                // without end.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref var prev = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, not the one being entered.
            var flags = prev.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next keyframe. Example: LifeTime 2, next
            // StartTimePercent 0.5 and elapsed 0.25 leave 0.75 seconds, so alpha going from 1 to
            // 0.4 gets DeltaColorA −0.8 per second.
            float dt = 1.0f / ((next.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                // A draw is taken only when the flag is set, so the flags change how many random
                // values each particle consumes.
                float v = 1.0f - random.NextFloat() * 2.0f;
                float target = next.Color.A;
                target += next.ColorVariance.A * v;
                particle->DeltaColorA = (target - particle->ColorA) * dt;
            }
            else
            {
                // Without the flag, the value holds steady for the whole segment.
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * v - particle->SizeX) * dt;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            return true;
        }
    }
    /// <summary>
    /// Same emit and keyframe flow and the same alpha and X size animation as LayerUpdater1179736,
    /// but particles fly at a randomized speed with no acceleration.
    /// </summary>
    public class LayerUpdater1179704 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle1179656);
        /// <summary>
        /// Builds a new particle like LayerUpdater1179736, except that the unit direction is scaled
        /// by a randomized speed instead of drawing accelerations, which changes the draw order
        /// after the angle.
        /// </summary>
        protected unsafe void InitParticle(
            Utils.XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1179656* particle,
            float delta)
        {
            Vector2D emitDirection, position;
            ref var e = ref layer.Emitter;
            float variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = e.LifeTime + e.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D diff = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
            Vector2D.Multiply(in diff, delta, out diff);
            Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitDirection);
            position.X = random.NextFloat();
            emitDirection.X += (position.X * 2.0f - 1.0f) * e.PositionVariance.X;
            emitDirection.X += e.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            emitDirection.Y += (position.Y * 2.0f - 1.0f) * e.PositionVariance.Y;
            emitDirection.Y += e.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * emitDirection.X + transform.B * emitDirection.Y;
            particle->Position.Y = transform.C * emitDirection.X + transform.D * emitDirection.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(e.Angle + e.AngleVariance * variance), out var a, out var s);
            particle->Direction.X = transform.A * a + transform.B * s;
            particle->Direction.Y = transform.C * a + transform.D * s;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Example: Speed 100, SpeedVariance 20 and variance −0.5 give 90, so a transformed
            // unit direction (0,1) becomes the velocity (0,90).
            float sp = e.Speed + e.SpeedVariance * variance;
            particle->Direction.X *= sp;
            particle->Direction.Y *= sp;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
        }
        /// <summary>
        /// Same two-phase frame as LayerUpdater1179736: age and move the live particles, then emit
        /// with leftover-time aging.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f, dt = 1.0f / delta;
            layer.ElapsedTime += delta;
            fixed(byte* data_ = layer.ParticlesData)
            {
                Particle1179656* particles = (Particle1179656*)data_;
                var physics = stackalloc PhysicsEnvironmentContext[1];
                physics->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physics);
                ref var physicsEnvironment = ref layer.PhysicsEnvironment;
                #region movement
                // Swap-removal keeps the live records packed in slots 0 to ParticlesCount − 1.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in physicsEnvironment, physics, &particles[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the delta added by ProcessLifeTime so that the retry of this
                            // slot counts it once.
                            particles[i].ElapsedTime -= delta;
                        }
                        i -= 1;
                    }
                }
                #endregion
                #region emit
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitters = layer.EmitterContexts;
                // Negative limits wrap to large unsigned values and end up clamped to Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref var environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitter = ref emitters[e];
                        float emitterRunningTimeInSeconds = emitter.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitterRunningTimeInSeconds < 0) continue;
                        if (environment.Duration == -1 || emitterRunningTimeInSeconds <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float start = environment.StartEmitTimePercent * emitter.LifeTime;
                                float end = environment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < start)
                                    continue;
                                if (emitter.ElapsedTime > end)
                                    continue;
                            }
                            // Accumulated seconds since the last birth plus this frame's time;
                            // each emissionRate seconds spent is one birth.
                            float rate = emitter.EmitCount + delta;
                            while (rate >= emissionRate && layer.ParticlesCount < limit)
                            {
                                rate -= emissionRate;
                                var particle = particles + layer.ParticlesCount;
                                // rate × dt places the birth between PrevPosition and Position in
                                // proportion to how early in the frame it happened.
                                InitParticle(random, layer, ref emitter, in origin, in transform, particle, rate * dt);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, rate);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in physicsEnvironment, physics, particle, rate);
                                    layer.ParticlesCount++;
                                }
                            }
                            // After the limit is hit, the modulo drops the backlog instead of
                            // letting it burst out in later frames.
                            if (rate >= emissionRate)
                                rate %= emissionRate;
                            emitter.EmitCount = rate;
                        }
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Returns true while the elapsed time is before the start of the target keyframe.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1179656* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// No environment parameters are scaled for this layer type.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// With no forces the velocity stays fixed, so the offset advances linearly: a velocity of
        /// (0,90) over 0.016 seconds adds 1.44 to Y.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179656* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            var gravity = Vector2D.Zero;
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Sets up the next alpha and size segment under the same rules as LayerUpdater1179736,
        /// including the Loopback reset and draws taken only for flagged properties.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179656* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                // After a loop reset the particle keeps its current alpha and size, so the deltas
                // toward keyframe 1 start from those values, not from keyframe 0's.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref var prev = ref keyframes[particle->KeyFrameIndex];
            var flags = prev.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var next = ref keyframes[particle->KeyFrameIndex];
            // dt is 1 over the seconds remaining until the next keyframe, so the delta lands on
            // the target when that keyframe begins.
            float dt = 1.0f / ((next.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float v = 1.0f - random.NextFloat() * 2.0f;
                float target = next.Color.A;
                target += next.ColorVariance.A * v;
                particle->DeltaColorA = (target - particle->ColorA) * dt;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * v - particle->SizeX) * dt;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            return true;
        }
    }
    /// <summary>
    /// Same emit and keyframe flow, but it animates X size and rotation; motion combines
    /// per-particle radial and tangential acceleration with the environment's gravity combined with
    /// the frame's scale.
    /// </summary>
    public class LayerUpdater1310936 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle1310792);
        /// <summary>
        /// Unlike LayerUpdater1179736, it sets Rotate from keyframe 0 instead of alpha, and the
        /// last draw is the rotation variance.
        /// </summary>
        protected unsafe void InitParticle(
            Utils.XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1310792* particle,
            float delta)
        {
            Vector2D emitDirection, position;
            ref var e = ref layer.Emitter;
            float variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = e.LifeTime + e.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D diff = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
            Vector2D.Multiply(in diff, delta, out diff);
            Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitDirection);
            position.X = random.NextFloat();
            emitDirection.X += (position.X * 2.0f - 1.0f) * e.PositionVariance.X;
            emitDirection.X += e.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            emitDirection.Y += (position.Y * 2.0f - 1.0f) * e.PositionVariance.Y;
            emitDirection.Y += e.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * emitDirection.X + transform.B * emitDirection.Y;
            particle->Position.Y = transform.C * emitDirection.X + transform.D * emitDirection.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(e.Angle + e.AngleVariance * variance), out var a, out var s);
            particle->Direction.X = transform.A * a + transform.B * s;
            particle->Direction.Y = transform.C * a + transform.D * s;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // Example: Rotate 30, RotateVariance 10 and variance 0.5 give a starting Rotate of 35.
            particle->Rotate = layer.KeyFrames[0].Rotate;
            particle->Rotate += layer.KeyFrames[0].RotateVariance * variance;
        }
        /// <summary>
        /// Gravity is prepared once per frame, so every particle stepped in this call, whether live
        /// or newly emitted, uses the same scaled gravity.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f, dt = 1.0f / delta;
            layer.ElapsedTime += delta;
            fixed(byte* data_ = layer.ParticlesData)
            {
                Particle1310792* particles = (Particle1310792*)data_;
                var physics = stackalloc PhysicsEnvironmentContext[1];
                physics->ElapsedTime = layer.ElapsedTime;
                // This must run before the movement loop, since StepParticle reads
                // context->Gravity.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physics);
                ref var physicsEnvironment = ref layer.PhysicsEnvironment;
                #region movement
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in physicsEnvironment, physics, &particles[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            // This removal does not preserve the order of records in the buffer.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= delta;
                        }
                        i -= 1;
                    }
                }
                #endregion
                #region emit
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitters = layer.EmitterContexts;
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref var environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitter = ref emitters[e];
                        float emitterRunningTimeInSeconds = emitter.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitterRunningTimeInSeconds < 0) continue;
                        if (environment.Duration == -1 || emitterRunningTimeInSeconds <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float start = environment.StartEmitTimePercent * emitter.LifeTime;
                                float end = environment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < start)
                                    continue;
                                if (emitter.ElapsedTime > end)
                                    continue;
                            }
                            float rate = emitter.EmitCount + delta;
                            while (rate >= emissionRate && layer.ParticlesCount < limit)
                            {
                                rate -= emissionRate;
                                var particle = particles + layer.ParticlesCount;
                                InitParticle(random, layer, ref emitter, in origin, in transform, particle, rate * dt);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
                                // New particles are aged by their leftover time and carried across
                                // keyframes just as in the movement loop; only the kept ones are
                                // counted.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, rate);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The leftover time includes gravity, so particles born early
                                    // in a frame have fallen further than those born late.
                                    StepParticle(in physicsEnvironment, physics, particle, rate);
                                    layer.ParticlesCount++;
                                }
                            }
                            if (rate >= emissionRate)
                                rate %= emissionRate;
                            emitter.EmitCount = rate;
                        }
                    }
                }
                #endregion
            }
        }
        protected unsafe bool ProcessLifeTime(Particle1310792* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Combines scale with the environment's Gravity through Vector2D.Multiply into
        /// context-&gt;Gravity, so the gravity used for stepping follows the scale passed to each
        /// Update.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }
        /// <summary>
        /// Size and rotation move by their per-second deltas before the velocity update.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310792* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            var gravity = Vector2D.Zero;
            Vector2D diff = default;
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out diff);
                Vector2D orth = new Vector2D(diff.Y, -diff.X);
                diff.X *= particle->RadialAccel;
                diff.Y *= particle->RadialAccel;
                orth.X *= particle->TangentialAccel;
                orth.Y *= particle->TangentialAccel;
                gravity.X = diff.X + orth.X;
                gravity.Y = diff.Y + orth.Y;
            }
            // Scaled gravity is added after the radial and tangential terms, and it applies even
            // at the emit point, where those terms are skipped.
            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Sets up the next size and rotation segment; the Rotate flag on the keyframe being left
        /// decides whether rotation changes.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310792* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the last keyframe the particle ends unless Loopback can restart it with a
                // positive lifetime and at least two keyframes.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref var prev = ref keyframes[particle->KeyFrameIndex];
            var flags = prev.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var next = ref keyframes[particle->KeyFrameIndex];
            float dt = 1.0f / ((next.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * v - particle->SizeX) * dt;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                float v = 1.0f - random.NextFloat() * 2.0f;
                // Example: Rotate 35 with a target of 90, no variance and 0.5 seconds left gives
                // DeltaRotate 110 per second.
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * v - particle->Rotate) * dt;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }
            return true;
        }
    }
}
