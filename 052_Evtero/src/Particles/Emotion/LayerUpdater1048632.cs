/*
 * Advances one layer of particles by a frame and then emits new ones; each particle carries a
 * lifetime, a size and a velocity that moves it. Update first ages every live particle with
 * ProcessLifeTime. A particle still inside its current keyframe segment is stepped by
 * StepParticle; otherwise NextKeyFrame starts the next segment or ends the particle. Each emitter
 * context then spends its gathered time in steps of EmissionRate, making particles with
 * InitParticle, setting up their first segment with NextKeyFrame and aging them by the time left
 * after their emission moment. Particles live as raw structs in the layer's pinned byte buffer,
 * and all random values come from one shared XorshiftRandom.
 */
using System.Diagnostics.CodeAnalysis;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048632 : LayerUpdater
    {
        /// <summary>
        /// Byte size of the particle struct that Update casts the layer buffer to.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1048584);

        /// <summary>
        /// Fills a fresh particle; delta is the fraction of the frame that lies after this
        /// particle's emission moment, as computed by Update.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048584* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // Maps NextFloat's value x to 1 - 2x, so x = 0.25 gives 0.5; each variance below is
            // scaled by a fresh value of this form. Example: LifeTime 2, LifeTimeVariance 0.5 and
            // 0.5 here give 2.25 seconds.
            float random01 = 1f - (random.NextFloat() * 2f);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random01;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            {
                // Moves the emit point back from the current toward the previous emitter position
                // by delta, so a particle emitted earlier in the frame starts nearer where the
                // emitter was; delta 0.25 puts it a quarter of the way back.
                var o = emitterContext.PrevPosition - emitterContext.Position;
                Vector2D.Multiply(in o, delta, out o);

                Vector2D.Add(in emitterContext.Position, in o, out particle->EmitPosition);
            }

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

            Vector2D rand;
            rand.X = random.NextFloat();
            // Adds a jitter of up to PositionVariance either way, then the emitter's offset
            // relative to origin.
            pos.X += ((rand.X * 2f) - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            rand.Y = random.NextFloat();
            pos.Y += ((rand.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of the transform, because Position is kept relative to
            // EmitPosition, which is already placed.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            // RenderPosition is always EmitPosition plus Position; StepParticle refreshes this sum
            // after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random01 = 1f - (random.NextFloat() * 2f);
            // Angle is in degrees; the cos/sin pair is a unit direction run through the same 2x2
            // transform, and the speed below scales it into a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random01), out float ro, out float rs);
            particle->Direction.X = transform.A * ro + transform.B * rs;
            particle->Direction.Y = transform.C * ro + transform.D * rs;

            random01 = 1f - (random.NextFloat() * 2f);
            var speed = emitter.Speed + emitter.SpeedVariance * random01;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random01 = 1f - (random.NextFloat() * 2f);
            // The starting size comes from keyframe 0, so KeyFrames must not be empty.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random01;
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 ms becomes 0.016 s.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float deltaTimeInSecondsInverse = 1f / deltaTimeInSeconds;

            layer.ElapsedTime += deltaTimeInSeconds;

            // Pins the byte buffer so it can be read as an array of particle structs for the whole
            // update.
            fixed (byte* a = layer.ParticlesData)
            {
                var particleArray = (Particle1048584*)a;
                var pec = stackalloc PhysicsEnvironmentContext[1];
                pec->ElapsedTime = layer.ElapsedTime;
                
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pec);
                
                // UPDATE
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True means the particle, now aged by this frame, is still before the start
                    // of the keyframe it is heading to.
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
                            // Swap-remove: the last particle fills this slot, so order is not
                            // kept, and i-- makes the loop process the moved particle, which has
                            // not aged this frame yet.
                            particleArray[i] = particleArray[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes this frame's time back off, because the slot is run again and
                            // ProcessLifeTime adds it once more; a particle past several keyframes
                            // advances one keyframe per pass.
                            particleArray[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;
                // A negative ParticleLimit casts to a large uint, so Capacity then caps it; the
                // count never passes either bound.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref var enenv = ref layer.EmitterEnvironment;

                // EmissionRate acts as a period in seconds between particles: EmitCount gathers
                // seconds and each particle costs eR of them.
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
                        // Duration -1 lets the context emit with no time limit.
                        if ((enenv.Duration != -1) && (instance.ElapsedTime > enenv.Duration))
                            continue;

                        //Emit Particles
                        if(enenv.StartEmitTimePercent != 0f || enenv.EndEmitTimePercent != 1f)
                        {
                            // The emit window is a fraction of the context's lifetime: 0.2 and 0.8
                            // of 5 s allow emission only from 1 s to 4 s.
                            var startEmitterTime = enenv.StartEmitTimePercent * instance.LifeTime;
                            var endEmitTime = enenv.EndEmitTimePercent * instance.LifeTime;
                            if (instance.ElapsedTime < startEmitterTime || instance.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Skipped contexts never reach this line, so time outside the window
                        // builds no backlog. Example: eR 0.01, a stored 0.005 and 0.016 s give
                        // 0.021, which emits two particles and leaves 0.001.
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
                            // These passes add no time and only test again against the new target
                            // keyframe, so one emission can cross several keyframes.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particleArray[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Moves the particle for only the time after its emission moment,
                                // so the particles of one burst spread along their path.
                                StepParticle(in layer.PhysicsEnvironment, pec, &particleArray[layer.ParticlesCount], contexts[em].EmitCount);
                                layer.ParticlesCount += 1;
                            }
                        }

                        // Store leftover emission range fraction
                        if(contexts[em].EmitCount >= eR)
                        {
                            // Reached only when the particle limit stopped the loop; the remainder
                            // keeps less than one period, so 0.035 with eR 0.01 becomes 0.005 and
                            // the backlog is dropped.
                            contexts[em].EmitCount %= eR;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time even when it returns false, and compares against the start of the target
        /// keyframe, StartTimePercent times the particle's LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1048584* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }
        /// <summary>
        /// Explicit Euler step: sum is the acceleration, zero here, so Direction keeps its value
        /// and Position moves by Direction times time; (100, 0) for 0.016 s moves 1.6.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048584* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D sum = Vector2D.Zero;

            particle->Direction.X += sum.X * timeInSeconds;
            particle->Direction.Y += sum.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Starts the segment toward the next keyframe: the current keyframe's UpdateFlags pick
        /// which values change, and each rate is the gap to the next target divided by the time
        /// left until that keyframe starts.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048584* particle)
        {
            // On the last key frame without Loopback or with no lifetime, false removes the
            // particle; with Loopback it restarts at key frame 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                // A looped particle restarts its time at zero, so time past the last keyframe is
                // dropped.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var flags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invDt;
            float random01;

            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Example: next StartTimePercent 0.5, LifeTime 2 and ElapsedTime 0 leave 1 s, so a
            // size of 10 heading to 20 grows by 10 per second.
            invDt = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random01 = (1 - (random.NextFloat() * 2));
                particle->DeltaSizeX = ((next.Size.X + next.SizeVariance.X * random01) - particle->SizeX) * invDt;
            }
            else
            {
                // Without the SizeX flag the size holds steady for this segment.
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
