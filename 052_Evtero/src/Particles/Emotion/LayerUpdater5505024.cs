using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Emission type: Emitter
    /// Direction behaviour: FromEmitter
    /// Frame animation
    /// Physics
    /// Particle position type: EmitterRelative
    /// Particle direction type: AbsolutelyRelative
    /// Particle velocity type: EmitterVelocityRelative
    /// Particle data fields:  SizeX, Rotate, Frame
    /// </summary>
    public class LayerUpdater5505024 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; the layer's raw ParticlesData buffer is read as an
        /// array of Particle5505024 with this stride, so the two must match.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5505024);

        /// <summary>
        /// Initiate a particle, Random distribution functions, no direction changing and long calls are inlined:<para />
        /// XorshiftRandom.Random<para />
        /// Vector2D.Multiply<para />
        /// Vector2D.Add<para />
        /// Vector2D.Subtract<para />
        /// Particle publics: EmitPosition, KeyFrameIndex, LifeTime, ElapsedTime, RenderPosition, Position, FrameSpeed, SizeX, Rotate, Frame
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5505024* particle, float delta)
        {
            Vector2D temp = default;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // Maps NextFloat to a symmetric factor, so each variance is applied as plus or minus
            // up to its full amount.
            float uniform = 1.0f - random.NextFloat() * 2.0f;

            // LifeTime can come out at or below zero when the variance exceeds the base lifetime;
            // such a particle fails the first ProcessLifeTime check and is not counted.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * uniform;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D relativeOffset = default;
            // Interpolates the spawn point between the emitter's current and previous positions by
            // delta, the leftover fraction of the frame, so particles from a fast-moving emitter
            // spread along its path instead of clumping.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativeOffset);
            Vector2D.Multiply(in relativeOffset, delta, out relativeOffset);
            Vector2D.Add(in emitterContext.Position, in relativeOffset, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            temp.X = random.NextFloat();
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied; translation is carried by
            // EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            
            uniform = 1.0f - random.NextFloat() * 2.0f;
            // Start values are drawn from key frame 0; NextKeyFrame later computes per-second
            // deltas from these values toward key frame 1.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * uniform;

            uniform = 1.0f - random.NextFloat() * 2.0f;
            // FrameSpeed set here is replaced when NextKeyFrame runs right after InitParticle.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * uniform;
        }

        /// <summary>
        /// Layer <seealso cref="Layer.Update"/> method: for each particle calling ProcessLifeTime and StepParticle, remove dead particles.<para />
        /// Then, EmitterFunction.Prepare and update emitter.<para />
        /// After, if EmissionRate != 0, update existing emitter contexts, check duration, check start emit end end emit percents,<para />
        /// EmitCount update and call InitParticle, NextKeyFrame and StepParticle if particle life time > 0<para />
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; a frameTime of zero makes iFrameTimeInSeconds
            // infinite.
            float frameTimeInSeconds = frameTime * 0.001f;
            float iFrameTimeInSeconds = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;

            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle5505024* particles = (Particle5505024*)particlesPtr;

                PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];

                physicsCtx->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsCtx);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still before the start of its current target key
                    // frame; otherwise it has reached that key frame and must pick the next one.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[i], frameTimeInSeconds);
                    }
                    else if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        //Remove particle
                        layer.ParticlesCount--;
                        // Swap-remove: the last live particle fills this slot and i is stepped
                        // back so the moved particle is processed in this same pass.
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // After advancing to a new key frame the same particle is tested again
                        // with zero extra time, since this frame's time is taken back before
                        // ProcessLifeTime adds it again; it may skip several short key frames in
                        // one update.
                        particles[i].ElapsedTime -= frameTimeInSeconds;
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Emission is capped by both the configured limit and the buffer capacity, so
                // writes at particles[ParticlesCount] stay inside ParticlesData.
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;
                ref var settings = ref layer.EmitterEnvironment;
                float emissionRateCoef = settings.EmissionRate;
                if (emissionRateCoef > 0.0f)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref contexts[i];
                        // Emitter age advances before the duration and window checks, so an
                        // emitter keeps aging while it is skipped.
                        float elapsedTime = context.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the emitter never stops by age.
                        if (settings.Duration != -1 && elapsedTime > settings.Duration) continue;

                        // With the default 0 to 1 window the check is skipped; otherwise emission
                        // happens only between those fractions of the emitter context's lifetime.
                        if (settings.StartEmitTimePercent != 0.0f || settings.EndEmitTimePercent != 1.0f)
                        {
                            float minTime = settings.StartEmitTimePercent * context.LifeTime;
                            float maxTime = settings.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < minTime || context.ElapsedTime > maxTime) continue;
                        }

                        // EmitCount accumulates seconds, and EmissionRate is the interval between
                        // spawns; for example, with a rate of 0.05 and a 16 ms frame plus 0.04
                        // left over, one particle is spawned and 0.006 carries to the next frame.
                        float emitCount = context.EmitCount + frameTimeInSeconds;

                        while (emitCount >= emissionRateCoef && layer.ParticlesCount < maxParticles)
                        {
                            emitCount -= emissionRateCoef;

                            // The time left after this spawn, converted to a fraction of the
                            // frame, drives position interpolation, so earlier spawns in the frame
                            // lie closer to PrevPosition.
                            InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], emitCount * iFrameTimeInSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The particle is advanced by the time since it spawned. If that
                            // passes a key frame, it moves on to its next key frame as a live
                            // particle does, and it is left uncounted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount);
                                ++layer.ParticlesCount;
                            }
                        }

                        // When the particle cap stops the loop, surplus time is trimmed to below
                        // one interval so a burst does not pile up once room frees.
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
        protected unsafe bool ProcessLifeTime(Particle5505024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            // Key frame times are fractions of the particle's own lifetime; the current index
            // names the key frame being approached.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5505024* particle, float timeInSeconds)
        {
            // Linear interpolation: the deltas are units per second set by NextKeyFrame.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances at FrameSpeed, which is either a rate toward the next key frame's
            // frame or the emitter's free-running speed.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Next key frame with precalculation of animation coefficients
        /// </summary>
        /// <returns>True if next key frame exists, false if particle lifetime is over</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5505024* particle)
        {
            //end of lifetime
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping restarts the particle's own clock at key frame 0 while keeping its
                // current size, rotation and frame as the start values.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // The flags of the key frame being left decide which properties animate over the
            // coming segment.
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;
            
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next key frame; with a 2 s lifetime, next
            // at 0.5 and 0.4 s elapsed, duration is 1/0.6. Equal start times divide by zero.
            float duration = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float uniform;

            if ((flags & ParticlesFlags.SizeX) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((next.Size.X +  next.SizeVariance.X * uniform) - particle->SizeX) * duration;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) > 0)
            {
                uniform = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((next.Rotate + next.RotateVariance * uniform) - particle->Rotate) * duration;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // A random value is drawn whether or not Frame is flagged, so the random sequence
            // stays the same.
            uniform = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) > 0)
            {
                particle->FrameSpeed = ((next.Frame + next.FrameVariance * uniform) - particle->Frame) * duration;
            }
            else
            {
                // Without a Frame target the frame runs at a freshly randomised emitter speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * uniform;
            }

            return true;
        }
    }
}
