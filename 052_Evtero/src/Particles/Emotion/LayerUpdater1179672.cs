/*
 * Advances one particle layer per frame in two phases. First it ages, animates and moves the live
 * Particle1179656 records held in the layer's byte buffer, and removes the dead ones. Then each
 * emitter context adds up frame time and spawns new particles at the set interval. Per particle,
 * ProcessLifeTime ages it and reports whether it is still short of its target key frame,
 * NextKeyFrame moves that target on and precomputes per-second rates for ColorA and SizeX, and
 * StepParticle applies those rates and moves the particle along Direction. A fresh particle from
 * InitParticle needs a NextKeyFrame call before its first StepParticle, so that its rates are set.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Emission type: Emitter
    /// Direction behaviour: FromEmitter
    /// </summary>
    public class LayerUpdater1179672 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads layer.ParticlesData
        /// as an array of Particle1179656.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1179656);

        /// <summary>
        /// Initiate a particle, Random distribution functions, no direction changing and long calls are inlined:<para />
        /// MathHelper.ToRadians<para />
        /// XorshiftRandom.Random<para />
        /// Vector2D.Multiply<para />
        /// Vector2D.Add<para />
        /// Vector2D.Subtract<para />
        /// MathHelper.CosSin<para />
        /// Particle publics: EmitPosition, KeyFrameIndex, LifeTime, ElapsedTime, RenderPosition, Position, Direction, ColorA, SizeX
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179656* particle, float delta)
        {
            Vector2D temp = default;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // Maps a NextFloat result r to 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives -0.5;
            // every variance below is scaled by such a value.
            float uniform = 1.0f - random.NextFloat() * 2.0f;

            // For example LifeTime 2, LifeTimeVariance 0.5 and uniform 0.5 give a lifetime of 2.25
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * uniform;

            // The particle starts at key frame 0; the NextKeyFrame call that follows in Update
            // moves the target to index 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D relativeOffset = default;
            // Places the spawn point between the context's current and previous positions:
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 is the
            // current position and delta 1 the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativeOffset);
            Vector2D.Multiply(in relativeOffset, delta, out relativeOffset);
            Vector2D.Add(in emitterContext.Position, in relativeOffset, out particle->EmitPosition);

            // The emitter function supplies a local offset that the position variance and the
            // emitter offset are then added to.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            temp.X = random.NextFloat();
            // Jitter of up to ±PositionVariance.X, then a shift by the emitter's position relative
            // to origin.
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The 2x2 transform is applied to the local offset only; EmitPosition is added
            // afterwards without being transformed.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            // RenderPosition is always EmitPosition + Position; StepParticle recomputes it the
            // same way after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            
            
            // A fresh roll for the angle, so direction variance is independent of the lifetime
            // roll.
            uniform = 1.0f - random.NextFloat() * 2.0f;
            float tempX, tempY;
            // The randomized angle, Angle ± AngleVariance, is converted and turned into a vector
            // by CosSin.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * uniform), out tempX, out tempY);

            // Rotated by the same transform as the position offset, so direction follows the
            // layer's orientation.
            particle->Direction.X = transform.A * tempX + transform.B * tempY;
            particle->Direction.Y = transform.C * tempX + transform.D * tempY;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            // Start values come from key frame 0 with their own variance; NextKeyFrame then
            // computes the rate toward key frame 1 from these values.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * uniform;
        }

        /// <summary>
        /// Layer <seealso cref="Layer.Update"/> method: for each particle calling ProcessLifeTime and StepParticle, remove dead particles.<para />
        /// Then, EmitterFunction.Prepare and update emitter.<para />
        /// After, if EmissionRate != 0, update existing emitter contexts, check duration, check start emit end end emit percents,<para />
        /// EmitCount update and call InitParticle, NextKeyFrame and StepParticle if particle life time > 0<para />
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 becomes 0.016 seconds.
            float frameTimeInSeconds = frameTime * 0.001f;
            // Reciprocal used to turn the leftover emission time into the 0..1 fraction that
            // InitParticle interpolates with.
            float iFrameTimeInSeconds = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            // Pins the buffer so the raw particle pointers stay valid for the whole update.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1179656* particles = (Particle1179656*)particlesPtr;

                // A single context on the stack, valid only during this call;
                // TransformPhysicsParameters has an empty body here, so the context carries only
                // ElapsedTime.
                PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];

                physicsCtx->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsCtx);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not yet reached its target key frame's start
                    // time; only then is it moved.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[i], frameTimeInSeconds);
                    }
                    else if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        //Remove particle
                        layer.ParticlesCount--;
                        // Swap-with-last removal: the last particle fills slot i and i is stepped
                        // back so it is processed this frame too. Particle order is not kept.
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // Takes this frame's time back so that, after i is stepped back,
                        // ProcessLifeTime adds it again against the new target; one particle can
                        // pass several short key frames in one update.
                        particles[i].ElapsedTime -= frameTimeInSeconds;
                        i--;
                    }
                }

                // Called once per update, before any InitParticle uses the emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;
                // The effective cap is the smaller of ParticleLimit and Capacity, so
                // ParticlesCount never indexes past the buffer.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;
                ref var settings = ref layer.EmitterEnvironment;
                float emissionRateCoef = settings.EmissionRate;
                // EmissionRate is compared against accumulated seconds, so it acts as seconds per
                // particle; zero or less turns spawning off.
                if (emissionRateCoef > 0.0f)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref contexts[i];
                        // Updates the stored context time and keeps a copy for the checks below.
                        float elapsedTime = context.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means no time limit; otherwise the context stops spawning
                        // once it has run longer than Duration.
                        if (settings.Duration != -1 && elapsedTime > settings.Duration) continue;

                        // The window is a fraction of the context's LifeTime; LifeTime 10 with
                        // percents 0.2 and 0.8 allows spawning only between 2 and 8 seconds.
                        if (settings.StartEmitTimePercent != 0.0f || settings.EndEmitTimePercent != 1.0f)
                        {
                            float minTime = settings.StartEmitTimePercent * context.LifeTime;
                            float maxTime = settings.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < minTime || context.ElapsedTime > maxTime) continue;
                        }

                        // Time owed to this context. With EmissionRate 0.01, stored 0.004 and
                        // frame 0.016 this is 0.020, enough for two particles.
                        float emitCount = context.EmitCount + frameTimeInSeconds;

                        while (emitCount >= emissionRateCoef && layer.ParticlesCount < maxParticles)
                        {
                            emitCount -= emissionRateCoef;

                            // After each subtraction emitCount is how long ago in this frame the
                            // particle would have spawned; in the example 0.010/0.016 = 0.625 for
                            // the first and 0 for the second.
                            InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], emitCount * iFrameTimeInSeconds);

                            // Sets the first target key frame and its rates.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Advances the new particle by its age within the frame. If that
                            // passes a key frame, it moves on to its next key frame as a live
                            // particle does, and it is not kept only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // StepParticle runs with the leftover time, so earlier-spawned
                                // particles have moved further.
                                StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount);
                                // The new particle is committed only here; a particle that is not
                                // kept stays past the count and its slot is reused by the next
                                // spawn.
                                ++layer.ParticlesCount;
                            }
                        }

                        // Only true when the cap stopped the loop; the backlog is cut to less than
                        // one interval, so 0.035 with rate 0.01 becomes about 0.005.
                        if (emitCount >= emissionRateCoef)
                        {
                            emitCount %= emissionRateCoef;
                        }

                        context.EmitCount = emitCount;
                    }
            }
        }

        /// <summary>
        /// Method params rules:<para />
        /// Change after modifying particle: ref<para />
        /// DO NOT change: in<para />
        /// Barely change, duplicate: ref readonly<para />
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1179656* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime runs from the start of the current loop pass, not from the current key
            // frame.
            particle->ElapsedTime += timeInSeconds;

            // The target key frame's start time is StartTimePercent * LifeTime; with LifeTime 2
            // and StartTimePercent 0.5 the particle leaves that segment at 1 second.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179656* particle, float timeInSeconds)
        {
            // Linear change using the per-second rates NextKeyFrame computed.
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // With acceleration fixed at zero, Direction stays as InitParticle set it and the
            // particle moves in a straight line.
            Vector2D acceleration = Vector2D.Zero;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Direction is applied as a velocity per second.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Next key frame with precalculation of animation coefficients
        /// </summary>
        /// <returns>True if next key frame exists, false if particle lifetime is over</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179656* particle)
        {
            //end of lifetime
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Returns false, which removes the particle, when it has no further key frame and
                // no loop applies.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;
                // The loop restarts at key frame 0 with ElapsedTime 0, and the particle keeps its
                // present ColorA and SizeX as start values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // The flags of the key frame being left decide which properties change during the new
            // segment.
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;
            
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the new target; with LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.5 it is 1/0.5 = 2.
            float duration = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float uniform;

            if ((flags & ParticlesFlags.ColorA) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                float color = next.Color.A;
                // The rate reaches the randomized target alpha exactly at the key frame: from
                // ColorA 1 to target 0 over 0.5 seconds gives -2 per second.
                particle->DeltaColorA = ((color + next.ColorVariance.A * uniform) - particle->ColorA) * duration;
            }
            else
            {
                // With the flag clear, ColorA is held for the whole segment.
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                // SizeX rate computed the same way as ColorA, with its own variance roll.
                particle->DeltaSizeX = ((next.Size.X +  next.SizeVariance.X * uniform) - particle->SizeX) * duration;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // True also after a loop restart.
            return true;
        }
    }
}
