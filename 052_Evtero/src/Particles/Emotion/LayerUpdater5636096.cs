/*
 * Advances one layer of particles that stay in place while their alpha, size, rotation and
 * animation frame change, then emits new ones. Update ages each live particle with
 * ProcessLifeTime. A particle inside its segment is stepped by StepParticle; otherwise
 * NextKeyFrame gives it rates toward the next keyframe or marks it for removal. Each emitter
 * context spends its gathered time in steps of EmissionRate, making particles with InitParticle, a
 * first NextKeyFrame call and aging by the leftover time. Particles are raw structs in the layer's
 * pinned byte buffer, and one shared XorshiftRandom supplies every random value in a fixed order.
 */
using System.Diagnostics.CodeAnalysis;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5636096 : LayerUpdater
    {
        /// <summary>
        /// Byte size of the particle struct that Update casts the layer buffer to.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5636096);

        /// <summary>
        /// Fills a fresh particle; delta is the fraction of the frame after its emission moment,
        /// which Update passes as timeFactor.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5636096* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // 1 - 2x of NextFloat's x; x = 0.1 gives 0.8, so LifeTime 1 with LifeTimeVariance 0.5
            // becomes 1.4 seconds.
            float random01 = 1f - (random.NextFloat() * 2f);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random01;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            {
                // Shifts the emit point back toward the previous emitter position by delta; 0.25
                // puts it a quarter of the way back.
                var o = emitterContext.PrevPosition - emitterContext.Position;
                Vector2D.Multiply(in o, delta, out o);

                Vector2D.Add(in emitterContext.Position, in o, out particle->EmitPosition);
            }

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

            Vector2D rand;
            rand.X = random.NextFloat();
            // Jitter of up to PositionVariance either way, then the emitter's offset from origin.
            pos.X += ((rand.X * 2f) - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            rand.Y = random.NextFloat();
            pos.Y += ((rand.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied; this offset is relative to
            // EmitPosition.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random01 = 1f - (random.NextFloat() * 2f);
            // Each animated value starts from keyframe 0 plus its variance, so KeyFrames must not
            // be empty.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            // The first NextKeyFrame call in Update sets FrameSpeed again right after this.
            particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * random01);
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 33 ms becomes 0.033 s.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float deltaTimeInSecondsInverse = 1f / deltaTimeInSeconds;

            layer.ElapsedTime += deltaTimeInSeconds;

            // Pins the buffer so the pointer stays valid while it is read as particle structs.
            fixed (byte* a = layer.ParticlesData)
            {
                var particleArray = (Particle5636096*)a;
                var pec = stackalloc PhysicsEnvironmentContext[1];
                pec->ElapsedTime = layer.ElapsedTime;
                
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pec);
                
                // UPDATE
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True means the particle is still before the start of its target keyframe
                    // after this frame's time is added.
                    if (ProcessLifeTime(&particleArray[i], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        // physics
                        StepParticle(in layer.PhysicsEnvironment, pec, &particleArray[i], deltaTimeInSeconds);
                    }
                    else
                    {
                        //-particle out of date, try to pick from next keyframe
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[i]))
                        {
                            //-particle wasn't changed - remove particle from buffer
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle takes this slot, order is not kept,
                            // and i-- runs the slot again for the moved particle.
                            particleArray[i] = particleArray[layer.ParticlesCount];
                        }
                        else
                        {
                            // Removes the time that the repeated ProcessLifeTime call adds back,
                            // so the particle ages once per frame.
                            particleArray[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;
                // Capacity caps the limit; a negative ParticleLimit turns into a large uint and is
                // capped as well.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref var enenv = ref layer.EmitterEnvironment;

                // EmissionRate is the number of seconds each particle costs from EmitCount.
                var eR = enenv.EmissionRate;
                if (eR > 0)
                {
                    for (int em = 0; em < layer.EmittersCount; em++)
                    {
                        ref var instance = ref contexts[em];

                        instance.ElapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (instance.ElapsedTime < 0)
                            continue;
                        // Duration -1 gives the context no end time.
                        if ((enenv.Duration != -1) && (instance.ElapsedTime > enenv.Duration))
                            continue;

                        //Emit Particles
                        if(enenv.StartEmitTimePercent != 0f || enenv.EndEmitTimePercent != 1f)
                        {
                            // Window bounds are fractions of the context's LifeTime: 0.5 and 1 of
                            // 2 s allow emission from 1 s to 2 s.
                            var startEmitterTime = enenv.StartEmitTimePercent * instance.LifeTime;
                            var endEmitTime = enenv.EndEmitTimePercent * instance.LifeTime;
                            if (instance.ElapsedTime < startEmitterTime || instance.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Time is gathered only inside the window. Example: eR 0.005, a stored
                        // 0.001 and 0.016 s give 0.017, so three particles are emitted and 0.002
                        // is left.
                        contexts[em].EmitCount = instance.EmitCount + deltaTimeInSeconds;
                        // Run a loop while time left >= emission range
                        while (contexts[em].EmitCount >= eR && layer.ParticlesCount < particleLimit)
                        {
                            // Subtract emission range from the time left
                            contexts[em].EmitCount -= eR;

                            // Calculate time delta fraction for particle
                            float timeFactor = contexts[em].EmitCount * deltaTimeInSecondsInverse;

                            // Emit new particle
                            InitParticle(random, layer, ref contexts[em], in origin, in transform, &particleArray[layer.ParticlesCount], timeFactor);
                            // Sets the first segment's rates toward keyframe 1 before the particle
                            // is aged.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particleArray[layer.ParticlesCount], layer.KeyFrames, contexts[em].EmitCount);
                            // These passes add no time and only test against each new target
                            // keyframe.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particleArray[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Applies only the time after the emission moment to the new
                                // particle's values.
                                StepParticle(in layer.PhysicsEnvironment, pec, &particleArray[layer.ParticlesCount], contexts[em].EmitCount);
                                layer.ParticlesCount += 1;
                            }
                        }

                        // Store leftover emission range fraction
                        if(contexts[em].EmitCount >= eR)
                        {
                            // True only when the particle limit stopped the loop; the remainder
                            // keeps less than one period and drops the rest.
                            contexts[em].EmitCount %= eR;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time even on a false result; the target is StartTimePercent of the particle's
        /// LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5636096* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }
        /// <summary>
        /// Each value moves linearly by its per-second rate set in NextKeyFrame: DeltaRotate 90
        /// over 0.5 s adds 45.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636096* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // Position is not changed here, so the particle stays where InitParticle placed it;
            // the render sum is still refreshed.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Begins the segment toward the next keyframe: the current keyframe's UpdateFlags pick
        /// which values change, and each rate is the gap to the next target over the time left.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636096* particle)
        {
            // On the last key frame, without Loopback or with no lifetime, false removes the
            // particle; with it, life restarts at key frame 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var flags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invDt;
            float random01;
            float a;

            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Example: next StartTimePercent 0.5, LifeTime 2 and ElapsedTime 0.5 leave 0.5 s, so
            // invDt is 2 and alpha 1 heading to 0 falls by 2 per second.
            invDt = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random01 = (1 - (random.NextFloat() * 2));
                a = next.Color.A;
                particle->DeltaColorA = ((a + next.ColorVariance.A * random01) - particle->ColorA) * invDt;
            }
            else
            {
                // A value whose flag is clear holds steady for this segment.
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random01 = (1 - (random.NextFloat() * 2));
                particle->DeltaSizeX = ((next.Size.X + next.SizeVariance.X * random01) - particle->SizeX) * invDt;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random01 = (1 - (random.NextFloat() * 2));
                particle->DeltaRotate = ((next.Rotate + next.RotateVariance * random01) - particle->Rotate) * invDt;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // Drawn whether or not the Frame flag is set; reordering or removing any draw shifts
            // every later value from the shared generator.
            random01 = (1 - (random.NextFloat() * 2));
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, the speed reaches the next keyframe's frame, plus variance,
                // when that keyframe starts.
                particle->FrameSpeed = ((next.Frame + next.FrameVariance * random01) - particle->Frame) * invDt;
            }
            else
            {
                // Without it, each segment rolls a new speed from the emitter's base and variance.
                particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * random01);
            }

            return true;
        }
    }
}
