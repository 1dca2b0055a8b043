/*
 * Advances particle layers by one frame using three updaters that share one scheme and differ in
 * particle struct and animated fields. Each Update pins the layer's byte buffer and reads it as
 * particle structs. It then ages each live particle in turn: ProcessLifeTime adds the frame time,
 * and StepParticle integrates while the particle is still short of its target keyframe. When a
 * target is reached, NextKeyFrame retargets the particle, or, when it returns false, the particle
 * is removed by swapping in the last live one. Emission then turns each emitter context's
 * accumulated time into new particles, which pass through InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle before the live count grows.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Animates alpha, horizontal size, rotation and frame toward keyframes. Its StepParticle adds
    /// no acceleration, so a particle keeps the velocity it was given at birth.
    /// </summary>
    public class LayerUpdater5636152 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5636104, which is the stride at which Update steps through
        /// ParticlesData with a typed pointer.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5636104); }
        }

        /// <summary>
        /// Fills a fresh particle in the slot Update is about to count. delta is the fraction of
        /// this frame that has passed since the particle's birth, taken from Update's leftover
        /// emitCount times invTime. The keyframe rates are left for NextKeyFrame, which Update
        /// calls straight after this.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5636104* particle, float delta)
        {
            Vector2D vec = default, source;
            ref Emitter emitter = ref layer.Emitter;
            // Each v is 1 - 2 * draw: a draw of 0 gives 1, 0.5 gives 0, and draws near 1 give
            // nearly -1, so each Variance field spreads values to both sides of its base. Example:
            // LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25 give v 0.5 and a LifeTime of
            // 2.25.
            float v = 1.0f - (random.NextFloat() * 2.0f);

            // Lifetime
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            // Keyframes
            particle->KeyFrameIndex = 0;
            // KeyFrameIndex names the keyframe the particle is heading to, and ElapsedTime is its
            // age in seconds. Both start at 0, and NextKeyFrame normally moves the index to 1.
            particle->ElapsedTime = 0.0f;

            // Particle space
            Vector2D particleEmitPositionDelta = default;
            // Interpolates the birth point along the emitter's movement this frame: EmitPosition =
            // Position + (PrevPosition - Position) * delta. Example: Prev (0, 0), Position (10, 0)
            // and delta 0.3 give (7, 0). Particles born earlier in the frame therefore sit nearer
            // where the emitter was, and a fast emitter leaves an even trail instead of clumps.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out particleEmitPositionDelta);
            Vector2D.Multiply(in particleEmitPositionDelta, delta, out particleEmitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in particleEmitPositionDelta, out particle->EmitPosition);

            // Emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out source);

            // The shape offset from EmitterFunction gets a jitter of up to ±PositionVariance on
            // each axis, plus the emitter's offset from origin. Example: a draw of 0.75,
            // PositionVariance.X 2, EmitterPosition.X 10 and origin.X 4 add 1 + 6 = 7 to X.
            vec.X = random.NextFloat();
            source.X += ((vec.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            source.X += emitter.EmitterPosition.X - origin.X;

            vec.Y = random.NextFloat();
            source.Y += ((vec.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            source.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2x2 transform maps the local offset (x' = A·x + B·y, y' = C·x + D·y) and has no
            // translation term, because translation lives in EmitPosition. Position stays relative
            // to EmitPosition, so later emitter movement does not drag particles already emitted.
            particle->Position.X = (transform.A * source.X) + (transform.B * source.Y);
            particle->Position.Y = (transform.C * source.X) + (transform.D * source.Y);

            // StepParticle rebuilds RenderPosition the same way after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //  Direction
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Angle is in degrees with a ±AngleVariance spread. The CosSin result goes through the
            // same transform as the position, so a rotating or mirroring transform turns launch
            // directions along with the offsets.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out var x, out var y);
            particle->Direction.X = (transform.A * x) + (transform.B * y);
            particle->Direction.Y = (transform.C * x) + (transform.D * y);

            // Speed
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Direction holds velocity in units per second: the transformed direction scaled by
            // the rolled speed. A transform that scales therefore also scales launch speed.
            var speed = emitter.Speed + emitter.SpeedVariance * v;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // KeyFrames
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Starting values come from keyframe 0 plus its variance. NextKeyFrame then reads
            // these current values as the starting point when it computes rates toward keyframe 1.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Size x
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;

            // Rotate
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Rotate is rolled from keyframe 0 like the other starting values. The Rotate flag on
            // keyframe 0 decides whether NextKeyFrame then gives it a non-zero rate.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * v;

            // Frame
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Frame is a float. StepParticle advances it by FrameSpeed per second, so fractional
            // progress carries over between frames.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;

            // Frame speed
            v = 1.0f - (random.NextFloat() * 2.0f);
            // This FrameSpeed holds only until NextKeyFrame runs. Unless NextKeyFrame returns
            // early, it replaces the value with either a rate toward the next keyframe's Frame or
            // a fresh roll from the same emitter values.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // In seconds
            var time = frameTime * 0.001f;
            // frameTime is in milliseconds, and time is the same span in seconds. invTime turns a
            // leftover emission time into a fraction of this frame for InitParticle. Example:
            // frameTime 16 gives time 0.016 and invTime 62.5.
            var invTime = 1.0f / time;

            layer.ElapsedTime += time;
            // fixed pins ParticlesData so the garbage collector cannot move it while raw pointers
            // into it are in use. Its bytes are read as packed Particle5636104 structs.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle5636104* pParticlesAddress = (Particle5636104*)pParticlesData;
                // One context struct on the stack per Update, shared by every StepParticle call
                // this frame, for existing and new particles alike.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update existing particles
                var particlesCount = layer.ParticlesCount;
                // particlesCount is a local copy that shrinks as particles are removed. The loop
                // bound reads it on every pass, so slots past the new end are not visited, and
                // layer.ParticlesCount is updated only after the loop.
                for (int i = 0; i < particlesCount; i++)
                {
                    // True means the particle is still short of the start time of the keyframe it
                    // is heading to, so it simply integrates over the whole frame.
                    if (ProcessLifeTime(&pParticlesAddress[i], layer.KeyFrames, time))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[i], time);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[i]))
                        {
                            // The particle has passed its last keyframe without looping. The last
                            // live particle is copied into slot i and the count drops, which keeps
                            // live particles packed at the front but does not keep their order.
                            // Example: with 5 live particles and slot 1 ending, slot 4 moves to
                            // slot 1 and 4 remain.
                            particlesCount--;
                            pParticlesAddress[i] = pParticlesAddress[particlesCount];
                        }
                        else
                        {
                            pParticlesAddress[i].ElapsedTime -= time;
                        }
                        // Revisits slot i, which is either the particle swapped in from the end or
                        // the same particle retargeted to a later keyframe. The frame time is
                        // taken back above and applied again through ProcessLifeTime, so a particle
                        // can cross several keyframes within one frame and still ages once.
                        i--;
                    }
                }
                // Written back before emission, because the emission loop places each new particle
                // at layer.ParticlesCount and compares that count with capacity.
                layer.ParticlesCount = particlesCount;

                // Emit new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // New particles are limited by the smaller of the environment's ParticleLimit and
                // the layer's Capacity, so a high limit cannot make InitParticle write beyond
                // Capacity slots.
                var capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                ref var emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds per particle, because each emission consumes that
                // much accumulated time. A value of 0 or less skips emission for the frame, and
                // the contexts' ElapsedTime then does not advance either.
                var emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0)
                {
                    // Each emitter
                    for (int iEmitter = 0; iEmitter < layer.EmittersCount; iEmitter++)
                    {
                        ref var emitterContext = ref emitterContexts[iEmitter];
                        // The context clock advances even when nothing is emitted below, and
                        // Duration and the start and end window are measured on this clock.
                        var elapsedTime = emitterContext.ElapsedTime += time;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means emission never ends. Otherwise emission stops
                        // once the clock passes Duration, and EmitCount keeps whatever was left.
                        if (emitterEnv.Duration == -1.0f || elapsedTime <= emitterEnv.Duration)
                        {
                            // Start, End
                            if ((emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f))
                            {
                                // The window applies only when the percents are other than 0 and
                                // 1. Example: Start 0.25, End 0.75 and LifeTime 4 emit only while
                                // the clock is between 1 and 3 seconds. Outside the window
                                // EmitCount is not advanced, so no time builds up to burst out
                                // when the window opens.
                                var startEmitTimeValue = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTimeValue = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTimeValue || emitterContext.ElapsedTime > endEmitTimeValue)
                                    continue;
                            }

                            // emitCount holds seconds not yet spent on particles. Example:
                            // EmitCount 0.02, time 0.1 and rate 0.05 give 0.12, enough for two
                            // particles. After them 0.07 and then 0.02 remain, and 0.02 carries
                            // over to the next frame.
                            var emitCount = emitterContext.EmitCount + time;
                            while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                            {
                                emitCount -= emissionRate;

                                // After the subtraction, emitCount is how long ago in this frame
                                // the particle was born, in seconds. In the example that is 0.07,
                                // giving InitParticle a fraction of 0.07 / 0.1 = 0.7 toward
                                // PrevPosition.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &pParticlesAddress[layer.ParticlesCount], (emitCount * invTime));

                                // Sets the rates toward keyframe 1 from the freshly rolled values.
                                // Its result is not checked here, because the ProcessLifeTime and
                                // NextKeyFrame calls that follow decide whether the slot is kept.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]);
                                // Ages the new particle by the time since its birth. If that
                                // passes a keyframe boundary, it moves on to its next keyframe as
                                // a live particle does, and the slot is not kept only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // The birth age was already added once, so later checks pass 0 and
                                // only compare that age against each new target.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A kept particle is integrated over its age, so particles emitted
                                // at different moments in one frame start at different distances
                                // along their paths. A slot that is not kept stays uncounted, and
                                // the next emission overwrites it.
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the capacity stopped the loop early, the whole intervals left
                            // in emitCount are dropped and only the remainder is kept, so a full
                            // layer builds no backlog that would burst out once slots free up.
                            // Example: 0.17 with a rate of 0.05 becomes 0.02.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            // Stored per context, so each emitter keeps its own fractional
                            // progress between frames.
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while its age is below StartTimePercent times
        /// LifeTime for the target keyframe. Example: LifeTime 2, target StartTimePercent 0.5 and
        /// age 0.98 plus 0.016 give 0.996, so true. One more such frame gives 1.012, so false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5636104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        /// <summary>
        /// Advances one particle by timeInSeconds. It applies a linear rate to each keyframe
        /// property, then velocity, then position. RenderPosition is rebuilt from EmitPosition,
        /// which stays fixed at the birth point.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636104* particle, float timeInSeconds)
        {
            // Color.A
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            // RenderSizeX is refreshed from SizeX after each step, so it follows the animated
            // size.
            particle->RenderSizeX = particle->SizeX;

            // Rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // Frame
            particle->Frame += (timeInSeconds * particle->FrameSpeed);

            // Resultant direction

            Vector2D directionDelta = Vector2D.Zero;

            particle->Direction.X += directionDelta.X * timeInSeconds;
            particle->Direction.Y += directionDelta.Y * timeInSeconds;

            // Translate movement
            particle->Position.X += (particle->Direction.X * timeInSeconds);
            particle->Position.Y += (particle->Direction.Y * timeInSeconds);

            // Paticle emit transform
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the particle to the following keyframe and sets per-second rates so that each
        /// flagged property reaches that keyframe's value, plus a fresh variance roll, just as the
        /// age reaches the new target's start time. It returns false only when the particle is
        /// already at the last keyframe and cannot loop, and the earlier rates are then left in
        /// place.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636104* particle)
        {
            // The particle is already targeting the last keyframe. Looping restarts both age and
            // index at 0, so the following ProcessLifeTime measures against keyframe 1 again. A
            // particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, not the one being entered, so keyframe
            // N decides which properties change between N and N+1. Unflagged colour, size and
            // rotation get a rate of 0 and hold their value.
            var updateFlags = keyframe0.UpdateFlags;

            // Keyframe
            particle->KeyFrameIndex += 1;

            // The divisor is the time left until the new target's start. Example: current ColorA
            // 0.2, target Color.A 1.0 with no variance, target StartTimePercent 0.5, LifeTime 2
            // and age 0 leave 1 second, so DeltaColorA is 0.8 per second.
            var invDeltaTime = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float deltaSrc;

            ref var keyframe1 = ref keyframes[particle->KeyFrameIndex];
            float v;

            //// Color
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                deltaSrc = keyframe1.Color.A;
                particle->DeltaColorA = ((deltaSrc + (keyframe1.ColorVariance.A * v)) - particle->ColorA) * invDeltaTime;
            }
            else
                particle->DeltaColorA = 0;

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((keyframe1.Size.X + (keyframe1.SizeVariance.X * v)) - particle->SizeX) * invDeltaTime;
            }
            else
                particle->DeltaSizeX = 0;

            // Rotation
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaRotate = ((keyframe1.Rotate + (keyframe1.RotateVariance * v)) - particle->Rotate) * invDeltaTime;
            }
            else
                particle->DeltaRotate = 0;

            // Frame and FrameSpeed
            v = 1.0f - (random.NextFloat() * 2.0f);
            // v is rolled before the branch, so this step uses one draw whichever way it goes.
            // With the Frame flag, FrameSpeed becomes a rate toward the target Frame. Without it,
            // a new speed is rolled from the emitter values, as in InitParticle.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((keyframe1.Frame + (keyframe1.FrameVariance * v)) - particle->Frame) * invDeltaTime;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;

            return true;
        }
    }

    /// <summary>
    /// Same flow as LayerUpdater5636152 but for Particle5373960, which has no rotation. Alpha,
    /// horizontal size and frame follow keyframes, and gravity from the physics environment bends
    /// each particle's velocity.
    /// </summary>
    public class LayerUpdater5374136 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5373960); }
        }

        /// <summary>
        /// Uses the same birth steps as LayerUpdater5636152.InitParticle but without the Rotate
        /// roll.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5373960* particle, float delta)
        {
            Vector2D vec = default, source;
            ref Emitter emitter = ref layer.Emitter;
            float v = 1.0f - (random.NextFloat() * 2.0f);

            // Lifetime
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            // Keyframes
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Particle space
            Vector2D particleEmitPositionDelta = default;
            // Example: PrevPosition (4, 8), Position (4, 2) and delta 0.5 give EmitPosition (4,
            // 5), halfway back along this frame's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out particleEmitPositionDelta);
            Vector2D.Multiply(in particleEmitPositionDelta, delta, out particleEmitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in particleEmitPositionDelta, out particle->EmitPosition);

            // Emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out source);

            vec.X = random.NextFloat();
            source.X += ((vec.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            source.X += emitter.EmitterPosition.X - origin.X;

            vec.Y = random.NextFloat();
            source.Y += ((vec.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            source.Y += emitter.EmitterPosition.Y - origin.Y;

            // Offset and launch direction pass through the transform, but the gravity that
            // StepParticle adds does not. A rotated transform therefore turns launch directions
            // while gravity keeps the axis of the scaled environment value.
            particle->Position.X = (transform.A * source.X) + (transform.B * source.Y);
            particle->Position.Y = (transform.C * source.X) + (transform.D * source.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //  Direction
            v = 1.0f - (random.NextFloat() * 2.0f);
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out var x, out var y);
            particle->Direction.X = (transform.A * x) + (transform.B * y);
            particle->Direction.Y = (transform.C * x) + (transform.D * y);

            // Speed
            v = 1.0f - (random.NextFloat() * 2.0f);
            // The speed is rolled once per particle. Gravity then changes Direction on every step,
            // so this value is only the launch speed.
            var speed = emitter.Speed + emitter.SpeedVariance * v;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // KeyFrames
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Size x
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;

            // Frame
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;

            // Frame speed
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // In seconds
            var time = frameTime * 0.001f;
            // Example: frameTime 33 gives time 0.033 and invTime about 30.3.
            var invTime = 1.0f / time;

            layer.ElapsedTime += time;
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle5373960* pParticlesAddress = (Particle5373960*)pParticlesData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled once here into the shared context, so every StepParticle call
                // in this Update uses the same value, for old and new particles alike.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update existing particles
                var particlesCount = layer.ParticlesCount;
                for (int i = 0; i < particlesCount; i++)
                {
                    if (ProcessLifeTime(&pParticlesAddress[i], layer.KeyFrames, time))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[i], time);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[i]))
                        {
                            // Slot i is overwritten and its old contents are discarded. The moved
                            // particle's original copy stays past the new count, where it is
                            // ignored and later overwritten by emission.
                            particlesCount--;
                            pParticlesAddress[i] = pParticlesAddress[particlesCount];
                        }
                        else
                        {
                            pParticlesAddress[i].ElapsedTime -= time;
                        }
                        i--;
                    }
                }
                layer.ParticlesCount = particlesCount;

                // Emit new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Example: ParticleLimit 500 with Capacity 256 caps this layer at 256 live
                // particles.
                var capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                ref var emitterEnv = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0)
                {
                    // Each emitter
                    for (int iEmitter = 0; iEmitter < layer.EmittersCount; iEmitter++)
                    {
                        ref var emitterContext = ref emitterContexts[iEmitter];
                        var elapsedTime = emitterContext.ElapsedTime += time;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        if (emitterEnv.Duration == -1.0f || elapsedTime <= emitterEnv.Duration)
                        {
                            // Start, End
                            if ((emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f))
                            {
                                var startEmitTimeValue = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTimeValue = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTimeValue || emitterContext.ElapsedTime > endEmitTimeValue)
                                    continue;
                            }

                            // Example at a high rate: EmitCount 0, time 0.016 and rate 0.004 give
                            // four particles with leftovers 0.012, 0.008, 0.004 and 0. Their
                            // fractions toward PrevPosition are 0.75, 0.5, 0.25 and 0, and the
                            // last one is stepped over no time at all.
                            var emitCount = emitterContext.EmitCount + time;
                            while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &pParticlesAddress[layer.ParticlesCount], (emitCount * invTime));

                                // The rates toward keyframe 1 must be set before ageing, because
                                // StepParticle applies them over emitCount.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]);
                                // emitCount is both the new particle's age and the span
                                // StepParticle integrates below, so gravity has already acted on
                                // the particle by the time it is counted.
                                bool kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Drops any whole intervals that the capacity limit left unused.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because this adds to ElapsedTime before comparing, a caller that checks the same
        /// particle again must take the time back, as Update does before revisiting a retargeted
        /// slot.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5373960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Combines the layer scale with the environment's Gravity into context-&gt;Gravity once
        /// per Update, so the per-particle steps only read it.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5373960* particle, float timeInSeconds)
        {
            // Color.A
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // Frame
            particle->Frame += (timeInSeconds * particle->FrameSpeed);

            // Resultant direction

            Vector2D directionDelta = Vector2D.Zero;

            //     Gravity
            directionDelta.X += context->Gravity.X;
            directionDelta.Y += context->Gravity.Y;

            // Velocity takes the gravity first, and position then moves with the updated velocity.
            // Example: Gravity (0, 10), Direction (0, 0) and a step of 0.1 give Direction (0, 1)
            // and a position change of (0, 0.1).
            particle->Direction.X += directionDelta.X * timeInSeconds;
            particle->Direction.Y += directionDelta.Y * timeInSeconds;

            // Translate movement
            particle->Position.X += (particle->Direction.X * timeInSeconds);
            particle->Position.Y += (particle->Direction.Y * timeInSeconds);

            // Paticle emit transform
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5373960* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe0 = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = keyframe0.UpdateFlags;

            // Keyframe
            particle->KeyFrameIndex += 1;

            // Example: LifeTime 3, new target StartTimePercent 1 and age 1.5 leave 1.5 seconds, so
            // invDeltaTime is about 0.667, and a SizeX going from 2 to 5 gets DeltaSizeX 2 per
            // second.
            var invDeltaTime = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float deltaSrc;

            ref var keyframe1 = ref keyframes[particle->KeyFrameIndex];
            float v;

            //// Color
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                deltaSrc = keyframe1.Color.A;
                particle->DeltaColorA = ((deltaSrc + (keyframe1.ColorVariance.A * v)) - particle->ColorA) * invDeltaTime;
            }
            else
                particle->DeltaColorA = 0;

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((keyframe1.Size.X + (keyframe1.SizeVariance.X * v)) - particle->SizeX) * invDeltaTime;
            }
            else
                particle->DeltaSizeX = 0;

            // Frame and FrameSpeed
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Without the Frame flag, the frame keeps advancing at a newly rolled emitter speed
            // instead of stopping.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((keyframe1.Frame + (keyframe1.FrameVariance * v)) - particle->Frame) * invDeltaTime;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;

            return true;
        }
    }

    /// <summary>
    /// Animates green, blue and alpha plus horizontal size, with no frame or rotation. Instead,
    /// each particle carries its own radial and tangential acceleration, applied relative to its
    /// offset from EmitPosition.
    /// </summary>
    public class LayerUpdater1278040 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle1278024); }
        }

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1278024* particle, float delta)
        {
            Vector2D vec = default, source;
            ref Emitter emitter = ref layer.Emitter;
            float v = 1.0f - (random.NextFloat() * 2.0f);

            // Lifetime
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            // Keyframes
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Particle space
            Vector2D particleEmitPositionDelta = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out particleEmitPositionDelta);
            Vector2D.Multiply(in particleEmitPositionDelta, delta, out particleEmitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in particleEmitPositionDelta, out particle->EmitPosition);

            // Emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out source);

            vec.X = random.NextFloat();
            source.X += ((vec.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            source.X += emitter.EmitterPosition.X - origin.X;

            vec.Y = random.NextFloat();
            source.Y += ((vec.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            source.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = (transform.A * source.X) + (transform.B * source.Y);
            particle->Position.Y = (transform.C * source.X) + (transform.D * source.Y);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //  Direction
            v = 1.0f - (random.NextFloat() * 2.0f);
            // No speed roll follows, so the launch velocity's length comes from the CosSin result
            // and the transform alone.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out var x, out var y);
            particle->Direction.X = (transform.A * x) + (transform.B * y);
            particle->Direction.Y = (transform.C * x) + (transform.D * y);

            // RadialAccel, TangentialAccel
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Both accelerations are rolled once per particle and are not changed by NextKeyFrame,
            // so they stay fixed for the particle's whole life.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            // KeyFrames
            v = 1.0f - (random.NextFloat() * 2.0f);
            // Each colour channel gets its own draw, so variance can shift the balance between
            // channels as well as their overall level.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v;

            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Size x
            v = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // In seconds
            var time = frameTime * 0.001f;
            var invTime = 1.0f / time;

            layer.ElapsedTime += time;
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle1278024* pParticlesAddress = (Particle1278024*)pParticlesData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update existing particles
                var particlesCount = layer.ParticlesCount;
                for (int i = 0; i < particlesCount; i++)
                {
                    if (ProcessLifeTime(&pParticlesAddress[i], layer.KeyFrames, time))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[i], time);
                    }
                    else
                    {
                        // NextKeyFrame here changes only DeltaColorG, DeltaColorB, DeltaColorA and
                        // DeltaSizeX, so a particle's motion continues unchanged across keyframes.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[i]))
                        {
                            particlesCount--;
                            pParticlesAddress[i] = pParticlesAddress[particlesCount];
                        }
                        else
                        {
                            pParticlesAddress[i].ElapsedTime -= time;
                        }
                        i--;
                    }
                }
                layer.ParticlesCount = particlesCount;

                // Emit new particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                var capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;

                ref var emitterEnv = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0)
                {
                    // Each emitter
                    for (int iEmitter = 0; iEmitter < layer.EmittersCount; iEmitter++)
                    {
                        ref var emitterContext = ref emitterContexts[iEmitter];
                        var elapsedTime = emitterContext.ElapsedTime += time;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        if (emitterEnv.Duration == -1.0f || elapsedTime <= emitterEnv.Duration)
                        {
                            // Start, End
                            if ((emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f))
                            {
                                var startEmitTimeValue = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTimeValue = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTimeValue || emitterContext.ElapsedTime > endEmitTimeValue)
                                    continue;
                            }

                            var emitCount = emitterContext.EmitCount + time;
                            while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &pParticlesAddress[layer.ParticlesCount], (emitCount * invTime));

                                // Order matters: InitParticle rolls the starting colours,
                                // NextKeyFrame turns them into rates, and only then may
                                // ProcessLifeTime and StepParticle spend emitCount.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]);
                                bool kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticlesAddress[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticlesAddress[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticlesAddress[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle1278024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1278024* particle, float timeInSeconds)
        {
            // Color
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            // Resultant direction

            Vector2D directionDelta = Vector2D.Zero;

            //     Radial + Tangential
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // This block runs only when the offset from EmitPosition is non-zero, because a
                // zero offset has no direction to normalise. A particle born exactly at
                // EmitPosition gets no acceleration until it has moved.
                Vector2D r = default;
                Vector2D.Normalize(in particle->Position, out r);
                // t is r turned a quarter turn clockwise in a y-up frame, so r (1, 0) gives t (0,
                // -1). Positive RadialAccel pushes away from EmitPosition, and TangentialAccel
                // pushes around it.
                Vector2D t = new Vector2D(r.Y, -r.X);

                r.X *= particle->RadialAccel;
                r.Y *= particle->RadialAccel;
                t.X *= particle->TangentialAccel;
                t.Y *= particle->TangentialAccel;

                // Example: Position (3, 4) normalises to r (0.6, 0.8) and t (0.8, -0.6).
                // RadialAccel 10 and TangentialAccel 5 then give directionDelta (6 + 4, 8 - 3) =
                // (10, 5).
                directionDelta.X = r.X + t.X;
                directionDelta.Y = r.Y + t.Y;
            }

            // Apply direction delta
            particle->Direction.X += directionDelta.X * timeInSeconds;
            // Velocity changes before position, so this step's acceleration already affects this
            // step's movement.
            particle->Direction.Y += directionDelta.Y * timeInSeconds;

            // Translate movement
            particle->Position.X += (particle->Direction.X * timeInSeconds);
            particle->Position.Y += (particle->Direction.Y * timeInSeconds);

            // Paticle emit transform
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1278024* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // Each of the three colour channels and size has its own flag on the keyframe being
            // left. Random draws happen only for flagged fields, so the number of draws per
            // retarget depends on the flags.
            var updateFlags = keyframe0.UpdateFlags;

            // Keyframe
            particle->KeyFrameIndex += 1;

            // Example: right after a loop restart the age is 0, so the divisor is the whole span
            // to keyframe 1. StartTimePercent 0.25 with LifeTime 4 gives 1 second.
            var invDeltaTime = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float deltaSrc;

            ref var keyframe1 = ref keyframes[particle->KeyFrameIndex];
            float v;

            //// Color
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                deltaSrc = keyframe1.Color.G;
                particle->DeltaColorG = ((deltaSrc + (keyframe1.ColorVariance.G * v)) - particle->ColorG) * invDeltaTime;
            }
            else
                particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                deltaSrc = keyframe1.Color.B;
                particle->DeltaColorB = ((deltaSrc + (keyframe1.ColorVariance.B * v)) - particle->ColorB) * invDeltaTime;
            }
            else
                particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                deltaSrc = keyframe1.Color.A;
                particle->DeltaColorA = ((deltaSrc + (keyframe1.ColorVariance.A * v)) - particle->ColorA) * invDeltaTime;
            }
            else
                particle->DeltaColorA = 0;

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((keyframe1.Size.X + (keyframe1.SizeVariance.X * v)) - particle->SizeX) * invDeltaTime;
            }
            else
                particle->DeltaSizeX = 0;

            return true;
        }
    }

}
