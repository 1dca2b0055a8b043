/*
 * Three layer updaters advance one layer's particles per frame, each over its own fixed-size
 * particle record packed into the layer's byte buffer. Update first ages every live particle with
 * ProcessLifeTime and moves it with StepParticle while it is still short of its target key frame.
 * Otherwise it calls NextKeyFrame, which either sets new per-second deltas toward the following
 * key frame or reports expiry, so the slot is refilled from the end of the buffer. Each emitter
 * context then spends its accumulated time on new particles built by InitParticle and run through
 * the same key frame, age and step calls. The classes differ in which channels they animate and in
 * how velocity is formed and changed.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Animates red, green, blue, SizeX and sprite frame, with a starting velocity from a random
    /// angle and speed and no acceleration afterwards.
    /// </summary>
    public class LayerUpdater5357624 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5357576 record; Update reinterprets ParticlesData as an array
        /// of these, so this is the stride between slots.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle5357576);

        /// <summary>
        /// Fills the particle at the given slot from the emitter's base values plus random variance
        /// and from key frame 0. delta is the fraction of the frame still left when this particle's
        /// emission interval ended, and it places the particle between the context's previous and
        /// current positions.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5357576* particle,
            float delta)
        {
            // Each NextFloat call advances the shared generator, so adding, removing or reordering
            // draws in this method shifts every later value for the same seed.
            Vector2D vector, position;
            ref Emitter emitter = ref layer.Emitter;

            // life time
            float percent = 1 - random.NextFloat() * 2f;
            // percent is 1 - 2*NextFloat, so for a draw in [0,1) it lies in (-1,1] and the
            // variance spreads both ways. A draw of 0.25 gives 0.5, so LifeTime 2 with variance 1
            // becomes 2.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;
            // Index 0 and zero age mark the start of the timeline; Update calls NextKeyFrame right
            // after this to aim the particle at key frame 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // position & emit position
            Vector2D emitterDelta = default;
            // EmitPosition moves from the context's current position back toward PrevPosition by
            // delta: Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0). Particles
            // emitted earlier in the frame carry more leftover time, so they sit closer to where
            // the context was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
            Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);
            Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);

            // The emitter function supplies a shape offset in local space; Update calls Prepare on
            // the same parameters before any Emit this frame.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            vector.X = random.NextFloat();
            // (NextFloat*2 - 1) maps the draw onto about [-1,1), so the jitter stays within plus
            // or minus PositionVariance on each axis. The emitter's own position relative to
            // origin is then added.
            position.X += (vector.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();
            position.Y += (vector.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform (A B over C D) is applied, as a matrix times the
            // column vector, so the layer's rotation and scale shape the offset while the emit
            // point supplies the placement.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is always EmitPosition plus the transformed offset; StepParticle
            // rebuilds it the same way after every move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // velocity
            percent = 1 - random.NextFloat() * 2f;
            // The angle is in degrees with its own variance. The unit direction (cos, sin) goes
            // through the same 2x2 transform as the position and is then scaled by the randomized
            // speed to give the velocity per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * percent),
                out float angleCos, out float angleSin);
            particle->Direction.X = transform.A * angleCos + transform.B * angleSin;
            particle->Direction.Y = transform.C * angleCos + transform.D * angleSin;
            percent = 1 - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * percent;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // colors + size
            percent = 1 - random.NextFloat() * 2f;
            // Starting colour and SizeX come from key frame 0 plus variance, each with its own
            // draw; NextKeyFrame then derives per-second deltas from these values toward key frame
            // 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;
            percent = 1 - random.NextFloat() * 2f;
            // Frame and FrameSpeed start randomized, but the NextKeyFrame call that follows
            // emission replaces FrameSpeed, either aiming at key frame 1's frame or rolling the
            // emitter value again.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// Runs one frame for the layer. Live particles are advanced first and new ones emitted
        /// afterwards, so a particle born this frame is aged only by its own sub-frame age.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds and becomes seconds: 16 ms gives 0.016.
            float timeInSeconds = frameTime * .001f;
            // Turns leftover emission time into the delta fraction that InitParticle uses to place
            // each new particle.
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // fixed pins ParticlesData for the whole update, so raw pointers into it stay valid
            // while particles are moved and written.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle5357576* particles = (Particle5357576*)data;
                // One context on the stack, valid only during this call, carries the layer's
                // elapsed time and any per-frame physics values into StepParticle.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Called once per frame, before any particle is stepped; in this class it writes
                // nothing, so context holds only ElapsedTime.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // update particles
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // ProcessLifeTime adds the frame time and returns true while the particle is
                    // still before its target key frame; only then is it stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                        continue;
                    }
                    // The particle has reached its target key frame: NextKeyFrame either retargets
                    // it or reports that it has expired.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // An expired particle is removed by moving the last live one into its
                        // slot, so order is lost but slots 0 to ParticlesCount - 1 stay packed.
                        // The moved particle has not been processed this frame, because the loop
                        // had not reached it yet.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // This frame's time was already added; subtracting it lets the retry add
                        // it back, so the new target is tested against the same age without
                        // counting the time twice.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    // i-- re-examines the same slot, which now holds either the retargeted
                    // particle or the one moved in from the end. A particle that passed several
                    // key frames in one frame walks through them here one at a time. When the last
                    // slot is removed, i becomes ParticlesCount after ++ and the loop ends.
                    i--;
                }

                // Prepare runs once per frame, before any InitParticle calls Emit with the same
                // parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // A negative ParticleLimit becomes a very large uint under this cast and is then
                // capped by Capacity. The cap keeps every write to particles[ParticlesCount] below
                // Capacity slots.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the number of seconds between particles: accumulated time
                // is spent in steps of this size. Zero or negative disables emission for every
                // context, though existing particles were still updated above.
                float emitRate = environment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        // Each context's clock advances even when it is skipped below, so Duration
                        // and the emit window are measured from the context's own start.
                        float curTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (curTime < 0)
                            continue;
                        // Duration -1 means no end; otherwise a context stops emitting once its
                        // clock passes Duration.
                        if (environment.Duration != -1 && curTime > environment.Duration)
                            continue;
                        // The window check runs only when the window is narrower than 0 to 1. Its
                        // bounds scale the context's LifeTime: with LifeTime 4,
                        // StartEmitTimePercent 0.25 and EndEmitTimePercent 0.5, particles come
                        // only while the clock is between 1 and 2 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float t1 = environment.StartEmitTimePercent * emitter.LifeTime;
                            float t2 = environment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < t1 || emitter.ElapsedTime > t2)
                                continue;
                        }
                        // EmitCount carries unspent time from earlier frames. With EmitCount
                        // 0.004, a 0.016 frame and a rate of 0.005, the total 0.020 pays for four
                        // particles with leftovers 0.015, 0.010, 0.005 and 0, giving InitParticle
                        // deltas 0.9375, 0.625, 0.3125 and 0.
                        float emitTimeInSeconds = emitter.EmitCount + timeInSeconds;
                        while (emitTimeInSeconds >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            emitTimeInSeconds -= emitRate;
                            // The new particle is built directly in the first free slot,
                            // ParticlesCount; nothing is committed until the count is raised
                            // below.
                            InitParticle(random, layer, ref emitter, origin, transform,
                                &particles[layer.ParticlesCount],
                                emitTimeInSeconds * invTimeInSeconds);
                            // Aims the fresh particle at key frame 1 and sets its deltas; the
                            // return value is ignored here because the age check that follows
                            // decides whether the particle stays.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The particle is aged by its sub-frame age. If that passes a key
                            // frame, it moves on to its next key frame as a live particle
                            // does, and it is not committed only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A rejected particle leaves ParticlesCount unchanged, so the next
                            // emission in this loop overwrites the same slot.
                            if (kept)
                            {
                                // Stepping by the sub-frame age means a particle born earlier in
                                // the frame has already moved and changed colour by the frame's
                                // end.
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the particle limit cuts the loop short, the remaining time can
                        // exceed one interval. The modulo keeps only a fraction of an interval, so
                        // the backlog does not burst out once room frees up: 0.023 with a rate of
                        // 0.005 becomes 0.003.
                        if (emitTimeInSeconds >= emitRate)
                            emitTimeInSeconds %= emitRate;
                        emitter.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before its target key frame, whose
        /// start in seconds is StartTimePercent times the particle's LifeTime. With LifeTime 2 and
        /// a target at 0.5, it returns true until the age reaches 1 second. The age grows even when
        /// the answer is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5357576* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Per-frame physics setup; this class derives nothing, so StepParticle reads no values
        /// from context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with the deltas NextKeyFrame set: colours and
        /// SizeX change linearly, the frame advances at FrameSpeed and the position moves by
        /// velocity. Acceleration stays zero here, so Direction keeps the value InitParticle gave
        /// it.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5357576* particle, float timeInSeconds)
        {
            // colors + size
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is refreshed from SizeX after every step, so it always matches the
            // current SizeX.
            particle->RenderSizeX = particle->SizeX;

            // frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // movement
            Vector2D acceleration = Vector2D.Zero;

            // Velocity is updated before position, so any acceleration already affects this step's
            // movement.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle's target from its current key frame to the next and returns false
        /// only when there is no next one and it cannot loop. Each channel chosen by the current
        /// key frame's UpdateFlags gets a per-second delta that reaches the next key frame's value
        /// plus variance exactly when the particle's age hits that key frame's start.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle5357576* particle)
        {
            // At the final key frame, looping restarts the particle's timeline from zero.
            // Otherwise the particle is expired. A particle with no lifetime expires even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Without this guard a particle with LifeTime at or below zero would be retargeted
                // forever: for non-negative StartTimePercent every key frame starts at or before
                // age 0, so ProcessLifeTime never returns true and Update's retry would not end.
                // Fewer than two key frames leaves no index 1 to aim at after the reset.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // After the reset the code below aims at key frame 1 from the particle's present
                // values, so a looped particle starts its new cycle from its current colour and
                // size rather than jumping back to key frame 0.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the key frame being left, not the one being entered, so a channel
            // animates across a segment only if the segment's starting key frame asks for it.
            ref KeyFrame2 currentKeyfrmae = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = currentKeyfrmae.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // invTimeDelta is 1 over the seconds left until the target key frame starts. With
            // ColorR 0.2, a target of 1.0 with no variance, a target start of 1.0 second and an
            // age of 0.2, it is 1.25 and DeltaColorR is 1.0 per second, so red reaches 1.0 after
            // 0.8 seconds.
            float invTimeDelta = 1 / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float percent;
            float value;

            // colors & size
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.R;
                particle->DeltaColorR = (value + keyframe.ColorVariance.R * percent - particle->ColorR) * invTimeDelta;
            }
            else
            {
                // A channel left out of the flags holds its value across the whole segment because
                // its delta is cleared.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.G;
                particle->DeltaColorG = (value + keyframe.ColorVariance.G * percent - particle->ColorG) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.B;
                particle->DeltaColorB = (value + keyframe.ColorVariance.B * percent - particle->ColorB) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                particle->DeltaSizeX =
                    (keyframe.Size.X + keyframe.SizeVariance.X * percent - particle->SizeX) * invTimeDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // frame
            percent = 1 - random.NextFloat() * 2f;
            // The frame draw is taken before the branch, so exactly one number is consumed
            // whichever path runs. With the Frame flag, FrameSpeed is set to land on the target
            // frame at the key frame's start; otherwise the emitter's base speed is rolled again.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed =
                    (keyframe.Frame + keyframe.FrameVariance * percent - particle->Frame) * invTimeDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
            }

            // Returning true tells Update to retry the slot against the new target.
            return true;
        }
    }

    /// <summary>
    /// Animates alpha, SizeX, rotation and sprite frame, and changes velocity over time with
    /// gravity scaled by the layer scale.
    /// </summary>
    public class LayerUpdater5636248 : LayerUpdater
    {
        /// <summary>
        /// Stride of one Particle5636104 record within ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle5636104);

        /// <summary>
        /// Same emission steps as LayerUpdater5357624 but for this record's channels: alpha, SizeX,
        /// rotation and frame are seeded from key frame 0 plus variance.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5636104* particle,
            float delta)
        {
            Vector2D vector, position;
            ref Emitter emitter = ref layer.Emitter;

            // life time
            float percent = 1 - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // position & emit position
            Vector2D emitterDelta = default;
            // delta 0 keeps the emit point at the context's current position and delta 1 puts it
            // at PrevPosition; values between interpolate linearly.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
            Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);
            Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);

            // Local offset from the emitter function, jittered on each axis by up to
            // PositionVariance and shifted by EmitterPosition minus origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            vector.X = random.NextFloat();
            position.X += (vector.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();
            position.Y += (vector.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part of transform is applied to the offset, so the layer's rotation
            // and scale turn the spawn pattern around the emit point.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // velocity
            percent = 1 - random.NextFloat() * 2f;
            // The randomized angle is in degrees; its transformed direction becomes the starting
            // velocity, which gravity in StepParticle then changes over time.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * percent),
                out float angleCos, out float angleSin);
            particle->Direction.X = transform.A * angleCos + transform.B * angleSin;
            particle->Direction.Y = transform.C * angleCos + transform.D * angleSin;

            // colors + size
            percent = 1 - random.NextFloat() * 2f;
            // Each channel takes its own variance draw, so alpha, SizeX, rotation and frame vary
            // independently of one another.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;
            percent = 1 - random.NextFloat() * 2f;
            // Rotate starts from key frame 0, and NextKeyFrame computes DeltaRotate toward key
            // frame 1 from this value.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * percent;
            percent = 1 - random.NextFloat() * 2f;
            // Provisional: the NextKeyFrame call that follows emission replaces FrameSpeed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// Same frame routine as LayerUpdater5357624; here the physics setup turns gravity into a
        /// per-frame value in context, which every StepParticle in both loops reads.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 33 ms becomes 0.033.
            float timeInSeconds = frameTime * .001f;
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* data = layer.ParticlesData)
            {
                Particle5636104* particles = (Particle5636104*)data;
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled once here, before both the update loop and emission, so every
                // particle stepped this frame sees the same acceleration.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // update particles
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // Particles short of their target key frame are stepped; the rest go through
                    // NextKeyFrame and the same slot is retried.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                        continue;
                    }
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Swap-with-last removal keeps the live particles packed in slots 0 to
                        // ParticlesCount - 1.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes this frame's aging so the retry does not add the frame time a
                        // second time.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    i--;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // Capacity bounds the limit so emission writes stay within Capacity slots.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emitRate = environment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        // The clock is advanced before the Duration and window checks, so they see
                        // the time at the end of this frame.
                        float curTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (curTime < 0)
                            continue;
                        if (environment.Duration != -1 && curTime > environment.Duration)
                            continue;
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float t1 = environment.StartEmitTimePercent * emitter.LifeTime;
                            float t2 = environment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < t1 || emitter.ElapsedTime > t2)
                                continue;
                        }
                        // Leftover time from EmitCount plus this frame is spent in intervals of
                        // emitRate, one particle per interval.
                        float emitTimeInSeconds = emitter.EmitCount + timeInSeconds;
                        while (emitTimeInSeconds >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            emitTimeInSeconds -= emitRate;
                            // delta is the leftover fraction of the frame: 0.008 seconds left of a
                            // 0.016 frame gives 0.5, halfway between the context's previous and
                            // current positions.
                            InitParticle(random, layer, ref emitter, origin, transform,
                                &particles[layer.ParticlesCount],
                                emitTimeInSeconds * invTimeInSeconds);
                            // Sets the new particle's deltas toward key frame 1 before its first
                            // aging.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // Ages the fresh particle by the time it has existed within this
                            // frame; if that crosses a key frame, the loop below retargets it with
                            // zero extra time until a target lies ahead or it expires.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // Only kept particles raise ParticlesCount; a rejected one leaves its
                            // slot for the next emission.
                            if (kept)
                            {
                                // Gravity and deltas act over the particle's sub-frame age, not
                                // the whole frame.
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }
                        // Trims to under one interval the backlog left when the particle limit cut
                        // the loop short.
                        if (emitTimeInSeconds >= emitRate)
                            emitTimeInSeconds %= emitRate;
                        emitter.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the age is below the target key frame's start, StartTimePercent
        /// scaled by LifeTime; the age is increased first even when the answer is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5636104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Combines the layer scale with the environment's gravity through Vector2D.Multiply into
        /// context-&gt;Gravity, once per Update rather than once per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // gravity
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Alpha, SizeX and rotation change by their deltas and the frame by FrameSpeed; then
        /// gravity changes velocity and velocity changes position, in that order. With gravity
        /// (0,100) and a step of 0.01 seconds, Direction.Y grows by 1 and the position moves by the
        /// new velocity times 0.01.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5636104* particle, float timeInSeconds)
        {
            // colors + size
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // rotate, frame
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // movement
            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets to the next key frame with deltas for alpha, SizeX, rotation and frame, chosen
        /// by the flags of the key frame being left; false means the particle has expired.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle5636104* particle)
        {
            // At the final key frame, looping restarts the particle's timeline from zero.
            // Otherwise the particle is expired. A particle with no lifetime expires even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Reading the flags before the index moves means they come from the segment's starting
            // key frame.
            ref KeyFrame2 currentKeyfrmae = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = currentKeyfrmae.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // Seconds remaining to the target's start, inverted. With LifeTime 3, a target at 0.5
            // and an age of 0.5, one second is left, so invTimeDelta is 1 and each delta equals
            // the whole change.
            float invTimeDelta = 1 / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float percent;
            float value;

            // colors & size
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.A;
                particle->DeltaColorA = (value + keyframe.ColorVariance.A * percent - particle->ColorA) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                particle->DeltaSizeX =
                    (keyframe.Size.X + keyframe.SizeVariance.X * percent - particle->SizeX) * invTimeDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // rotation
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                // Without the Rotate flag rotation holds still over the segment; with it, rotation
                // reaches the target's Rotate plus variance at the key frame's start.
                percent = 1 - random.NextFloat() * 2f;
                particle->DeltaRotate =
                    (keyframe.Rotate + keyframe.RotateVariance * percent - particle->Rotate) * invTimeDelta;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // frame
            percent = 1 - random.NextFloat() * 2f;
            // The frame draw happens on both branches, so whether Frame is flagged does not change
            // how many numbers this call consumes.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed =
                    (keyframe.Frame + keyframe.FrameVariance * percent - particle->Frame) * invTimeDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
            }

            return true;
        }
    }

    /// <summary>
    /// Animates red, blue, alpha, SizeX, rotation and sprite frame, with a starting velocity from a
    /// random angle and speed and no acceleration afterwards.
    /// </summary>
    public class LayerUpdater5718072 : LayerUpdater
    {
        /// <summary>
        /// Stride of one Particle5718024 record within ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle5718024);

        /// <summary>
        /// Seeds a fresh particle the same way as the other updaters; the colour channels drawn
        /// here are red, blue and alpha, in that order, each with its own variance draw.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5718024* particle,
            float delta)
        {
            Vector2D vector, position;
            ref Emitter emitter = ref layer.Emitter;

            // life time
            float percent = 1 - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // position & emit position
            Vector2D emitterDelta = default;
            // The emit point is the context's position moved back toward PrevPosition by delta, so
            // the particles of one frame spread along the path the context travelled.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDelta);
            Vector2D.Multiply(in emitterDelta, delta, out emitterDelta);
            Vector2D.Add(in emitterContext.Position, in emitterDelta, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            vector.X = random.NextFloat();
            position.X += (vector.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            vector.Y = random.NextFloat();
            position.Y += (vector.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2x2 transform rotates and scales the jittered offset; the emit point is added
            // only when RenderPosition is formed.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // velocity
            percent = 1 - random.NextFloat() * 2f;
            // Velocity is the transformed unit direction times a randomized speed: with Speed 100,
            // SpeedVariance 20 and a percent of -0.5, the speed is 90.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * percent),
                out float angleCos, out float angleSin);
            particle->Direction.X = transform.A * angleCos + transform.B * angleSin;
            particle->Direction.Y = transform.C * angleCos + transform.D * angleSin;
            percent = 1 - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * percent;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // colors + size
            percent = 1 - random.NextFloat() * 2f;
            // Red, blue and alpha start from key frame 0 plus their own variance; NextKeyFrame
            // then sets their deltas toward key frame 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;
            percent = 1 - random.NextFloat() * 2f;
            // Rotate starts from key frame 0 so DeltaRotate can be worked out toward key frame 1.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * percent;
            percent = 1 - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// Frame routine shared with the other updaters: update and remove live particles, then
        /// emit from each context.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * .001f;
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* data = layer.ParticlesData)
            {
                Particle5718024* particles = (Particle5718024*)data;
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Context stays with only ElapsedTime in this class, since the physics setup
                // derives nothing.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // update particles
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                        continue;
                    }
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // ParticlesCount is lowered before the copy, so particles[ParticlesCount]
                        // names the last live record.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    // The retry covers both a particle that crossed several key frames in one
                    // frame and a slot refilled from the end.
                    i--;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // The cast and Capacity cap keep emission inside the buffer's Capacity slots.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // No context emits when EmissionRate is zero or negative, though existing
                // particles were still updated above.
                float emitRate = environment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        float curTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (curTime < 0)
                            continue;
                        // Duration -1 lets a context emit without end.
                        if (environment.Duration != -1 && curTime > environment.Duration)
                            continue;
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float t1 = environment.StartEmitTimePercent * emitter.LifeTime;
                            float t2 = environment.EndEmitTimePercent * emitter.LifeTime;
                            // Window times are compared against the context's own LifeTime, not
                            // the particles'.
                            if (emitter.ElapsedTime < t1 || emitter.ElapsedTime > t2)
                                continue;
                        }
                        // EmitCount holds the fraction of an interval carried over from the
                        // previous frame.
                        float emitTimeInSeconds = emitter.EmitCount + timeInSeconds;
                        while (emitTimeInSeconds >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            emitTimeInSeconds -= emitRate;
                            InitParticle(random, layer, ref emitter, origin, transform,
                                &particles[layer.ParticlesCount],
                                emitTimeInSeconds * invTimeInSeconds);
                            // Aims the fresh particle at key frame 1 before its first aging.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The particle moves and changes by its sub-frame age, then the
                                // count commits it.
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }
                        // Keeps a limit-induced backlog below one interval so emission resumes at
                        // the normal pace.
                        if (emitTimeInSeconds >= emitRate)
                            emitTimeInSeconds %= emitRate;
                        emitter.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Age check against StartTimePercent times LifeTime of the target key frame; the age grows
        /// on every call.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5718024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Nothing is derived for this class, so context carries only ElapsedTime.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Red, blue, alpha, SizeX and rotation change linearly by their deltas, the frame by
        /// FrameSpeed, and the particle moves in a straight line since acceleration is zero.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5718024* particle, float timeInSeconds)
        {
            // colors + size
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX always matches SizeX after a step.
            particle->RenderSizeX = particle->SizeX;

            // rotate, frame
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // movement
            Vector2D acceleration = Vector2D.Zero;

            // With zero acceleration these lines leave Direction unchanged, so the speed chosen at
            // birth holds for the particle's whole life.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition plus the moved offset, so the emit point
            // itself never moves after birth.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets deltas for red, blue, alpha, SizeX, rotation and frame toward the next key frame,
        /// chosen by the flags of the key frame being left; false means the particle has expired.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle5718024* particle)
        {
            // An index at or past the last key frame means the final key frame has been passed;
            // looping restarts the timeline, otherwise the particle expires. LifeTime at or below
            // zero and fewer than two key frames also expire it, since either would leave nothing
            // ahead to aim at.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyfrmae = ref keyframes[particle->KeyFrameIndex];

            // The flags of the key frame being left decide which channels animate across the
            // segment.
            ParticlesFlags flags = currentKeyfrmae.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // With LifeTime 2, a target at 0.75 and an age of 1.0, half a second is left, so
            // invTimeDelta is 2 and each delta is twice the change per second.
            float invTimeDelta = 1 / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float percent;
            float value;

            // colors & size
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.R;
                particle->DeltaColorR = (value + keyframe.ColorVariance.R * percent - particle->ColorR) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            // Each flagged channel takes one draw, so the flags decide how many numbers this call
            // uses before the frame draw.
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.B;
                particle->DeltaColorB = (value + keyframe.ColorVariance.B * percent - particle->ColorB) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                value = keyframe.Color.A;
                particle->DeltaColorA = (value + keyframe.ColorVariance.A * percent - particle->ColorA) * invTimeDelta;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                particle->DeltaSizeX =
                    (keyframe.Size.X + keyframe.SizeVariance.X * percent - particle->SizeX) * invTimeDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // rotation
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                percent = 1 - random.NextFloat() * 2f;
                particle->DeltaRotate =
                    (keyframe.Rotate + keyframe.RotateVariance * percent - particle->Rotate) * invTimeDelta;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // frame
            percent = 1 - random.NextFloat() * 2f;
            // One frame draw is always taken; with the Frame flag, FrameSpeed lands on the target
            // frame at the key frame's start, otherwise the emitter value is rolled again.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed =
                    (keyframe.Frame + keyframe.FrameVariance * percent - particle->Frame) * invTimeDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
            }

            // True tells Update to retry the slot against the new target.
            return true;
        }
    }
}
