/*
 * Advances one particle layer per frame for Particle1441792 records, which animate ColorA, SizeX
 * and Rotate but never move. First it ages the live particles, moves each one on to its next key
 * frame when it reaches that key frame's start time, and removes the ones whose key frames run
 * out. Then each emitter context adds up frame time and spawns particles at the set interval.
 * ProcessLifeTime reports whether a particle is still short of its target key frame, NextKeyFrame
 * sets the next target and per-second rates, and StepParticle applies the rates, so a new particle
 * from InitParticle needs a NextKeyFrame call before its first step.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Emission type: Emitter
    /// Direction behaviour: FromEmitter
    /// </summary>
    public class LayerUpdater1441792 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride used when the byte buffer is read as
        /// Particle1441792 values.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1441792);

        /// <summary>
        /// Initiate a particle, Random distribution functions, no direction changing and long calls are inlined:<para />
        /// XorshiftRandom.Random<para />
        /// Vector2D.Multiply<para />
        /// Vector2D.Add<para />
        /// Vector2D.Subtract<para />
        /// Particle publics: EmitPosition, KeyFrameIndex, LifeTime, ElapsedTime, RenderPosition, Position, ColorA, SizeX, Rotate
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441792* particle, float delta)
        {
            Vector2D temp = default;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r turns a NextFloat result r into a signed factor; r = 0.1 gives 0.8.
            float uniform = 1.0f - random.NextFloat() * 2.0f;

            // LifeTime 3 with LifeTimeVariance 1 and uniform 0.8 gives 3.8 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * uniform;

            // Starts at key frame 0; the NextKeyFrame call that follows in Update targets index 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D relativeOffset = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, spreading particles
            // spawned in one frame along the context's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativeOffset);
            Vector2D.Multiply(in relativeOffset, delta, out relativeOffset);
            Vector2D.Add(in emitterContext.Position, in relativeOffset, out particle->EmitPosition);

            // Local offset from the emitter shape; variance and emitter offset are added to it
            // below.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // Each axis gets its own jitter of up to ±PositionVariance, then the emitter position
            // minus origin.
            temp.X = random.NextFloat();
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the local offset is transformed; since this particle type has no Direction,
            // this offset stays fixed for its whole life.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            
            // Each property draws its own roll from key frame 0's value and variance.
            uniform = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            // Rotate 30 with RotateVariance 10 and uniform -0.5 gives 25.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * uniform;
        }

        /// <summary>
        /// Layer <seealso cref="Layer.Update"/> method: for each particle calling ProcessLifeTime and StepParticle, remove dead particles.<para />
        /// Then, EmitterFunction.Prepare and update emitter.<para />
        /// After, if EmissionRate != 0, update existing emitter contexts, check duration, check start emit end end emit percents,<para />
        /// EmitCount update and call InitParticle, NextKeyFrame and StepParticle if particle life time > 0<para />
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 20 becomes 0.02.
            float frameTimeInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into InitParticle's 0..1 interpolation factor.
            float iFrameTimeInSeconds = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            // Pins ParticlesData for the raw pointer access below.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1441792* particles = (Particle1441792*)particlesPtr;

                // Stack context for this call only; it holds the layer's elapsed time.
                PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];

                physicsCtx->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsCtx);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before the target key frame's start time, so the particle is just
                    // animated.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[i], frameTimeInSeconds);
                    }
                    else if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        //Remove particle
                        layer.ParticlesCount--;
                        // The last particle moves into slot i, and i is stepped back so the moved
                        // particle is still updated this frame.
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // This frame's time is taken off and i stepped back, so the same particle
                        // is checked again against its new target with its time unchanged.
                        particles[i].ElapsedTime -= frameTimeInSeconds;
                        i--;
                    }
                }

                // Prepares the emitter function once before this update's spawns.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;
                // The cap is ParticleLimit, clamped to Capacity.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;
                ref var settings = ref layer.EmitterEnvironment;
                float emissionRateCoef = settings.EmissionRate;
                // EmissionRate is seconds per particle; a value of zero or less means no spawning
                // at all.
                if (emissionRateCoef > 0.0f)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref contexts[i];
                        float elapsedTime = context.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // -1 disables the duration limit.
                        if (settings.Duration != -1 && elapsedTime > settings.Duration) continue;

                        // With LifeTime 5, StartEmitTimePercent 0.5 and EndEmitTimePercent 1,
                        // spawning happens only after 2.5 seconds.
                        if (settings.StartEmitTimePercent != 0.0f || settings.EndEmitTimePercent != 1.0f)
                        {
                            float minTime = settings.StartEmitTimePercent * context.LifeTime;
                            float maxTime = settings.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < minTime || context.ElapsedTime > maxTime) continue;
                        }

                        // EmissionRate 0.05 with stored 0.04 and frame 0.02 gives 0.06, one
                        // particle with 0.01 left over.
                        float emitCount = context.EmitCount + frameTimeInSeconds;

                        while (emitCount >= emissionRateCoef && layer.ParticlesCount < maxParticles)
                        {
                            emitCount -= emissionRateCoef;

                            // The leftover seconds give the spawn fraction: 0.01/0.02 = 0.5,
                            // halfway between the current and previous positions.
                            InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], emitCount * iFrameTimeInSeconds);

                            // Targets key frame 1 and sets the rates from the start values.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Catches the particle up by its age within this frame. If that
                            // reaches a key frame, it moves on to its next key frame as a
                            // live particle does, and it is dropped only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Animates the new particle by the time it has existed within the
                                // frame.
                                StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount);
                                // Committing by raising the count; an uncounted particle's slot is
                                // overwritten by the next spawn.
                                ++layer.ParticlesCount;
                            }
                        }

                        // Reached only when the cap stopped spawning; the modulo drops whole owed
                        // intervals so that freed space does not cause a burst.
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
        protected unsafe bool ProcessLifeTime(Particle1441792* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Adds time measured since the particle's start or last loop restart.
            particle->ElapsedTime += timeInSeconds;

            // True while ElapsedTime is below StartTimePercent * LifeTime of the target key frame.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        /// <summary>
        /// Rates are per second and come from NextKeyFrame.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441792* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Position never changes here, so RenderPosition stays equal to its value from
            // InitParticle.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Next key frame with precalculation of animation coefficients
        /// </summary>
        /// <returns>True if next key frame exists, false if particle lifetime is over</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441792* particle)
        {
            //end of lifetime
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A looping particle restarts from key frame 0 using its present values as the new
                // start. A particle with no lifetime ends even with Loopback.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // Flags of the key frame being left select which properties change until the next key
            // frame.
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;
            
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left to the new target: LifeTime 4, StartTimePercent 0.75,
            // ElapsedTime 1 gives 1/2 = 0.5.
            float duration = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float uniform;

            if ((flags & ParticlesFlags.ColorA) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                float color = next.Color.A;
                // Rate per second that reaches the randomized target alpha when the key frame is
                // reached.
                particle->DeltaColorA = ((color + next.ColorVariance.A * uniform) - particle->ColorA) * duration;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                // SizeX 10 toward 20 with duration 0.5 gives 5 per second.
                particle->DeltaSizeX = ((next.Size.X +  next.SizeVariance.X * uniform) - particle->SizeX) * duration;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                // Rotate 0 toward 90 over 2 seconds gives 45 per second.
                particle->DeltaRotate = ((next.Rotate + next.RotateVariance * uniform) - particle->Rotate) * duration;
            }
            else
            {
                // With the flag clear, Rotate is held for the segment.
                particle->DeltaRotate = 0.0f;
            }

            // True also when a loop restart has just happened.
            return true;
        }
    }
}
