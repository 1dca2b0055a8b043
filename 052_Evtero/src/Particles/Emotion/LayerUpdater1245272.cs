/*
 * Advances one particle layer per frame whose particles carry blue and alpha colour, a horizontal
 * size, and radial and tangential accelerations. Update first ages each live particle, moves it on
 * to its next keyframe or removes it, and then lets every emitter context spawn new particles into
 * the slots after ParticlesCount. InitParticle fills a new particle. NextKeyFrame sets per-second
 * rates that carry each flagged channel to the next keyframe's value. ProcessLifeTime tells
 * whether the particle is still short of that keyframe's start time, and StepParticle applies the
 * rates and moves the particle. Particles live as raw structs inside the layer's ParticlesData
 * byte array and are read through a pinned pointer.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1245272 : LayerUpdater
    {
        /// <summary>
        /// Update steps through ParticlesData in units of this size and writes at most Capacity
        /// particles, so the buffer needs at least Capacity times this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1245256);
        #region Function declarations
        /// <summary>
        /// delta is the fraction of the frame step that has passed since this particle was due. A
        /// delta of 0 places it at the emitter's current position and a delta of 1 at its previous
        /// one.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1245256* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // init life time
            var ratio = 1.0f - random.NextFloat() * 2.0f;
            // ratio = 1 - 2 * NextFloat(), so a draw of 0.25 gives 0.5, and LifeTime 2 with
            // LifeTimeVariance 0.4 then lives 2.2 seconds. Every varied value below is spread the
            // same way around its base.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ratio;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // init emit pos
            Vector2D prevVec = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.25 the
            // particle starts a quarter of the way back toward PrevPosition, so particles spawned
            // in one fast frame spread along the emitter's path instead of stacking on one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevVec);
            Vector2D.Multiply(in prevVec, delta, out prevVec);
            Vector2D.Add(in emitterContext.Position, in prevVec, out particle->EmitPosition);

            // init pos
            Vector2D xy = default, vec;
            // Position is an offset from EmitPosition made of three parts: the emitter function's
            // offset, a uniform jitter within plus or minus PositionVariance, and the emitter's
            // offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vec);
            xy.X = random.NextFloat();
            vec.X += (xy.X * 2.0f - 1.0f) * emitter.PositionVariance.X;     // add pos relative to emit pos
            vec.X += (emitter.EmitterPosition.X - origin.X);                // add emitter pos relative to node origin
            xy.Y = random.NextFloat();
            vec.Y += (xy.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;     // add pos relative to emit pos
            vec.Y += (emitter.EmitterPosition.Y - origin.Y);                // add emitter pos relative to node origin
            // Only the 2x2 part of transform is applied here (X' = A*x + B*y, Y' = C*x + D*y). No
            // translation term is added, so the particle's world placement comes from
            // EmitPosition.
            particle->Position.X = transform.A * vec.X + transform.B * vec.Y;   // vertex position on horizontal prop to node size 
            particle->Position.Y = transform.C * vec.X + transform.D * vec.Y;   // vertex position on vertical prop to node size 
            // StepParticle recomputes this same sum after every move, so the two must stay in step
            // if either is changed.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // The angle goes through ToRadians, so Angle and AngleVariance are in degrees. The
            // unit vector from CosSin, mapped by the same matrix, is the starting velocity that
            // StepParticle integrates.
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * ratio), out var ca, out var sa);
            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;

            // init accelerations
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Both accelerations are drawn once and stay fixed for the particle's life.
            // StepParticle applies them along the particle's offset and across it.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * ratio;

            // init color
            ratio = 1.0f - random.NextFloat() * 2.0f;
            // Starting colour and size are taken from keyframe 0 only, so an empty KeyFrames array
            // throws here. Later keyframes are reached through the rates that NextKeyFrame
            // computes.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * ratio;
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * ratio;

            // init size 
            ratio = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * ratio;
        }
        /// <summary>
        /// frameTime is in milliseconds. Existing particles are processed before new ones are
        /// emitted, so a particle spawned this frame is aged only by its own leftover time and not
        /// by the full step.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // vars
            float timeStep = frameTime * 0.001f;    // time step in second
            // This value is per second, not per millisecond. Multiplying a leftover time by it
            // gives the fraction InitParticle uses to place a particle between PrevPosition and
            // Position.
            float invTimeStepMs = 1.0f / timeStep;
            layer.ElapsedTime += timeStep;

            // fixed pins the byte array so the particle pointer stays valid while the collector
            // runs. The pointer is only valid inside this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1245256*)particlesData;

                // init physics ctx
                var physicsCtx = stackalloc PhysicsEnvironmentContext[1];
                // One context is built on the stack for each Update call and is passed to every
                // StepParticle call in this frame.
                physicsCtx->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsCtx);

                // update life time and key frames, then remove expired particles 
                int particleIndex;
                // The loop bound rereads ParticlesCount on each pass, because removals shrink it.
                for (particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
                {
                    // True means the particle has not yet reached its target keyframe's start, so
                    // it is only moved.
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, timeStep))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[particleIndex], timeStep);
                    }
                    else
                    {
                        // The particle has crossed a keyframe boundary, so it either advances to
                        // the next keyframe or is removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            // remove expired particle
                            layer.ParticlesCount -= 1;
                            // This is a swap-remove: the last live particle is copied into this
                            // slot, so particle order is not kept. If this is already the last
                            // slot, it copies onto itself and the loop then ends.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the frame's aging, so the retry adds timeStep again
                            // against the new boundary. After a loopback, ElapsedTime was reset to
                            // 0, so it becomes -timeStep here and the retry brings it back to 0.
                            particles[particleIndex].ElapsedTime -= timeStep;
                        }

                        // The same index is visited again. It now holds either the swapped-in
                        // particle, which has not been processed yet, or the same particle with
                        // its new target. A particle can pass several keyframes in one long frame
                        // this way.
                        particleIndex--;
                    }
                }

                // init particles
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The limit is clamped to Capacity, so spawns never write past the slots the
                // buffer holds.
                if (particleLimit > layer.Capacity) { particleLimit = layer.Capacity; }
                ref var emitterEnvironments = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironments.EmissionRate;
                // EmissionRate is the interval in seconds between spawns of one context. A zero or
                // negative interval would never drain the countdown loop below, so emission is
                // skipped entirely.
                if (emissionRate > 0)
                {
                    // init particles
                    for (int emitterCtxIndex = 0; emitterCtxIndex < layer.EmittersCount; ++emitterCtxIndex)
                    {
                        // The context is taken by ref, so changes to ElapsedTime and EmitCount
                        // land in the stored context rather than in a copy.
                        ref var emitterCtx = ref emitterContexts[emitterCtxIndex];

                        // update time 
                        var elapsedTime = (emitterCtx.ElapsedTime += timeStep);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 emits without end. Otherwise emission stops once the
                        // context's own elapsed time passes Duration.
                        if (emitterEnvironments.Duration == -1.0f || elapsedTime <= emitterEnvironments.Duration)
                        {
                            // check emit time parameters
                            if (emitterEnvironments.StartEmitTimePercent != 0.0f ||
                            emitterEnvironments.EndEmitTimePercent != 1.0f)
                            {
                                // calc emit time
                                var startEmitTime = emitterEnvironments.StartEmitTimePercent * emitterCtx.LifeTime;
                                // The window is a fraction of the context's LifeTime.
                                // StartEmitTimePercent 0.2 and EndEmitTimePercent 0.5 with
                                // LifeTime 4 emit only between 0.8 and 2.0 seconds. A context
                                // outside the window leaves EmitCount unchanged.
                                var endEmitTime = emitterEnvironments.EndEmitTimePercent * emitterCtx.LifeTime;

                                // skip out of range emit time 
                                if (emitterCtx.ElapsedTime < startEmitTime ||
                                    emitterCtx.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // create particles
                            var elapsedTimeRemainder = emitterCtx.EmitCount + timeStep;
                            // EmitCount carries leftover seconds between frames. With EmissionRate
                            // 0.01, EmitCount 0.004 and timeStep 0.016 the total is 0.020. The
                            // first spawn leaves 0.010 (delta 0.625, aged 0.010), the second
                            // leaves 0 (delta 0, aged 0), and EmitCount becomes 0.
                            while (elapsedTimeRemainder >= emissionRate &&
                                layer.ParticlesCount < particleLimit)
                            {
                                // Subtracting first makes the remainder the time since this
                                // particle was due. That time is its age and, scaled by the step,
                                // its place along the emitter's path.
                                elapsedTimeRemainder -= emissionRate;
                                InitParticle(random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], elapsedTimeRemainder * invTimeStepMs);
                                // This moves the fresh particle from keyframe 0 toward keyframe 1
                                // and sets its rates for that segment.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTimeRemainder);
                                // ProcessLifeTime with 0 only compares the age against the new
                                // keyframe's start; it does not age the particle again.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Moving the particle by its leftover time means particles
                                    // spawned earlier in the frame have already travelled further.
                                    StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], elapsedTimeRemainder);
                                    // The slot is counted only at this point. A particle that
                                    // NextKeyFrame ended stays outside ParticlesCount, and the
                                    // next spawn writes over it.
                                    layer.ParticlesCount += 1;
                                }
                            }

                            // reset the countdown
                            if (elapsedTimeRemainder >= emissionRate) { elapsedTimeRemainder %= emissionRate; }
                            // The modulo just before this line matters only when the limit stopped
                            // the loop. It drops whole intervals so a backlog does not burst out
                            // once slots free up; for example, rate 0.01 with 0.035 left keeps
                            // 0.005.
                            emitterCtx.EmitCount = elapsedTimeRemainder;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached. With LifeTime 2 and StartTimePercent
        /// 0.5, this returns true until the age reaches 1.0 seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1245256* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// Advances a particle by timeInSeconds. Colour and size change linearly at the rates
        /// NextKeyFrame set. Direction acts as velocity and is updated before Position, so the move
        /// uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1245256* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            // RenderSizeX is copied on every step, so it follows SizeX only through this method.
            particle->RenderSizeX = particle->SizeX;

            var paccel = Vector2D.Zero;
            Vector2D posTemp = default;

            /* accumulate velocity accelerations */
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along the offset from EmitPosition, and tangential
                // acceleration along (y, -x), a quarter turn from it. At the exact emit point
                // there is no direction, so both are skipped and the particle keeps its current
                // velocity.
                Vector2D.Normalize(in particle->Position, out posTemp);
                var rv = new Vector2D(posTemp.Y, -posTemp.X);
                posTemp.X *= particle->RadialAccel;
                posTemp.Y *= particle->RadialAccel;
                rv.X *= particle->TangentialAccel;
                rv.Y *= particle->TangentialAccel;
                paccel.X = posTemp.X + rv.X;
                paccel.Y = posTemp.Y + rv.Y;
            }
            particle->Direction.X += paccel.X * timeInSeconds;
            particle->Direction.Y += paccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Sets rates so that each channel flagged on the keyframe being left reaches the target
        /// keyframe's value plus a fresh variance draw exactly at the target's start time. For
        /// example, ColorA 1.0 heading to 0.0, with LifeTime 2, StartTimePercent 0.5 and age 0.2,
        /// gives 1/(1.0 - 0.2) = 1.25 and DeltaColorA of -1.25 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1245256* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // On the last key frame, a looping particle restarts at frame 0 with its age
                // reset. A non-looping one expires. A particle with no lifetime expires even with
                // Loopback.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                // Looping resets the timing but keeps the current colour and size, so the new
                // rates lead from those values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var sk = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels change during this
            // segment.
            var updateFlags = sk.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var ek = ref keyframes[particle->KeyFrameIndex];
            var invTimeStepMs = 1.0f / (ek.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var ratio = 1.0f - random.NextFloat() * 2.0f;
                var colorB = ek.Color.B;
                particle->DeltaColorB = ((colorB + ek.ColorVariance.B * ratio) - particle->ColorB) * invTimeStepMs;
            }
            else
            {
                // A cleared flag holds the channel at its current value. No random draw is made,
                // so the set flags change how many numbers the shared generator uses.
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

            return true;
        }
        #endregion
    }
}
