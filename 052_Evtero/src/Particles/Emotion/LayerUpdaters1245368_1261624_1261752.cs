/*
 * Each frame, moves the live particles of one layer and spawns new ones. The three updaters share
 * one scheme and differ only in which color channels a particle carries and whether gravity acts.
 * Update first ages every live particle against its current keyframe segment. A particle still
 * inside its segment is stepped with ProcessLifeTime and StepParticle; otherwise NextKeyFrame
 * moves it to the next segment or it is removed when no segment is left. Update then calls Prepare
 * on the layer's emitter function and, for each emitter context, spends banked time on new
 * particles. Each new particle is filled by InitParticle and brought up to its birth moment within
 * the frame. The per-second rates that StepParticle integrates are only ever set by NextKeyFrame,
 * while the Layer holds the state kept between frames: the particle buffer and count, the elapsed
 * times, and each context's EmitCount.
 */
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Per-frame updater for a layer whose particles animate blue, alpha and width between
    /// keyframes and fall under scaled gravity.
    /// </summary>
    public class LayerUpdater1245368 : LayerUpdater
    {
        /// <summary>
        /// The byte stride of one slot. Update pins ParticlesData and reads it as an array of
        /// Particle1245192, so slot i starts at i times this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1245192);

        /// <summary>
        /// Fills a fresh particle. delta is the fraction of the move from the current emitter
        /// position back toward the previous one: 0 gives Position, 1 gives PrevPosition. Each
        /// randomValue lies in [-1, 1], so every property is base ± variance.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1245192* particle, float delta)
        {

            // buff only holds the two position draws, one for X and one for Y.
            Vector2D buff = default;
            ref Emitter emitter = ref layer.Emitter;

            // Random draws happen in a fixed order: lifetime, emitter shape, position X and Y,
            // angle, speed, then the color and size channels. Reordering them changes what each
            // particle gets from the same seed.
            float randomValue = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            // The slot may still hold a removed particle's data, so these fields are reset.
            // KeyFrameIndex 0 makes keyframe 1 the first target once NextKeyFrame runs.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // For example, with Position (10,0), PrevPosition (0,0) and delta 0.25, deltaPosition
            // is (-10,0) scaled to (-2.5,0), so EmitPosition is (7.5,0). A particle born earlier
            // in the frame sits nearer to where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter function returns an offset in emitter space. Update has already called
            // Prepare on it for this frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPosition);

            buff.X = random.NextFloat();
            // (buff.X * 2 - 1) spreads the offset by up to ±PositionVariance.X, and the next line
            // shifts it by the emitter's placement relative to origin.
            emitPosition.X += (buff.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            buff.Y = random.NextFloat();
            emitPosition.Y += (buff.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part of the transform is applied. The translation comes from
            // EmitPosition, which is added separately into RenderPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            // This is the 2x2 matrix [A B; C D] times the column (x, y). For example, A=0, B=-1,
            // C=1, D=0 turns (1,0) into (0,1).
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition is always EmitPosition plus Position. StepParticle rewrites it the
            // same way after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1f - random.NextFloat() * 2;
            // Angle is in degrees. For example, Angle 90 with AngleVariance 0 gives cos 0 and sin
            // 1, so with an identity transform the particle heads along +Y.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out var cos, out var sin);
            // Direction holds velocity: a unit direction rotated by the transform, then scaled by
            // speed.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1f - random.NextFloat() * 2;
            // A variance larger than Speed can make speed negative, which reverses the direction
            // vector.
            var speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1f - random.NextFloat() * 2;
            // Starting values come from keyframe 0, so KeyFrames must have at least one entry.
            // NextKeyFrame later sets rates from these values toward keyframe 1.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // This layout only gets blue, alpha and width; no other color or size field is written
            // here.
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;

        }

        /// <summary>
        /// Advances every live particle, then emits new ones from each emitter. frameTime is in
        /// milliseconds; a zero frameTime makes inverseTimeInSeconds infinite.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. For example, 16 ms gives 0.016 s and an inverse of
            // 62.5.
            float timeInSeconds = frameTime * 0.001f;
            float inverseTimeInSeconds = 1f / timeInSeconds;

            // The layer clock is copied into the physics context below. Particle clocks and
            // emitter-context clocks advance on their own.
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the particle pointers valid while structs are written in place. All
            // pointer use must stay inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1245192*)particlesData;

                // The context lives on the stack for this call only. It is built once and shared
                // by every StepParticle call this frame, for both live and new particles.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // This must run before both loops, because StepParticle reads the scaled gravity
                // from the context.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not yet reached its target keyframe, so it moves
                    // for the full frame time under its current rates.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached the start of its target keyframe, so it either
                        // gets a new target or is dropped.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal swaps the last live particle into this slot, so particle
                            // order is not kept.
                            layer.ParticlesCount--;
                            // When i is the last live index, this copies the slot onto itself. The
                            // loop then ends, because i is no longer below the count.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retry below adds timeInSeconds again in ProcessLifeTime, and
                            // subtracting it here keeps the frame from being counted twice. After
                            // a loopback, ElapsedTime goes from 0 to -timeInSeconds, and the retry
                            // brings it back to 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Stepping i back re-runs this slot: after a keyframe advance the same
                        // particle is tested against its new segment, and after removal the
                        // swapped-in particle gets its turn. The same particle may move across
                        // several keyframes in one frame.
                        i--;
                    }
                }

                // Prepare runs once per frame, after the live pass and before any InitParticle
                // call, which is where Emit is used.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // A negative limit casts to a large unsigned value and is then capped by Capacity.
                uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                // Capping at Capacity means ParticlesCount, which is the next write index, never
                // climbs past Capacity slots.
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle, not particles per second. When it is zero
                // or negative, no context is visited, so their ElapsedTime and EmitCount stay
                // frozen for the frame.
                float emissionRate = environment.EmissionRate;
                if(emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        // Taking the context by ref keeps the writes to ElapsedTime and EmitCount
                        // in the layer's context storage.
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // The compound assignment both stores the new context time and keeps it
                        // for the checks below.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        // A Duration of -1 means the emitter never stops. Elapsed time still grows
                        // for emitters that are skipped.
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                            continue;
                        // The window check is skipped when the default range 0..1 is set.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            // The window is a fraction of the context's own LifeTime. For example,
                            // LifeTime 4 with percents 0.25 and 0.5 emits only while elapsed time
                            // is between 1 s and 2 s.
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // EmitCount carries leftover seconds between frames; one particle is
                        // spawned per emissionRate seconds. For example, with emissionRate 0.1 and
                        // 0.25 s banked, two particles spawn and 0.05 s carries over.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        // Each spawn takes slot ParticlesCount, just past the live particles.
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After subtracting, emitCount is how long before the frame's end this
                            // particle was born, and later spawns in the loop get smaller values.
                            // For example, a 0.02 s frame with 0.005 s left gives InitParticle a
                            // delta of 0.25.
                            emitCount -= emissionRate;

                            // Initialize
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inverseTimeInSeconds);

                            // Sets the deltas toward keyframe 1 before the first step. With a
                            // single keyframe this returns false without setting deltas.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Ages the new particle by its birth offset. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // The retry passes 0 because the birth offset was already added to
                            // ElapsedTime.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Stepping by the birth offset means a particle born 0.005 s
                                // before the frame's end has moved 0.005 s worth, in step with
                                // particles that are already alive.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                // A particle that is not kept leaves its slot to the next spawn,
                                // but its emission period is still used up.
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached when the particle limit stopped emission. Dropping whole periods
                        // keeps the backlog from bursting out once room frees up.
                        if (emitCount >= emissionRate)
                        {
                            // For example, with rate 0.1 and 0.37 s banked when the limit is
                            // reached, 0.07 s is kept.
                            emitCount %= emissionRate;
                        }
                        // Only contexts that pass every check reach here. Skipped contexts keep
                        // their old EmitCount.
                        emitterContext.EmitCount = emitCount;
                    }
                }

                
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start of its target
        /// keyframe. StartTimePercent is a fraction of the particle's own lifetime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1245192* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime counts from birth or from the last loopback, in seconds.
            particle->ElapsedTime += timeInSeconds;
            // KeyFrameIndex is the target keyframe, not the one last passed. For example, LifeTime
            // 3 and a target StartTimePercent of 0.5 give true until ElapsedTime reaches 1.5.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is scaled per axis by the layer scale once per frame, not once per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

            // For example, scale (2, 0.5) and Gravity (0, 100) give a context Gravity of (0, 50).
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);

        }

        /// <summary>
        /// Explicit Euler step. Velocity gets gravity first, then position moves with the new
        /// velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1245192* particle, float timeInSeconds)
        {

            // Each property moves in a straight line at the rate NextKeyFrame chose, so it lands
            // on its target value when the target keyframe starts.
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            // InitParticle does not set RenderSizeX, so the birth step in Update is the first to
            // write it.
            particle->RenderSizeX = particle->SizeX;

            Vector2D force = Vector2D.Zero;
            // 力-重力
            force.X += context->Gravity.X;
            // For example, with Gravity (0, 50) and a 0.02 s step, Direction.Y grows by 1, and
            // Position.Y then moves by the new Direction.Y times 0.02.
            force.Y += context->Gravity.Y;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Position is relative to EmitPosition, which stays fixed after birth, so a particle
            // does not follow later emitter movement.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Points the particle at the next keyframe and sets per-second rates so each flagged
        /// property reaches that keyframe's value ± variance on arrival. Which properties change is
        /// chosen by the flags of the keyframe being left. Returns false at the last keyframe
        /// unless Loopback, which restarts at keyframe 0 with time reset.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1245192* particle)
        {
            // No segment is left once the index reaches the last keyframe. With a single keyframe,
            // Length - 1 is 0, so that particle ends here at once unless looping applies, and
            // looping needs two keyframes.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With LifeTime at or below zero, every keyframe with a non-negative
                // StartTimePercent starts at or before time 0. A reset particle would then fail
                // ProcessLifeTime again at once and Update's retry would loop back without end, so
                // the particle ends instead.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                // Loopback does not put properties back to keyframe 0 values. The new rates run
                // from the particle's current values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags are read before the index moves on, so they come from the keyframe being
            // left.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            // After this, KeyFrameIndex names the new target that ProcessLifeTime tests against.
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the seconds left in the segment. For example, with
            // LifeTime 2, StartTimePercent 0.5 and 0.25 s elapsed, it gives 1/0.75. If the two
            // keyframes start at the same time it divides by zero or a negative span.
            float timeToNextFrame = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float deltaColorBComponentValue = 1f - random.NextFloat() * 2;
                float colorBComponentValue = keyframe.Color.B;
                // Rate = (target ± variance - current) / seconds left. For example, target 0.8,
                // variance 0.1 and a draw of 0.5 give 0.85. From a current value of 0.6 with 0.5 s
                // left, the rate is 0.5 per second.
                particle->DeltaColorB = (colorBComponentValue + keyframe.ColorVariance.B * deltaColorBComponentValue - particle->ColorB) * timeToNextFrame;
            }
            else
            {
                // A zero rate holds the value steady for the whole segment. No random draw is used
                // when the flag is off, so the flags also change how the random sequence is spent.
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float deltaColorAComponentValue = 1f - random.NextFloat() * 2;
                float colorAComponentValue = keyframe.Color.A;
                particle->DeltaColorA = (colorAComponentValue + keyframe.ColorVariance.A * deltaColorAComponentValue - particle->ColorA) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float deltaSizeXComponentValue = 1f - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * deltaSizeXComponentValue - particle->SizeX) * timeToNextFrame;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // True tells the caller a new target is set and the particle should be tested again.
            return true;
        }
    }





    /// <summary>
    /// Same scheme as the updater above, adding a red channel. This updater applies no force, so
    /// particles keep their initial velocity.
    /// </summary>
    public class LayerUpdater1261624 : LayerUpdater
    {
        /// <summary>
        /// The stride of the red, blue, alpha and width layout, which LayerUpdater1261752 also
        /// uses.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1261576);

        /// <summary>
        /// Fills a particle as the first updater does, with a red draw made before blue. Because of
        /// that extra draw, each later property takes a different value from the seed than it would
        /// there.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1261576* particle, float delta)
        {

            Vector2D buff = default;
            ref Emitter emitter = ref layer.Emitter;

            float randomValue = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            // As above, delta 0 places the particle at the emitter's current position and 1 at its
            // previous one.
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPosition);

            buff.X = random.NextFloat();
            emitPosition.X += (buff.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            buff.Y = random.NextFloat();
            emitPosition.Y += (buff.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part of the transform is used; EmitPosition supplies the
            // translation.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1f - random.NextFloat() * 2;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1f - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1f - random.NextFloat() * 2;
            // Red starts at keyframe 0's value ± its variance, like the other channels.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;

        }

        /// <summary>
        /// Follows the same frame order as the first updater. No force acts here, so a particle's
        /// velocity never changes after birth.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float inverseTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1261576*)particlesData;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // This call does nothing in this updater, and this StepParticle never reads the
                // context.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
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
                            // Subtracting here cancels the time that the retry below adds again.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Re-running the slot tests a swapped-in particle, or the same particle
                        // against its new target.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // A negative limit becomes a large unsigned value, which the cap below reduces to
                // Capacity.
                uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if(emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        // A Duration of -1 keeps the emitter running without end.
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                            continue;
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Banked seconds carry over between frames. One particle is spawned per
                        // emissionRate seconds.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // Initialize
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inverseTimeInSeconds);

                            // This sets the rates toward keyframe 1. Its result is ignored here;
                            // the retry loop below handles a particle that cannot move on.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // With no force, the birth step moves the particle in a straight
                                // line for emitCount seconds.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        if (emitCount >= emissionRate)
                        {
                            // Whole periods left over after the limit is hit are dropped, so no
                            // burst follows when room frees up.
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }

                
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before its target keyframe's start.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1261576* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // The start is StartTimePercent times the particle's own LifeTime, in seconds.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// No physics parameters are used here, so the context's Gravity is left unset.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {


        }

        /// <summary>
        /// With force always zero, Direction never changes, so Position grows by Direction times
        /// the step each frame, which traces a straight line.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1261576* particle, float timeInSeconds)
        {

            // Red is integrated like the other channels, using the rate set in NextKeyFrame.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // force stays zero, so the two velocity additions below add nothing.
            Vector2D force = Vector2D.Zero;



            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // This keeps RenderPosition equal to EmitPosition plus Position after the move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe. Random draws run in the order red, blue, alpha,
        /// width, and only for the flags set on the keyframe being left.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1261576* particle)
        {
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The same guards as in the first updater stop an endless loopback when LifeTime
                // is zero or negative.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the seconds left until the target keyframe starts.
            float timeToNextFrame = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float deltaColorRComponentValue = 1f - random.NextFloat() * 2;
                float colorRComponentValue = keyframe.Color.R;
                // Example: a red target of 1.0 with no variance, a current value of 0.5 and 2 s
                // left give a rate of 0.25 per second.
                particle->DeltaColorR = (colorRComponentValue + keyframe.ColorVariance.R * deltaColorRComponentValue - particle->ColorR) * timeToNextFrame;
            }
            else
            {
                // With the flag off, red holds its value until the next keyframe change.
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float deltaColorBComponentValue = 1f - random.NextFloat() * 2;
                float colorBComponentValue = keyframe.Color.B;
                particle->DeltaColorB = (colorBComponentValue + keyframe.ColorVariance.B * deltaColorBComponentValue - particle->ColorB) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float deltaColorAComponentValue = 1f - random.NextFloat() * 2;
                float colorAComponentValue = keyframe.Color.A;
                particle->DeltaColorA = (colorAComponentValue + keyframe.ColorVariance.A * deltaColorAComponentValue - particle->ColorA) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float deltaSizeXComponentValue = 1f - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * deltaSizeXComponentValue - particle->SizeX) * timeToNextFrame;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Update's retry then tests the particle against this new target.
            return true;
        }
    }





    /// <summary>
    /// Same particle layout as the updater above, but with gravity applied as in the first updater.
    /// </summary>
    public class LayerUpdater1261752 : LayerUpdater
    {
        /// <summary>
        /// Uses the same layout as LayerUpdater1261624, so both updaters can read the same particle
        /// bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1261576);

        /// <summary>
        /// Matches LayerUpdater1261624's InitParticle draw for draw, so the same seed gives the
        /// same starting particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1261576* particle, float delta)
        {

            Vector2D buff = default;
            ref Emitter emitter = ref layer.Emitter;

            float randomValue = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            // EmitPosition is fixed here for the particle's whole life.
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPosition);

            buff.X = random.NextFloat();
            emitPosition.X += (buff.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            buff.Y = random.NextFloat();
            emitPosition.Y += (buff.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1f - random.NextFloat() * 2;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1f - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1f - random.NextFloat() * 2;
            // Red, blue, alpha and width all start at keyframe 0's values, each with its own draw.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;

        }

        /// <summary>
        /// Runs the same frame order as the other updaters. Only TransformPhysicsParameters and
        /// StepParticle differ, and they add scaled gravity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float inverseTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1261576*)particlesData;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled here once, and StepParticle reads it for every particle this
                // frame.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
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
                            // Subtracting here keeps the retry from aging the particle twice in
                            // one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Stepping i back lets a particle move across several keyframes in one
                        // frame.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The unsigned cast folds negative limits into the Capacity cap.
                uint particleLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if(emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                            continue;
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // emitCount is banked seconds. Emission stops when it falls below
                        // emissionRate or the limit is reached.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // Initialize
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inverseTimeInSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Gravity also acts during the birth step, for emitCount seconds.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        if (emitCount >= emissionRate)
                        {
                            // Dropping whole periods keeps a backlog from spawning all at once
                            // later.
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }

                
            }
        }

        protected unsafe bool ProcessLifeTime(Particle1261576* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Returns false once ElapsedTime reaches the target keyframe's start, including right
            // at birth when that start is 0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

            // Scale multiplies gravity per axis. For example, scale (1, -1) flips gravity on Y.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);

        }

        /// <summary>
        /// Changes color and width along their rates, then applies scaled gravity to velocity
        /// before moving the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1261576* particle, float timeInSeconds)
        {

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            Vector2D force = Vector2D.Zero;
            // 力-重力
            force.X += context->Gravity.X;
            // Velocity is updated before position, so the move below already uses this frame's
            // gravity.
            force.Y += context->Gravity.Y;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // Position stays relative to the fixed EmitPosition.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets rates toward the next keyframe for red, blue, alpha and width, chosen by the flags
        /// of the keyframe being left.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1261576* particle)
        {
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Only looping layers with at least two keyframes and a positive LifeTime restart
                // at keyframe 0.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // A larger gap between the two keyframe starts gives smaller per-second rates.
            float timeToNextFrame = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float deltaColorRComponentValue = 1f - random.NextFloat() * 2;
                float colorRComponentValue = keyframe.Color.R;
                // The rate is the target ± variance, minus the current red, times the reciprocal
                // span.
                particle->DeltaColorR = (colorRComponentValue + keyframe.ColorVariance.R * deltaColorRComponentValue - particle->ColorR) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float deltaColorBComponentValue = 1f - random.NextFloat() * 2;
                float colorBComponentValue = keyframe.Color.B;
                particle->DeltaColorB = (colorBComponentValue + keyframe.ColorVariance.B * deltaColorBComponentValue - particle->ColorB) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float deltaColorAComponentValue = 1f - random.NextFloat() * 2;
                float colorAComponentValue = keyframe.Color.A;
                particle->DeltaColorA = (colorAComponentValue + keyframe.ColorVariance.A * deltaColorAComponentValue - particle->ColorA) * timeToNextFrame;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float deltaSizeXComponentValue = 1f - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * deltaSizeXComponentValue - particle->SizeX) * timeToNextFrame;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // True means the particle has a new target and stays alive.
            return true;
        }
    }
}
