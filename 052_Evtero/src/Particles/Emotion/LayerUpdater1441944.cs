/*
 * Updates a particle layer whose particles carry alpha, a horizontal size and a rotation, and move
 * under gravity alone. Update ages live particles, advancing or swap-removing those past their
 * keyframe, then spawns new particles per emitter context by spending accumulated time in
 * EmissionRate intervals. A spawned particle is filled by InitParticle, given rates by
 * NextKeyFrame, aged and moved by its leftover time, and counted only if a keyframe remains.
 * Gravity is scaled once per frame into a stack context that every StepParticle call reads.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1441944 : LayerUpdater
    {
        /// <summary>
        /// The byte buffer is treated as Particle1441800 structs and is filled up to Capacity, so
        /// it must hold Capacity times this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1441800);
        #region Function declarations
        /// <summary>
        /// delta in 0..1 places the particle between the emitter's current position (0) and its
        /// previous one (1), according to how early in the frame it was due.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441800* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // init life time
            var ratio = 1.0f - random.NextFloat() * 2.0f;
            // Each random spread is base + variance * (1 - 2 * NextFloat()). A draw of 0.5 gives
            // exactly the base value.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ratio;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // init emit pos
            Vector2D prevVec = default;
            // Interpolating along the emitter's move spreads one frame's spawns along its path;
            // delta 0.1 sits just behind the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevVec);
            Vector2D.Multiply(in prevVec, delta, out prevVec);
            Vector2D.Add(in emitterContext.Position, in prevVec, out particle->EmitPosition);

            // init pos
            Vector2D xy = default, vec;
            // The offset from the emit point combines the emitter function's point, per-axis
            // jitter within PositionVariance, and the emitter's offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vec);
            xy.X = random.NextFloat();
            vec.X += (xy.X * 2.0f - 1.0f) * emitter.PositionVariance.X;     // add pos relative to emit pos
            vec.X += (emitter.EmitterPosition.X - origin.X);                // add emitter pos relative to node origin
            xy.Y = random.NextFloat();
            vec.Y += (xy.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;     // add pos relative to emit pos
            vec.Y += (emitter.EmitterPosition.Y - origin.Y);                // add emitter pos relative to node origin
            // Only the transform's 2x2 part is used, so the node's scaling and rotation shape the
            // offset while EmitPosition supplies the placement.
            particle->Position.X = transform.A * vec.X + transform.B * vec.Y;   // vertex position on horizontal prop to node size 
            particle->Position.Y = transform.C * vec.X + transform.D * vec.Y;   // vertex position on vertical prop to node size 
            // StepParticle rebuilds this sum after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Angles are in degrees. The mapped unit vector is the start velocity, and this type
            // has no radial or tangential acceleration to bend it.
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * ratio), out var ca, out var sa);
            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;

            // init color
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Alpha and size start from keyframe 0, so KeyFrames needs at least one entry.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * ratio;

            // init size 
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * ratio;

            // init rotate 
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Rotate starts from keyframe 0 with its own variance and then changes at the
            // DeltaRotate rate that NextKeyFrame sets.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * ratio;
        }
        /// <summary>
        /// frameTime arrives in milliseconds. Live particles are stepped before spawning, so spawns
        /// are aged only by the part of the frame after they were due.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // vars
            float timeStep = frameTime * 0.001f;    // time step in second
            // This is inverse seconds. Multiplied by a leftover time, it gives InitParticle its
            // 0..1 share of the step.
            float invTimeStepMs = 1.0f / timeStep;
            layer.ElapsedTime += timeStep;

            // The pinned array backs the particle pointer only within this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1441800*)particlesData;

                // init physics ctx
                var physicsCtx = stackalloc PhysicsEnvironmentContext[1];
                physicsCtx->ElapsedTime = layer.ElapsedTime;
                // Scales gravity once so every particle this frame uses the same value.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsCtx);

                // update life time and key frames, then remove expired particles 
                int particleIndex;
                // The bound is reread because removals lower ParticlesCount during the loop.
                for (particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
                {
                    // While the particle is short of the next keyframe's start, it is only moved
                    // by the full step.
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, timeStep))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[particleIndex], timeStep);
                    }
                    else
                    {
                        // The boundary was reached. Either the particle moves on to a new target
                        // keyframe or it is removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            // remove expired particle
                            layer.ParticlesCount -= 1;
                            // The last live particle is copied into this slot, so order changes.
                            // If this slot is the last, it is copied onto itself and the loop
                            // ends.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The step is removed again, and the revisit re-adds it against the
                            // new target. After a loopback reset the age goes to -timeStep and
                            // then back to 0.
                            particles[particleIndex].ElapsedTime -= timeStep;
                        }

                        // This slot is processed again, covering both the swapped-in particle and
                        // a particle crossing several keyframes in one frame.
                        particleIndex--;
                    }
                }

                // init particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // New particles can use at most Capacity slots, whatever the environment's limit.
                if (particleLimit > layer.Capacity) { particleLimit = layer.Capacity; }
                ref var emitterEnvironments = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironments.EmissionRate;
                // Emission needs a positive interval in seconds; otherwise the spending loop would
                // never end.
                if (emissionRate > 0)
                {
                    // init particles
                    for (int emitterCtxIndex = 0; emitterCtxIndex < layer.EmittersCount; ++emitterCtxIndex)
                    {
                        // The context is updated by ref so its time and countdown carry over to
                        // the next frame.
                        ref var emitterCtx = ref emitterContexts[emitterCtxIndex];

                        // update time 
                        var elapsedTime = (emitterCtx.ElapsedTime += timeStep);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // With Duration -1 the context emits indefinitely; otherwise it stops
                        // after its elapsed time passes Duration.
                        if (emitterEnvironments.Duration == -1.0f || elapsedTime <= emitterEnvironments.Duration)
                        {
                            // check emit time parameters
                            if (emitterEnvironments.StartEmitTimePercent != 0.0f ||
                            emitterEnvironments.EndEmitTimePercent != 1.0f)
                            {
                                // calc emit time
                                var startEmitTime = emitterEnvironments.StartEmitTimePercent * emitterCtx.LifeTime;
                                // With StartEmitTimePercent 0.1, EndEmitTimePercent 0.9 and
                                // LifeTime 10, spawning happens only between 1 and 9 seconds.
                                // Outside that window the countdown is left as it was.
                                var endEmitTime = emitterEnvironments.EndEmitTimePercent * emitterCtx.LifeTime;

                                // skip out of range emit time 
                                if (emitterCtx.ElapsedTime < startEmitTime ||
                                    emitterCtx.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // create particles
                            var elapsedTimeRemainder = emitterCtx.EmitCount + timeStep;
                            // Each pass spends one interval. With rate 0.02, EmitCount 0.015 and
                            // step 0.016, the total is 0.031, so one particle spawns with 0.011
                            // left; it is aged 0.011 with delta about 0.69, and 0.011 carries
                            // over.
                            while (elapsedTimeRemainder >= emissionRate &&
                                layer.ParticlesCount < particleLimit)
                            {
                                // The remainder after subtraction is this particle's time since it
                                // was due.
                                elapsedTimeRemainder -= emissionRate;
                                InitParticle(random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], elapsedTimeRemainder * invTimeStepMs);
                                // This sets the first segment's rates toward keyframe 1.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTimeRemainder);
                                // After each advance, a zero-time check only compares the age with
                                // the new target's start.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The particle is moved by the time it has existed within this
                                    // frame.
                                    StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], elapsedTimeRemainder);
                                    // The slot becomes live only here. An expired newborn is left
                                    // outside the count and overwritten by the next spawn.
                                    layer.ParticlesCount += 1;
                                }
                            }

                            // reset the countdown
                            if (elapsedTimeRemainder >= emissionRate) { elapsedTimeRemainder %= emissionRate; }
                            // When the limit cut spawning short, the modulo before this line drops
                            // whole backlog intervals. For example, 0.065 left at rate 0.02 keeps
                            // 0.005.
                            emitterCtx.EmitCount = elapsedTimeRemainder;
                        }
                    }
                }

            }
        }

        protected unsafe bool ProcessLifeTime(Particle1441800* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // True while the age is below the target keyframe's start. With LifeTime 1.5 and
            // StartTimePercent 1.0, that holds until 1.5 seconds.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            var scaleValue = scale;
            var gravity = environment.Gravity;
            // The scaled gravity is written into the frame's context for StepParticle.
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }
        /// <summary>
        /// Moves one particle by timeInSeconds. Alpha, size and rotation change linearly, and
        /// gravity is the only acceleration.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441800* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // The render size is refreshed from SizeX on each step.
            particle->RenderSizeX = particle->SizeX;

            var paccel = Vector2D.Zero;
            // Gravity is added to a zero vector, so no other force acts on this particle type.
            paccel.X += context->Gravity.X;
            paccel.Y += context->Gravity.Y;
            // Velocity is updated before position, so gravity already acts on this step's move.
            particle->Direction.X += paccel.X * timeInSeconds;
            particle->Direction.Y += paccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // The drawn position is the emit point plus the integrated offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Points the particle at the next keyframe and sets per-second rates so alpha, size and
        /// rotation, when flagged on the keyframe being left, reach the target value plus variance
        /// at the target's start. For example, Rotate 0 heading to 90, with target start 0.5 of
        /// LifeTime 2 and age 0.1, gives 90 / 0.9 = 100 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441800* particle)
        {
            // On the last key frame, a looping particle restarts at frame 0 with its age reset. A
            // non-looping one expires. A particle with no lifetime expires even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                // Restarting keeps the current alpha, size and rotation, so the new rates start
                // from those values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var sk = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left decides, through its flags, which values change in this
            // segment.
            var updateFlags = sk.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var ek = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time remaining until the target keyframe starts.
            var invTimeStepMs = 1.0f / (ek.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorA = ek.Color.A;
                particle->DeltaColorA = ((colorA + ek.ColorVariance.A * ratio) - particle->ColorA) * invTimeStepMs;
            }
            else
            {
                // An unflagged value holds steady with a zero rate and takes no random draw, so
                // the flags change how many values the generator supplies.
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((ek.Size.X + ek.SizeVariance.X * ratio) - particle->SizeX) * invTimeStepMs;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((ek.Rotate + ek.RotateVariance * ratio) - particle->Rotate) * invTimeStepMs;
            }
            else
            {
                particle->DeltaRotate = 0;
            }


            // True means the particle has a new target and stays live.
            return true;
        }
        #endregion
    }
}
