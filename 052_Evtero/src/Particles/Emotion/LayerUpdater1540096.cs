/*
 * Advances one particle layer per frame for a particle type whose keyframed values are green, blue
 * and alpha colour, one size and a rotation. Update first ages every live particle and retargets
 * or removes those that reached their keyframe, then lets each emitter context spawn new particles
 * into the free tail of the layer's byte buffer. InitParticle seeds a particle from the emitter
 * and keyframe 0, NextKeyFrame draws targets on the next keyframe and turns them into per-second
 * deltas, ProcessLifeTime tells whether the current span is still running, and StepParticle
 * applies the deltas. Nothing here changes Position after InitParticle, so these particles stay
 * where they were emitted. All random values come from the one XorshiftRandom passed in, drawn in
 * a fixed order.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{

    public unsafe class LayerUpdater1540096 : LayerUpdater
    {
        public override int ParticleSize
        {
            // Update reinterprets ParticlesData as an array of this struct, so this byte size is
            // the stride between particles in that buffer.
            get { return sizeof(Particle1540096); }
        }

        /// <summary>
        /// Fills a fresh particle at the slot the caller passes. delta is the share of this frame
        /// that has passed since the particle's spawn moment, used to place it between the
        /// context's previous and current position. The per-second deltas are not set here; the
        /// caller's NextKeyFrame call fills them right after.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1540096* particle, float delta)
        {

                ref Emitter emitter = ref layer.Emitter;

                // 1 - 2x turns a draw x between 0 and 1 into an offset between 1 and -1, so each
                // base value moves by up to its variance either way.
                var rv = (1.0f - random.NextFloat() * 2);

                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rv;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
                
                Vector2D v = default;
                // EmitPosition = Position + (PrevPosition - Position) * delta, a linear blend back
                // along the emitter's path. E.g. delta 0.75 puts the particle three quarters of
                // the way from the current position back to the previous one, so particles spawned
                // in one frame spread along the motion instead of stacking.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
                Vector2D.Multiply(in v, delta, out v);
                
                Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);

                // pos starts as the emitter shape's local offset; uniform jitter and the emitter's
                // offset from origin are added to it before the transform.
                layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

                v.X = random.NextFloat();
                pos.X += (v.X * 2 - 1) * emitter.PositionVariance.X;
                pos.X += emitter.EmitterPosition.X - origin.X;

                v.Y = random.NextFloat();
                pos.Y += (v.Y * 2 - 1) * emitter.PositionVariance.Y;
                pos.Y += emitter.EmitterPosition.Y - origin.Y;

                // Only the 2x2 part of transform is applied, so Position is a rotated and scaled
                // offset from EmitPosition with no translation; EmitPosition itself is not
                // transformed.
                particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
                particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                // Starting values come from keyframe 0; NextKeyFrame later draws the target on
                // keyframe 1 and derives each rate from the value set here.
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
                
                rv = (1.0f - random.NextFloat() * 2);
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rv;
            
        }
        
        /// <summary>
        /// frameTime is in milliseconds and dt in seconds. Live particles are handled before
        /// emission, so particles spawned in this call are not in the first loop and get only their
        /// own catch-up step.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float dt = frameTime * 0.001f;
            // Converts leftover seconds into the frame share passed to InitParticle as delta.
            float odt = 1.0f / dt;

            layer.ElapsedTime += dt;

            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle1540096*)data;

                // One context on the stack, shared by every particle stepped in this call, spawned
                // ones included.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still inside its current keyframe span after
                    // adding dt; it is then stepped by the full dt.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, dt))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], dt);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last live particle fills slot i and the count
                            // shrinks, so order is not kept. The i-- below revisits slot i, which
                            // now holds a particle not yet aged this frame; when i was the last
                            // slot the self-copy changes nothing and the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added dt and will add it again after i--, so
                            // this keeps the net elapsed time unchanged while it is compared
                            // against the new keyframe; a frame that crosses several keyframes
                            // moves through each in turn.
                            particles[i].ElapsedTime -= dt;
                        }

                        i--;
                    }
                }
                
                // Called once, ahead of every Emit call made during this Update.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // Spawning stops at the smaller of the configured limit and the buffer capacity,
                // so writes at particles + ParticlesCount stay inside ParticlesData.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;

                // Used as seconds between spawns, not spawns per second: timeToEmit drops by it
                // once per particle. Zero or negative turns emission off for every context.
                float emissionRateReversed = emitterEnv.EmissionRate;

                if (emissionRateReversed > 0)
                {

                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref var emitterContext = ref emitterContexts[j];

                        float elapsedTime = emitterContext.ElapsedTime += dt;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // Duration -1 lets the context emit for as long as it lives; otherwise it
                        // stops once its elapsed time passes Duration.
                        if (emitterEnv.Duration != -1 && elapsedTime > emitterEnv.Duration)
                        {
                            continue;
                        }

                        // The window is a fraction of the context's LifeTime and is skipped for
                        // the default 0 to 1 range. E.g. 0.25 to 0.5 of a 4 s lifetime emits only
                        // between 1 s and 2 s.
                        if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries unspent time between frames; frames skipped above
                        // return before this line, so they add nothing to it.
                        float timeToEmit = emitterContext.EmitCount + dt;

                        // E.g. interval 0.004 s, dt 0.016 s and 0.002 s carried: 0.018 s gives
                        // four spawns with 0.014, 0.010, 0.006 and 0.002 s left, hence deltas
                        // 0.875, 0.625, 0.375 and 0.125.
                        while (timeToEmit >= emissionRateReversed && layer.ParticlesCount < particleLimit)
                        {
                            timeToEmit -= emissionRateReversed;

                            // After the subtraction, timeToEmit is how long ago in this frame the
                            // particle was born, so larger values land nearer PrevPosition.
                            this.InitParticle(random, layer, ref emitterContext, in origin,
                                in transform, particles + layer.ParticlesCount, timeToEmit * odt);

                            // Sets the first targets and deltas; with two or more keyframes this
                            // moves KeyFrameIndex to 1.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeToEmit);
                            // A zero time step re-checks the same elapsed time against the new
                            // keyframe without aging the particle again.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext,
                                    particles + layer.ParticlesCount, timeToEmit);
                                // Only a kept particle is counted; otherwise the next spawn writes
                                // over the same slot.
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit ended the loop; the modulo keeps
                        // less than one interval, e.g. 0.011 s with a 0.004 s interval becomes
                        // 0.003 s, so a full layer does not store a burst for later.
                        if (timeToEmit >= emissionRateReversed)
                        {
                            timeToEmit %= emissionRateReversed;
                        }

                        emitterContext.EmitCount = timeToEmit;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is heading to; its span ends
        /// StartTimePercent times LifeTime seconds after the cycle start. Returns false once that
        /// point is reached or passed.
        /// </summary>
        protected bool ProcessLifeTime(Particle1540096* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Advances each keyframed value by its per-second delta. Neither physicsEnvironment nor
        /// context is read, so only colour, size and rotation change.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle1540096* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Starts the span toward the next keyframe, or returns false when the particle should die.
        /// At the last keyframe it dies unless Loopback is set, there are at least two keyframes
        /// and LifeTime is positive; looping restarts at keyframe 0 with ElapsedTime 0.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1540096* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // Which values change during a span is set by the flags of the keyframe the span
            // starts from; the target values come from the next one.
            ParticlesFlags flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

            // yearn is one over the seconds left until the next keyframe, so (end - current) *
            // yearn reaches end just as that keyframe arrives. E.g. next at 0.5 of a 2 s life with
            // 0.2 s elapsed: 0.8 s left, yearn 1.25, and ColorA going from 1 to 0 gets -1.25 per
            // second.
            float yearn = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random1;
            float end;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.G + next.ColorVariance.G * random1;
                particle->DeltaColorG = (end - particle->ColorG) * yearn;
            }
            else
            {
                // A cleared flag holds the value steady for this span.
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.B + next.ColorVariance.B * random1;
                particle->DeltaColorB = (end - particle->ColorB) * yearn;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Color.A + next.ColorVariance.A * random1;
                particle->DeltaColorA = (end - particle->ColorA) * yearn;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Size.X + next.SizeVariance.X * random1;
                particle->DeltaSizeX = (end - particle->SizeX) * yearn;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random1 = 1 - random.NextFloat() * 2;
                end = next.Rotate + next.RotateVariance * random1;
                particle->DeltaRotate = (end - particle->Rotate) * yearn;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
