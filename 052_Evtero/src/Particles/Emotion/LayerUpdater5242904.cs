/*
 * Advances one layer of particles that move, resize and play an animation frame, then emits new
 * ones. Update ages each live particle with ProcessLifeTime and steps it with StepParticle while
 * it stays inside its current keyframe segment. Otherwise NextKeyFrame sets the rates for the next
 * segment or reports that the particle should be removed. Each emitter context then turns its
 * gathered time into particles, one per EmissionRate seconds, through InitParticle, a first
 * NextKeyFrame call and aging by the time left after the emission moment. Particles are raw
 * structs in the layer's pinned byte buffer, and every random value comes from one shared
 * XorshiftRandom.
 */
using System.Diagnostics.CodeAnalysis;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5242904 : LayerUpdater
    {
        /// <summary>
        /// Byte size of the particle struct this updater reads from the layer buffer.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5242888);

        /// <summary>
        /// Fills a fresh particle; delta is the share of the frame left after its emission moment,
        /// taken from Update's timeFactor.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242888* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // 1 - 2x of NextFloat's x, so x = 0.75 gives -0.5; LifeTime 3 with LifeTimeVariance 1
            // then becomes 2.5 seconds.
            float random01 = 1f - (random.NextFloat() * 2f);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random01;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            {
                // Places the emit point between the current and previous emitter positions: delta
                // 0.5 puts it halfway back, matching an emission half a frame ago.
                var o = emitterContext.PrevPosition - emitterContext.Position;
                Vector2D.Multiply(in o, delta, out o);

                Vector2D.Add(in emitterContext.Position, in o, out particle->EmitPosition);
            }

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

            Vector2D rand;
            rand.X = random.NextFloat();
            // Jitter of up to PositionVariance either way, followed by the emitter's offset from
            // origin.
            pos.X += ((rand.X * 2f) - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            rand.Y = random.NextFloat();
            pos.Y += ((rand.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, because Position is relative to
            // EmitPosition.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random01 = 1f - (random.NextFloat() * 2f);
            // Angle is in degrees; Direction is the transformed unit vector with no speed factor,
            // so StepParticle moves the particle by its length per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random01), out float ro, out float rs);
            particle->Direction.X = transform.A * ro + transform.B * rs;
            particle->Direction.Y = transform.C * ro + transform.D * rs;

            random01 = 1f - (random.NextFloat() * 2f);
            // Size and frame start from keyframe 0, so KeyFrames must not be empty.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random01;

            random01 = 1f - (random.NextFloat() * 2f);
            // The frame speed rolled here is replaced by the first NextKeyFrame call that Update
            // makes right after.
            particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * random01);
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Converts milliseconds to seconds: 20 ms becomes 0.02 s.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float deltaTimeInSecondsInverse = 1f / deltaTimeInSeconds;

            layer.ElapsedTime += deltaTimeInSeconds;

            // Pins the buffer so the pointer stays valid while it is read as particle structs.
            fixed (byte* a = layer.ParticlesData)
            {
                var particleArray = (Particle5242888*)a;
                var pec = stackalloc PhysicsEnvironmentContext[1];
                pec->ElapsedTime = layer.ElapsedTime;
                
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pec);
                
                // UPDATE
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // False means the particle has passed the start of the keyframe it was heading
                    // to.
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
                            // The last particle moves into this slot and the count drops, so the
                            // slot must be run again for the moved particle.
                            particleArray[i] = particleArray[layer.ParticlesCount];
                        }
                        else
                        {
                            particleArray[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        // Re-running the slot calls ProcessLifeTime again, which adds back the
                        // deltaTimeInSeconds taken off above, so the particle ages once.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;
                // The limit is capped by Capacity; a negative ParticleLimit becomes a large uint
                // first and is then capped too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref var enenv = ref layer.EmitterEnvironment;

                // EmissionRate is spent as seconds per particle, not particles per second.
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
                        // Duration -1 means no time limit on this context.
                        if ((enenv.Duration != -1) && (instance.ElapsedTime > enenv.Duration))
                            continue;

                        //Emit Particles
                        if(enenv.StartEmitTimePercent != 0f || enenv.EndEmitTimePercent != 1f)
                        {
                            // Fractions of the context's own LifeTime: 0.1 and 0.5 of 4 s allow
                            // emission from 0.4 s to 2 s.
                            var startEmitterTime = enenv.StartEmitTimePercent * instance.LifeTime;
                            var endEmitTime = enenv.EndEmitTimePercent * instance.LifeTime;
                            if (instance.ElapsedTime < startEmitterTime || instance.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Only contexts inside their window gather time. Example: eR 0.02, a
                        // stored 0.01 and 0.02 s give 0.03, which emits one particle and leaves
                        // 0.01.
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
                            // Sets rates toward keyframe 1, including the frame speed when
                            // keyframe 0 has the Frame flag.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[layer.ParticlesCount]);

                            // The particle is aged by the time left after its emission moment. If
                            // that passes a keyframe, it moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(&particleArray[layer.ParticlesCount], layer.KeyFrames, contexts[em].EmitCount);
                            // Each pass adds no time and only tests the new target keyframe.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particleArray[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particleArray[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Advances the particle by only the time after its emission
                                // moment.
                                StepParticle(in layer.PhysicsEnvironment, pec, &particleArray[layer.ParticlesCount], contexts[em].EmitCount);
                                layer.ParticlesCount += 1;
                            }
                        }

                        // Store leftover emission range fraction
                        if(contexts[em].EmitCount >= eR)
                        {
                            // True only when the particle limit ended the loop; the remainder
                            // drops the backlog, keeping less than one period.
                            contexts[em].EmitCount %= eR;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle even when it returns false; the target time is StartTimePercent of the
        /// particle's LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5242888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }
        /// <summary>
        /// Frame advances by FrameSpeed per second, and Position by Direction per second; sum is a
        /// zero acceleration, so Direction stays the same.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242888* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D sum = Vector2D.Zero;

            particle->Direction.X += sum.X * timeInSeconds;
            particle->Direction.Y += sum.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Begins the segment toward the next keyframe; the current keyframe's UpdateFlags choose
        /// what changes, and each rate closes the gap to the next target by the time that keyframe
        /// starts.
        /// </summary>
        [SuppressMessage("Style", "IDE0060")]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242888* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the last keyframe, false ends the particle unless Loopback is on, there are
                // at least two keyframes and the lifetime is positive; a looped particle restarts
                // at keyframe 0 with its time at zero.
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

            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Example: next StartTimePercent 0.25, LifeTime 4 and ElapsedTime 0.5 leave 0.5 s, so
            // invDt is 2.
            invDt = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random01 = (1 - (random.NextFloat() * 2));
                particle->DeltaSizeX = ((next.Size.X + next.SizeVariance.X * random01) - particle->SizeX) * invDt;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Drawn whether or not the Frame flag is set, so the generator advances the same way
            // each time; reordering or removing any draw shifts every later random value.
            random01 = (1 - (random.NextFloat() * 2));

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, the speed reaches the next keyframe's frame, plus variance,
                // exactly when that keyframe starts.
                particle->FrameSpeed = ((next.Frame + next.FrameVariance * random01) - particle->Frame) * invDt;
            }
            else
            {
                // Without the Frame flag, each segment rolls a new speed from the emitter's base
                // and variance.
                particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * random01);
            }

            return true;
        }
    }
}
