/*
 * Advances one layer of particles each frame and spawns new ones. Each particle has a lifetime, an
 * emit point, a position and velocity relative to that point, radial and tangential acceleration,
 * and a width that is interpolated between keyframes. Update first ages each live particle with
 * ProcessLifeTime and moves it with StepParticle while it stays inside its current keyframe span.
 * Otherwise NextKeyFrame retargets it, or it is swap-removed when no keyframe is left. Each
 * emitter context then spends its accumulated time on new particles: InitParticle seeds them, and
 * they are caught up to the frame end. All particles live in the layer's ParticlesData bytes, read
 * as Particle1048648 records.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048824 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; the pinned ParticlesData buffer is indexed as an array of this
        /// struct, so the stride of every slot access below depends on it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1048648);

        /// <summary>
        /// Seeds a newly claimed slot. delta is the part of the frame between this particle's birth
        /// and the frame end. Each factor 1 - 2u turns a NextFloat value u into a signed weight on
        /// the matching variance (u = 0 gives 1, u = 0.5 gives 0, u = 1 gives -1).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048648* particle, float delta)
        {
            Vector2D randomVector;
            ref Emitter emitter = ref layer.Emitter;
            float random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitterDiff = default;
            // The emit point is Position + (PrevPosition - Position) * delta. With delta 0.75 the
            // particle starts three quarters of the way back from the current emitter position
            // toward the previous one, so particles born earlier in the frame trail behind along
            // the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDiff);
            Vector2D.Multiply(in emitterDiff, delta, out emitterDiff);
            Vector2D.Add(in emitterContext.Position, in emitterDiff, out particle->EmitPosition);

            // Local spawn offset: a point from the emitter function, plus up to PositionVariance
            // of jitter on each axis, plus the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D pos);
            randomVector.X = random.NextFloat();
            pos.X += (randomVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            randomVector.Y = random.NextFloat();
            pos.Y += (randomVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position stays relative to
            // EmitPosition. RenderPosition is always rebuilt as their sum, so later emitter
            // movement does not drag particles already emitted.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
                
            random1 = 1.0f - random.NextFloat() * 2.0f;
            // The two CosSin outputs for the jittered angle (in degrees) form a unit vector. The
            // transform may rotate and scale it, and the speed roll below turns it into the
            // initial velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float sina, out float cosa);
            particle->Direction.X = transform.A * sina + transform.B * cosa;
            particle->Direction.Y = transform.C * sina + transform.D * cosa;

            random1 = 1.0f - random.NextFloat() * 2.0f;
            float speed = (emitter.Speed + emitter.SpeedVariance * random1);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1;

            random1 = 1.0f - random.NextFloat() * 2.0f;
            // The starting width is read from keyframe 0, so KeyFrames needs at least one entry;
            // the NextKeyFrame call after seeding sets how it changes.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;
        }

        /// <summary>
        /// frameTime arrives in milliseconds and is converted to seconds. Particle clocks, emission
        /// intervals and physics steps all use seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            var inv_frame_time = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // ParticlesData stays pinned for the whole update, so the raw pointers remain valid
            // while slots are read, copied and written.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var buffer = (Particle1048648*)ptr;
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Gravity is scaled per axis by scale once per frame and shared with every
                // StepParticle call through this stack context.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                int i, j;
                // ParticlesCount can shrink inside the loop, so the bound is re-read on each pass.
                for (i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before the start of its target keyframe and
                    // is moved by the full frame; false means it crossed that boundary this frame.
                    if (ProcessLifeTime(&buffer[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(in layer.PhysicsEnvironment, context, &buffer[i], timeInSeconds);
                    else
                    {
                        // With no keyframe left, the last particle is copied into this slot and
                        // the count drops, so particle order is not kept. The i-- makes the moved
                        // particle get processed this frame too. If this was the last particle, it
                        // is copied onto itself and the loop ends.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer[i]))
                        {
                            layer.ParticlesCount--;
                            buffer[i] = buffer[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds the frame time again when i-- revisits this
                            // slot, so it is removed here. The clock ends unchanged but is now
                            // tested against the new keyframe, and several keyframes can be
                            // crossed in one frame this way.
                            buffer[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;
                // The effective cap is the smaller of ParticleLimit and Capacity. A negative
                // ParticleLimit wraps to a large uint and so ends up as Capacity.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;
                ref var env = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: each emitted particle uses up that
                // much accumulated time. A value of zero or less disables emission for all
                // contexts.
                float emissionRate = env.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (j = 0; j < layer.EmittersCount; j++)
                    {
                        ref var ch = ref contexts[j];
                        ch.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (ch.ElapsedTime < 0) continue;
                        // A Duration of -1 means no time limit; otherwise the context stops
                        // emitting once its clock passes Duration.
                        if (env.Duration == -1.0f || ch.ElapsedTime <= env.Duration)
                        {
                            // This is an optional emission window, given as fractions of the
                            // context's LifeTime; it is skipped for the default 0 to 1. Outside
                            // the window EmitCount is not touched, so no time builds up for a
                            // later burst.
                            if (env.StartEmitTimePercent != 0.0f || env.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = env.StartEmitTimePercent * ch.LifeTime;
                                float endEmitTime = env.EndEmitTimePercent * ch.LifeTime;
                                if (ch.ElapsedTime < startEmitTime || ch.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Example: EmissionRate 0.005, carried EmitCount 0.002 and a 0.016 s
                            // frame give 0.018. That makes three particles with leftovers 0.013,
                            // 0.008 and 0.003, and 0.003 is carried to the next frame.
                            float emitCount = ch.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover time is the new particle's age at the frame end.
                                // Divided by the frame time, it is also the factor that places the
                                // particle along the emitter path.
                                InitParticle(random, layer, ref ch, origin, transform, &buffer[layer.ParticlesCount], emitCount * inv_frame_time);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]);
                                // Ages the particle by its leftover time. If that passes keyframe
                                // boundaries, it keeps retargeting with no extra time until a span
                                // holds it. If the keyframes run out, the slot is not counted and
                                // the next particle reuses it.
                                bool kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&buffer[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Moves the particle by its leftover time; a particle born
                                    // 0.013 s before the frame end has travelled 0.013 s worth
                                    // when drawn.
                                    StepParticle(in layer.PhysicsEnvironment, context, &buffer[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // EmitCount can only still reach EmissionRate here when the particle
                            // cap stopped the loop. Taking the remainder drops whole intervals, so
                            // a backlog does not burst out once room frees up.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;
                            ch.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's clock and reports whether it is still before the start of
        /// keyframe KeyFrameIndex. That start is StartTimePercent times the particle's own
        /// LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1048648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Moves one particle by timeInSeconds. Width grows at DeltaSizeX, velocity takes the
        /// acceleration first, and then position moves with the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048648* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // Calculate the gravity vector
            Vector2D gravity = default;
            // Radial and tangential acceleration act along and across the particle's offset from
            // its emit point. The zero check avoids normalizing a zero vector, so a particle
            // exactly at its emit point feels only gravity.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D norm = default;
                Vector2D.Normalize(in particle->Position, out norm);
                // (norm.Y, -norm.X) is norm turned a quarter turn, which gives the tangential
                // axis.
                Vector2D implicitAccel = new Vector2D(norm.Y, -norm.X);
                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;
                implicitAccel.X *= particle->TangentialAccel;
                implicitAccel.Y *= particle->TangentialAccel;
                gravity.X = norm.X + implicitAccel.X;
                gravity.Y = norm.Y + implicitAccel.Y;
            }

            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;

            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the target to the next keyframe and sets per-second deltas, so that each flagged
        /// attribute goes from its current value to that keyframe's value plus variance by the
        /// keyframe's start. Returns false when the last keyframe is reached and no loop is
        /// allowed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048648* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A loop needs Loopback, at least two keyframes and a positive lifetime. Only the
                // index and clock restart; attribute values are kept, so the next deltas blend
                // from where the particle ended.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKf = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which attributes change during this
            // span; an unflagged attribute gets a zero delta and holds its value.
            ParticlesFlags flags = currentKf.UpdateFlags;
            particle->KeyFrameIndex++;

            float inv_timeDelta, rr;
            {
                ref KeyFrame2 kf = ref keyframes[particle->KeyFrameIndex];
                // This is the inverse of the time left until the target keyframe starts. Example:
                // LifeTime 2, StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, so the inverse
                // is 1.25; a width of 10 aiming at 20 gets DeltaSizeX 12.5 per second.
                inv_timeDelta = 1.0f / (kf.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    rr = 1.0f - random.NextFloat() * 2.0f;
                    particle->DeltaSizeX = (kf.Size.X + kf.SizeVariance.X * rr - particle->SizeX) * inv_timeDelta;
                }
                else
                    particle->DeltaSizeX = 0.0f;
            }
            return true;
        }
    }
}
