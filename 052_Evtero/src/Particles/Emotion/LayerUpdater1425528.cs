/*
 * Advances one particle layer per frame: each particle has red, green and blue color, one size, a
 * rotation, and its own radial and tangential acceleration. The particles are stored as
 * Particle1425480 records inside the layer's byte buffer. Update first ages every live particle.
 * ProcessLifeTime adds the frame time and tests it against the current keyframe's start time.
 * StepParticle moves values and motion while the particle is short of that time, and NextKeyFrame
 * either retargets the particle at the following keyframe or lets it be replaced by the last
 * particle. Emission then runs per emitter context, building particles with InitParticle and
 * calling NextKeyFrame at once so each one starts with rates toward keyframe 1.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1425528 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record in layer.ParticlesData; Update indexes that buffer as an array
        /// of this struct.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle1425480);

        /// <summary>
        /// Fills a fresh particle from the emitter's base values, random variance and keyframe 0,
        /// and leaves it at keyframe 0 with zero age. It sets no Delta rate, so the caller must
        /// call NextKeyFrame before stepping it, or the rates left in the slot by an earlier
        /// particle would be used. delta is the leftover emission time divided by the frame time.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1425480* particle, float delta)
        {
            Vector2D offset, o, d;
            ref Emitter emitter = ref layer.Emitter;

            // Maps a draw to a symmetric factor: a draw of 0 gives 1, 0.5 gives 0, and draws near
            // 1 give nearly -1. For LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25, x is 0.5
            // and the lifetime is 2.25.
            float x = (1.0f - random.NextFloat() * 2.0f);

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D d1 = default;
            // Moves the spawn point from Position back toward PrevPosition by delta. With Position
            // (10,0), PrevPosition (0,0) and delta 0.25 it is (7.5,0), so particles owed earlier
            // in the frame, which have more leftover time, sit nearer the old position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out d1);
            Vector2D.Multiply(in d1, delta, out d1);
            Vector2D.Add(in emitterContext.Position, in d1, out (*particle).EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out o);

            // Each axis is jittered by up to its PositionVariance either way and shifted by
            // EmitterPosition minus origin. The result then goes through the transform rows (A, B)
            // and (C, D), so A=0, B=-1, C=1, D=0 turns an offset of (1,0) into (0,1). Position
            // holds only this offset, and RenderPosition adds EmitPosition to it.
            offset.X = random.NextFloat();
            o.X += (offset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            o.X += emitter.EmitterPosition.X - origin.X;

            offset.Y = random.NextFloat();
            o.Y += (offset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            o.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * (o.X) + transform.B * (o.Y);
            (*particle).Position.Y = transform.C * (o.X) + transform.D * (o.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Every property takes its own draw in a fixed order, so adding, removing or
            // reordering draws changes the values that all later properties and particles get from
            // the shared generator.
            x = 1.0f - random.NextFloat() * 2.0f;
            // The jittered angle in degrees is converted to radians for CosSin, and the pair is
            // rotated by the same transform and then scaled by the jittered speed, so Direction
            // ends up holding a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * x), out float s, out float t);

            (*particle).Direction.X = transform.A * (s) + transform.B * (t);
            (*particle).Direction.Y = transform.C * (s) + transform.D * (t);

            x = 1.0f - random.NextFloat() * 2.0f;
            d.X = (emitter.Speed + emitter.SpeedVariance * x);

            (*particle).Direction.X *= d.X;
            (*particle).Direction.Y *= d.X;

            // Radial and tangential accelerations are fixed per particle here, and StepParticle
            // applies them again at every step.
            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = (emitter.RadialAccel + emitter.RadialAccelVariance * x);

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = (emitter.TangentialAccel + emitter.TangentialAccelVariance * x);

            // The starting color, size and rotation come from keyframe 0 plus variance, so
            // KeyFrames must hold at least one entry.
            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * x;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds become seconds, so a frameTime of 16 gives ft 0.016. inv_ft turns
            // leftover emission time into a fraction of this frame.
            float ft = frameTime * 0.001f;
            float inv_ft = 1.0f / ft;

            layer.ElapsedTime += ft;

            // Pinning the byte array keeps the particle pointers valid while the array is read and
            // written as Particle1425480 records.
            fixed (byte* layerParticlesPtr = layer.ParticlesData)
            {
                Particle1425480* particles = (Particle1425480*)layerParticlesPtr;
                // The context lives on the stack for this call only; for this particle type
                // TransformPhysicsParameters writes nothing into it and StepParticle never reads
                // it.
                PhysicsEnvironmentContext* physContextPtr = stackalloc PhysicsEnvironmentContext[1];

                physContextPtr->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physContextPtr);

                var emitterContexts = layer.EmitterContexts;
                // New particles are written at index ParticlesCount, so the limit is capped at
                // Capacity to keep those writes inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the number of seconds between particles: each emitted
                // particle consumes one step of the accumulated time.
                float emissionStep = environment.EmissionRate;

                // Each live particle is aged by ft. If it is still short of its keyframe it is
                // stepped; otherwise it retargets or dies, and i-- makes the same slot run again.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, ft))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physContextPtr, &particles[i], ft);
                    }
                    else
                    {
                        // A dying particle is overwritten by the last one, so order is not kept
                        // and the moved particle is handled in this slot. After a keyframe change
                        // ft is subtracted because the rerun adds it again; with Loopback the
                        // reset age of 0 becomes -ft and then 0.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                            particles[i] = particles[--layer.ParticlesCount];
                        else
                            particles[i].ElapsedTime -= ft;

                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // A step of zero would never drain emitCount, so emission runs only for a positive
                // rate.
                if (emissionStep > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += ft;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        // A Duration of -1 lets the context emit without end; otherwise it stops
                        // once its elapsed time passes Duration.
                        if ((environment.Duration == -1.0f) ||
                            emitterContext.ElapsedTime <= environment.Duration)
                        {
                            float emitCount;

                            // The percentages limit emission to a window within the context's
                            // LifeTime, and the defaults 0 and 1 skip the check. A skipped frame
                            // leaves EmitCount as it is, so no backlog builds up outside the
                            // window.
                            if (environment.StartEmitTimePercent != 0.0f ||
                                environment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                // skip
                                if (emitterContext.ElapsedTime < startEmitTime ||
                                    emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Owed time carries over between frames. With a step of 0.05, a
                            // carried 0.04 and ft 0.016, emitCount is 0.056, one particle is made
                            // and 0.006 remains.
                            emitCount = emitterContext.EmitCount + ft;

                            while (emitCount >= emissionStep &&
                                   layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionStep;
                                // The leftover emitCount serves both as the particle's age within
                                // this frame and, through inv_ft, as its place along the emitter's
                                // path: 0.006 / 0.016 gives delta 0.375.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inv_ft);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept leaves ParticlesCount unchanged, so
                                // the next particle reuses its slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physContextPtr, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This holds only when the particle limit stopped the loop. The
                            // backlog is cut to below one step, so a slot that frees up later does
                            // not release a burst: 0.13 with a step of 0.05 becomes 0.03.
                            if (emitCount >= emissionStep)
                                emitCount %= emissionStep;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and returns whether it is still before its target
        /// keyframe's start, StartTimePercent times LifeTime; false means NextKeyFrame must run.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1425480* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return ((*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Each value moves by the per-second rate that NextKeyFrame set. Then the velocity takes
        /// the acceleration before the position takes the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1425480* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            Vector2D force = Vector2D.Zero;

            Vector2D radial = Vector2D.Zero;
            Vector2D tangential = Vector2D.Zero;

            // Radial and tangential force need a direction from the emit point, so at an offset of
            // exactly zero the force stays zero. For Position (3,4), radial is (0.6,0.8) and
            // tangential is (0.8,-0.6); with RadialAccel 10 and TangentialAccel 5 the force is
            // (10,5).
            if (((*particle).Position.X != 0.0f) || ((*particle).Position.Y != 0.0f))
            {
                Vector2D.Normalize(in (*particle).Position, out radial);

                tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                force.X = (radial.X + tangential.X);
                force.Y = (radial.Y + tangential.Y);
            }

            (*particle).Direction.X += force.X * timeInSeconds;
            (*particle).Direction.Y += force.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        }

        /// <summary>
        /// Retargets the particle at the next keyframe and returns false only when the particle
        /// must die. Every value whose flag is off gets a zero rate and stays where it is.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1425480* particle)
        {
            // At the last key frame the particle dies unless Loopback restarts it at key frame 0
            // with elapsed time reset. A particle with no lifetime dies even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // The flags are read before the index moves, so they belong to the keyframe the
            // particle is leaving.
            ref KeyFrame2 prevKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float throwOut, inv_diff, x;

            ref KeyFrame2 keyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // inv_diff is one over the time left until the new keyframe starts, so each rate
            // brings its value to the jittered target exactly then. For LifeTime 2,
            // StartTimePercent 0.5, an age of 0.2 and ColorR going from 0.2 to 1.0, inv_diff is
            // 1.25 and DeltaColorR is 1.0 per second.
            inv_diff = 1.0f / (keyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                float color_r = keyFrame.Color.R;
                (*particle).DeltaColorR = ((color_r + keyFrame.ColorVariance.R * throwOut) - (*particle).ColorR) * inv_diff;
            }
            else
                (*particle).DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                float color_g = keyFrame.Color.G;
                (*particle).DeltaColorG = ((color_g + keyFrame.ColorVariance.G * throwOut) - (*particle).ColorG) * inv_diff;
            }
            else
                (*particle).DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                float color_b = keyFrame.Color.B;
                (*particle).DeltaColorB = ((color_b + keyFrame.ColorVariance.B * throwOut) - (*particle).ColorB) * inv_diff;
            }
            else
                (*particle).DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = ((keyFrame.Size.X + keyFrame.SizeVariance.X * throwOut) - (*particle).SizeX) * inv_diff;
            }
            else
                (*particle).DeltaSizeX = 0.0f;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaRotate = ((keyFrame.Rotate + keyFrame.RotateVariance * throwOut) - (*particle).Rotate) * inv_diff;
            }
            else
                (*particle).DeltaRotate = 0.0f;

            return true;
        }
    }
}
