/*
 * Advances one particle layer per frame: each particle has blue and alpha color, one size, a
 * rotation and an animation frame, and is pulled by gravity. The particles are stored as
 * Particle5701640 records in the layer's byte buffer. Update ages every live particle with
 * ProcessLifeTime, moves it with StepParticle while it is short of its current keyframe, and
 * otherwise lets NextKeyFrame retarget it or remove it by swapping in the last particle.
 * TransformPhysicsParameters fills a per-call context with scaled gravity before any stepping.
 * Emission then builds particles per emitter context with InitParticle followed at once by
 * NextKeyFrame.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater5701816 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record in layer.ParticlesData, which Update indexes as an array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle5701640);

        /// <summary>
        /// Builds a particle from the emitter's values, random variance and keyframe 0 at age zero;
        /// it sets no Delta rate, so NextKeyFrame must run before the particle is stepped. delta is
        /// the leftover emission time divided by the frame time.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5701640* particle, float delta)
        {
            Vector2D offset, o, d;
            ref Emitter emitter = ref layer.Emitter;

            // A draw of 0 gives a factor of 1, 0.5 gives 0, and draws near 1 give nearly -1, so
            // each variance spreads evenly around its base value.
            float x = (1.0f - random.NextFloat() * 2.0f);

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D d1 = default;
            // Places the spawn point between Position and PrevPosition: with Position (4,4),
            // PrevPosition (0,0) and delta 0.5 it is (2,2). Particles that are older within this
            // frame sit nearer the old position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out d1);
            Vector2D.Multiply(in d1, delta, out d1);
            Vector2D.Add(in emitterContext.Position, in d1, out (*particle).EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out o);

            // Each axis is jittered by up to PositionVariance either way and shifted by
            // EmitterPosition minus origin. The offset is then mapped by the transform rows (A, B)
            // and (C, D) into Position, which RenderPosition adds to EmitPosition.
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

            // The jittered angle in degrees goes to CosSin after conversion to radians. The pair
            // is rotated by the transform and scaled by the jittered speed, so Direction holds a
            // velocity.
            x = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * x), out float s, out float t);

            (*particle).Direction.X = transform.A * (s) + transform.B * (t);
            (*particle).Direction.Y = transform.C * (s) + transform.D * (t);

            x = 1.0f - random.NextFloat() * 2.0f;
            d.X = (emitter.Speed + emitter.SpeedVariance * x);

            (*particle).Direction.X *= d.X;
            (*particle).Direction.Y *= d.X;

            // The draws are taken in a fixed order, so adding or reordering one shifts the values
            // every later property and particle receives from the generator.
            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * x;
            // The starting frame comes from keyframe 0, and FrameSpeed is the per-second frame
            // rate that StepParticle adds. NextKeyFrame replaces that rate right after this call.
            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * x);
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // ft is frameTime scaled by 0.001, so a frameTime of 20 gives 0.02 seconds; inv_ft
            // converts leftover emission time into a fraction of the frame.
            float ft = frameTime * 0.001f;
            float inv_ft = 1.0f / ft;

            layer.ElapsedTime += ft;

            fixed (byte* layerParticlesPtr = layer.ParticlesData)
            {
                Particle5701640* particles = (Particle5701640*)layerParticlesPtr;
                // A stack context for this call only; it carries scaled gravity from
                // TransformPhysicsParameters to every StepParticle call below.
                PhysicsEnvironmentContext* physContextPtr = stackalloc PhysicsEnvironmentContext[1];

                physContextPtr->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physContextPtr);

                var emitterContexts = layer.EmitterContexts;
                // Capped at Capacity because new particles are written at index ParticlesCount in
                // the pinned buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionStep = environment.EmissionRate;

                // A particle past its keyframe either retargets or is replaced by the last
                // particle, and i-- reruns the slot. ft is subtracted after a retarget so the
                // rerun's ProcessLifeTime does not age the particle twice.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, ft))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physContextPtr, &particles[i], ft);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                            particles[i] = particles[--layer.ParticlesCount];
                        else
                            particles[i].ElapsedTime -= ft;

                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // A zero step would never drain the accumulated time, so emission requires a
                // positive rate.
                if (emissionStep > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += ft;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        if ((environment.Duration == -1.0f) ||
                            emitterContext.ElapsedTime <= environment.Duration)
                        {
                            float emitCount;

                            // Emission is limited to a window of StartEmitTimePercent to
                            // EndEmitTimePercent of the context's LifeTime, and frames outside it
                            // add nothing to EmitCount.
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

                            // With a step of 0.1, a carried 0.09 and ft 0.02, emitCount is 0.11:
                            // one particle is made with 0.01 left, which is its age and gives
                            // delta 0.5.
                            emitCount = emitterContext.EmitCount + ft;

                            while (emitCount >= emissionStep &&
                                   layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionStep;
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * inv_ft);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is advanced by its leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physContextPtr, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the particle limit ended the loop; the backlog is
                            // cut below one step so that no burst follows once space frees up.
                            if (emitCount >= emissionStep)
                                emitCount %= emissionStep;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before its target keyframe's
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5701640* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return ((*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is combined with the layer scale once per Update rather than once per
            // particle.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Values move by their per-second rates, and Frame moves by FrameSpeed. Gravity is the
        /// only force; it changes the velocity first, and the new velocity then moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5701640* particle, float timeInSeconds)
        {
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D force = Vector2D.Zero;

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            (*particle).Direction.X += force.X * timeInSeconds;
            (*particle).Direction.Y += force.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        }

        /// <summary>
        /// Retargets the particle at the next keyframe and returns false only when it must die. The
        /// flags of the keyframe being left decide which values get a rate toward the new one; the
        /// others get a zero rate.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5701640* particle)
        {
            // Past the last key frame, a particle either dies, or with Loopback restarts at key
            // frame 0 with its elapsed time reset. A particle with no lifetime dies even with
            // Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float throwOut, inv_diff, x;

            ref KeyFrame2 keyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // One over the time left until the new keyframe starts, so each rate reaches its
            // target exactly then. For LifeTime 4, StartTimePercent 0.5 and an age of 1, inv_diff
            // is 0.5, and ColorA going from 0 to 1 gets DeltaColorA 0.5.
            inv_diff = 1.0f / (keyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                float color_b = keyFrame.Color.B;
                (*particle).DeltaColorB = ((color_b + keyFrame.ColorVariance.B * throwOut) - (*particle).ColorB) * inv_diff;
            }
            else
                (*particle).DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                throwOut = 1.0f - random.NextFloat() * 2.0f;
                float color_a = keyFrame.Color.A;
                (*particle).DeltaColorA = ((color_a + keyFrame.ColorVariance.A * throwOut) - (*particle).ColorA) * inv_diff;
            }
            else
                (*particle).DeltaColorA = 0.0f;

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

            // This draw is taken whether or not the Frame flag is set, so the generator advances
            // by the same count on both paths.
            throwOut = 1.0f - random.NextFloat() * 2.0f;

            // With the Frame flag, FrameSpeed is set so Frame reaches the jittered target frame at
            // the keyframe time. Without it, a fresh speed is rolled from the emitter's FrameSpeed
            // and variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((keyFrame.Frame + keyFrame.FrameVariance * throwOut) - (*particle).Frame) * inv_diff;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * throwOut;
            }

            return true;
        }
    }
}
