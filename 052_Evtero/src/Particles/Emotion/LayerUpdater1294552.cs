/*
 * Updates a particle layer whose particles carry all four colour channels, a horizontal size,
 * radial and tangential accelerations and gravity. Each Update call first converts the frame time
 * to seconds and stores scaled gravity in a stack context. It then ages live particles, advancing
 * them through keyframes or swap-removing the expired ones. Finally each emitter context spawns
 * particles by a leftover-time countdown. A new particle goes through InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle in that order, and it joins ParticlesCount only if it survives.
 * Per-channel rates from NextKeyFrame drive the linear colour and size changes that StepParticle
 * applies.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1294552 : LayerUpdater
    {
        /// <summary>
        /// Update reads and writes ParticlesData as Particle1294408 structs, so the byte array must
        /// be sized from this value times Capacity.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1294408);
        #region Function declarations
        /// <summary>
        /// Fills a fresh slot. delta is the share of the frame since the particle was due: 0 means
        /// the emitter's current position, 1 its previous one.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294408* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // init life time
            var ratio = 1.0f - random.NextFloat() * 2.0f;
            // Each varied value uses ratio = 1 - 2 * NextFloat(). A draw of 0.75 gives -0.5, so
            // LifeTime 3 with variance 1 lives 2.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ratio;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // init emit pos
            Vector2D prevVec = default;
            // The emit point is interpolated along the emitter's movement this frame: delta 0.5
            // puts it midway between Position and PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevVec);
            Vector2D.Multiply(in prevVec, delta, out prevVec);
            Vector2D.Add(in emitterContext.Position, in prevVec, out particle->EmitPosition);

            // init pos
            Vector2D xy = default, vec;
            // The local offset is the emitter function's shape point plus jitter up to
            // PositionVariance on each axis, plus the emitter's offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vec);
            xy.X = random.NextFloat();
            vec.X += (xy.X * 2.0f - 1.0f) * emitter.PositionVariance.X;     // add pos relative to emit pos
            vec.X += (emitter.EmitterPosition.X - origin.X);                // add emitter pos relative to node origin
            xy.Y = random.NextFloat();
            vec.Y += (xy.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;     // add pos relative to emit pos
            vec.Y += (emitter.EmitterPosition.Y - origin.Y);                // add emitter pos relative to node origin
            // The offset is mapped by the transform's 2x2 matrix only. Translation is left to
            // EmitPosition, which RenderPosition adds back.
            particle->Position.X = transform.A * vec.X + transform.B * vec.Y;   // vertex position on horizontal prop to node size 
            particle->Position.Y = transform.C * vec.X + transform.D * vec.Y;   // vertex position on vertical prop to node size 
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // The angle is converted from degrees. The resulting unit vector, after the same
            // matrix, is the initial velocity; it has no separate speed factor here.
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * ratio), out var ca, out var sa);
            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;

            // init accelerations
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential accelerations are fixed per particle and are applied in
            // StepParticle relative to the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * ratio;

            // init color
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // All four channels start at keyframe 0's colour with independent variance draws.
            // Keyframe 0 must exist, or this index throws.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * ratio;

            // init size 
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Only the horizontal size is varied and tracked for this particle type.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * ratio;
        }
        /// <summary>
        /// frameTime is in milliseconds. Live particles are updated before new ones spawn, so
        /// spawned particles are aged only by their own leftover time.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // vars
            float timeStep = frameTime * 0.001f;    // time step in second
            // This is per second despite its name. InitParticle receives leftover time multiplied
            // by it, which gives a 0..1 share of the step.
            float invTimeStepMs = 1.0f / timeStep;
            // The layer's total time feeds the physics context below.
            layer.ElapsedTime += timeStep;

            // Pinning keeps ParticlesData in place for the pointer arithmetic; the particle
            // pointer must not be kept past this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1294408*)particlesData;

                // init physics ctx
                var physicsCtx = stackalloc PhysicsEnvironmentContext[1];
                physicsCtx->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled once here, and every StepParticle call this frame reads the
                // result from the context.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsCtx);

                // update life time and key frames, then remove expired particles 
                int particleIndex;
                // ParticlesCount is reread each pass because swap-removal shrinks it mid-loop.
                for (particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
                {
                    // The particle is still short of its target keyframe's start time, so it just
                    // moves by the full step.
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, timeStep))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[particleIndex], timeStep);
                    }
                    else
                    {
                        // The target keyframe was reached. A false return means the particle is
                        // removed; true means it has a new target.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            // remove expired particle
                            layer.ParticlesCount -= 1;
                            // Swap-remove copies the last live particle over this one, so order is
                            // not preserved. When this slot is the last, the copy is onto itself
                            // and the loop stops.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking the step back out lets the revisit add it again against the
                            // new boundary. After a loopback, age 0 becomes -timeStep and then
                            // returns to 0.
                            particles[particleIndex].ElapsedTime -= timeStep;
                        }

                        // Stepping back one index reprocesses this slot. That handles both the
                        // swapped-in particle and a particle that crossed more than one keyframe
                        // in one frame.
                        particleIndex--;
                    }
                }

                // init particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Capping at Capacity keeps spawns inside the particle buffer whatever
                // ParticleLimit says.
                if (particleLimit > layer.Capacity) { particleLimit = layer.Capacity; }
                ref var emitterEnvironments = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironments.EmissionRate;
                // The rate is seconds per spawn. With zero or less, the countdown below could
                // never drop, so no context emits.
                if (emissionRate > 0)
                {
                    // init particles
                    for (int emitterCtxIndex = 0; emitterCtxIndex < layer.EmittersCount; ++emitterCtxIndex)
                    {
                        // The context is taken by ref, so its time and countdown persist in the
                        // layer between frames.
                        ref var emitterCtx = ref emitterContexts[emitterCtxIndex];

                        // update time 
                        var elapsedTime = (emitterCtx.ElapsedTime += timeStep);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means emit forever. Otherwise, Duration 3 ends emission
                        // once this context's time exceeds 3 seconds.
                        if (emitterEnvironments.Duration == -1.0f || elapsedTime <= emitterEnvironments.Duration)
                        {
                            // check emit time parameters
                            if (emitterEnvironments.StartEmitTimePercent != 0.0f ||
                            emitterEnvironments.EndEmitTimePercent != 1.0f)
                            {
                                // calc emit time
                                var startEmitTime = emitterEnvironments.StartEmitTimePercent * emitterCtx.LifeTime;
                                // These are bounds as fractions of the context's LifeTime. With
                                // 0.25 and 0.75 of LifeTime 2, spawns happen only between 0.5 and
                                // 1.5 seconds. The default 0 to 1 skips this check.
                                var endEmitTime = emitterEnvironments.EndEmitTimePercent * emitterCtx.LifeTime;

                                // skip out of range emit time 
                                if (emitterCtx.ElapsedTime < startEmitTime ||
                                    emitterCtx.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // create particles
                            var elapsedTimeRemainder = emitterCtx.EmitCount + timeStep;
                            // The countdown EmitCount plus this step is spent in whole intervals.
                            // With rate 0.05, EmitCount 0.03 and step 0.033, the total is 0.063:
                            // one spawn leaves 0.013, that particle is aged 0.013 with delta about
                            // 0.39, and 0.013 carries over.
                            while (elapsedTimeRemainder >= emissionRate &&
                                layer.ParticlesCount < particleLimit)
                            {
                                // After the subtraction, the remainder is how long ago this
                                // particle was due. It serves as the particle's age and as its
                                // position along the emitter's path.
                                elapsedTimeRemainder -= emissionRate;
                                InitParticle(random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], elapsedTimeRemainder * invTimeStepMs);
                                // This moves the particle from keyframe 0 toward keyframe 1 and
                                // sets rates for the first segment.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTimeRemainder);
                                // A zero time step here only re-checks the age against the next
                                // keyframe's start after each advance.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The move by the leftover time separates particles spawned at
                                    // different moments of the frame.
                                    StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], elapsedTimeRemainder);
                                    // The slot joins the live range only now. A particle that
                                    // expired during the catch-up stays outside the count, and its
                                    // slot is reused.
                                    layer.ParticlesCount += 1;
                                }
                            }

                            // reset the countdown
                            if (elapsedTimeRemainder >= emissionRate) { elapsedTimeRemainder %= emissionRate; }
                            // The modulo just before this line only applies when the particle
                            // limit stopped spawning. It discards whole overdue intervals so they
                            // are not all emitted later.
                            emitterCtx.EmitCount = elapsedTimeRemainder;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// The age is compared against the start of the keyframe being approached. With LifeTime 4
        /// and StartTimePercent 0.25, this returns true until 1.0 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1294408* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Computes the gravity used this frame, before any particle is stepped.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            var scaleValue = scale;
            var gravity = environment.Gravity;
            // The result goes into context->Gravity, which StepParticle reads for every particle.
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }
        /// <summary>
        /// Integrates one particle over timeInSeconds. Rates change colour and size linearly,
        /// acceleration changes Direction (the velocity), and the new velocity then moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294408* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            // The render size is refreshed from SizeX on every step.
            particle->RenderSizeX = particle->SizeX;

            var paccel = Vector2D.Zero;
            Vector2D posTemp = default;
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // The radial direction is the unit offset from EmitPosition, and the tangential
                // direction is (y, -x), a quarter turn from it. A zero offset has no direction, so
                // both accelerations are skipped there.
                Vector2D.Normalize(in particle->Position, out posTemp);
                var rv = new Vector2D(posTemp.Y, -posTemp.X);
                posTemp.X *= particle->RadialAccel;
                posTemp.Y *= particle->RadialAccel;
                rv.X *= particle->TangentialAccel;
                rv.Y *= particle->TangentialAccel;
                paccel.X = posTemp.X + rv.X;
                paccel.Y = posTemp.Y + rv.Y;
            }
            // Gravity is added whether or not the radial and tangential terms applied, so a
            // particle at its emit point still falls.
            paccel.X += context->Gravity.X;
            paccel.Y += context->Gravity.Y;
            // Velocity is updated before position, so this step's acceleration already affects
            // this step's move.
            particle->Direction.X += paccel.X * timeInSeconds;
            particle->Direction.Y += paccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is always recomputed from EmitPosition plus the integrated offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Picks the next target keyframe and sets rates so each channel flagged on the keyframe
        /// being left reaches the target value, with new variance, at the target's start. For
        /// example, ColorR 0.2 heading to 0.8, with target start 0.5 of LifeTime 2 and age 0.4,
        /// gives a rate of 0.6 / 0.6 = 1.0 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294408* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // On the last key frame, a looping particle restarts at frame 0 with its age
                // reset. A non-looping one reports that it has expired. A particle with no
                // lifetime expires even with Loopback.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                // The restart keeps the current colour and size, so keyframe 0's values are not
                // applied again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var sk = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left and decide which channels move in this
            // segment.
            var updateFlags = sk.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var ek = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time left until the target keyframe starts.
            var invTimeStepMs = 1.0f / (ek.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorR = ek.Color.R;
                particle->DeltaColorR = ((colorR + ek.ColorVariance.R * ratio) - particle->ColorR) * invTimeStepMs;
            }
            else
            {
                // An unflagged channel gets a zero rate and holds its value. It also makes no
                // random draw, so the flags change how many values the generator supplies.
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorG = ek.Color.G;
                particle->DeltaColorG = ((colorG + ek.ColorVariance.G * ratio) - particle->ColorG) * invTimeStepMs;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorB = ek.Color.B;
                particle->DeltaColorB = ((colorB + ek.ColorVariance.B * ratio) - particle->ColorB) * invTimeStepMs;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorA = ek.Color.A;
                particle->DeltaColorA = ((colorA + ek.ColorVariance.A * ratio) - particle->ColorA) * invTimeStepMs;
            }
            else
            {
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

            // True means the particle has a new target and stays alive.
            return true;
        }
        #endregion
    }
}
