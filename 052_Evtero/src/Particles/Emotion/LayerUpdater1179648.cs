/*
 * Advances a keyframed particle layer of Particle1179648 records, packed in the ParticlesData byte
 * buffer. Each record has a fixed offset from its emit point, plus ColorA and SizeX values that
 * change linearly from keyframe to keyframe. Update ages the live particles first, then spawns new
 * ones per emitter context. Each spawn is set up by InitParticle and NextKeyFrame and aged by
 * ProcessLifeTime and StepParticle before it is counted. Removal keeps the live records packed at
 * the front of the buffer.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Variation description: Position, ColorA, SizeX
    /// </summary>
    public class LayerUpdater1179648 : LayerUpdater
    {
        public unsafe override int ParticleSize
        {
            get { return sizeof(Particle1179648); }
        }

        /// <summary>
        /// Sets lifetime, keyframe state, emit position, offset and keyframe-0 ColorA and SizeX for
        /// a record about to be spawned. NextKeyFrame sets the deltas later, and KeyFrames needs at
        /// least one entry.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179648* particle, float delta)
        {
            //Life time calculation
            ref Emitter emitter = ref layer.Emitter;
            float randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            //Position calculation
            Vector2D variance = default;
            // A delta of 0 puts EmitPosition at the emitter's current Position and a delta of 1
            // puts it at PrevPosition, so earlier spawns in a frame sit further back on the
            // emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D emitterPosition);
            Vector2D.Multiply(in emitterPosition, delta, out emitterPosition);
            Vector2D.Add(in emitterContext.Position, in emitterPosition, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D p);
            variance.X = random.NextFloat();
            // The jitter spans up to plus or minus PositionVariance on each axis, each from its
            // own random draw. The emitter position is then taken relative to origin.
            p.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;
            variance.Y = random.NextFloat();
            p.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, as rows (A, B) and (C, D), so it
            // turns and scales the offset. EmitPosition supplies the translation when
            // RenderPosition adds the two.
            particle->Position.X = (transform.A * p.X + transform.B * p.Y);
            particle->Position.Y = (transform.C * p.X + transform.D * p.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // should be in base
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // should be in base

            //Another calculation - keyframe part
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomVariance;

            //Another calculation - keyframe part
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;
        }

        /// <inheritdoc />
        public unsafe override void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds become seconds: a frameTime of 20 gives 0.02 s and a period of 50.
            float deltaSeconds = frameTime * 0.001f;
            float period = 1.0f / deltaSeconds;
            layer.ElapsedTime += deltaSeconds;
            // The buffer is pinned only inside this block, so no particle pointer taken from it
            // may outlive the block.
            fixed (byte* pData = layer.ParticlesData)
            {
                Particle1179648* particles = (Particle1179648*)pData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int k = 0; k < layer.ParticlesCount; k++)
                {
                    //Step: check timeout
                    if (ProcessLifeTime(&particles[k], layer.KeyFrames, deltaSeconds))
                    {
                        // Reached only while the particle, aged by deltaSeconds, is still before
                        // its target keyframe's start, so it just moves along its current deltas.
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[k], deltaSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[k]))
                        {
                            // Shrinking the count first makes ParticlesCount index the last live
                            // record, which is copied over this one.
                            layer.ParticlesCount--;
                            particles[k] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[k].ElapsedTime -= deltaSeconds;
                        }
                        // The loop revisits this slot so that the moved-in record, or the particle
                        // on its new keyframe, is also aged this frame.
                        k--;
                    }
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] contexts = layer.EmitterContexts;
                // The spawn limit is the smaller of ParticleLimit and Capacity, so emission never
                // pushes ParticlesCount past the layer's capacity.
                uint totalParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (totalParticleLimit > layer.Capacity)
                {
                    totalParticleLimit = (uint)layer.Capacity;
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int k = 0; k < layer.EmittersCount; k++)
                    {
                        ref EmitterContext context = ref contexts[k];
                        float time = (context.ElapsedTime += deltaSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;
                        // A Duration of -1 emits without end. Otherwise a context stops emitting
                        // once its elapsed time passes Duration, and its carry is then left
                        // unchanged.
                        if (environment.Duration == -1.0f || time <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1.0f)
                            {
                                float lifeTimeMin = environment.StartEmitTimePercent * context.LifeTime;
                                float lifeTimeMax = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < lifeTimeMin || context.ElapsedTime > lifeTimeMax)
                                {
                                    continue;
                                }
                            }
                            // Leftover seconds from earlier frames are added to this frame's time,
                            // and one particle spawns per emissionRate seconds of the total.
                            float lastLoopTime = context.EmitCount + deltaSeconds;
                            while (lastLoopTime >= emissionRate &&
                                layer.ParticlesCount < totalParticleLimit)
                            {
                                lastLoopTime -= emissionRate;
                                // After the subtraction, lastLoopTime is how long ago within this
                                // frame the particle was spawned. That value sets both its emit
                                // position and how far it is aged.
                                Particle1179648* particle = &particles[layer.ParticlesCount];
                                InitParticle(random, layer, ref context, in origin, in transform, particle, lastLoopTime * period);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, lastLoopTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                // Only a kept record raises ParticlesCount. An ended one is
                                // overwritten by the next spawn in the same slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particle, lastLoopTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            if (lastLoopTime >= emissionRate)
                            {
                                lastLoopTime %= emissionRate;
                            }
                            context.EmitCount = lastLoopTime;
                        }
                    }
                }
            }
        }

        //--FUNCTION KEYFRAME--
        protected unsafe bool ProcessLifeTime(Particle1179648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // With LifeTime 4 and a target keyframe StartTimePercent of 0.25, the particle stays
            // on its segment until ElapsedTime reaches 1. The threshold is recomputed from the
            // current KeyFrameIndex on each call.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        //--FUNCTION MAIN--
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179648* particle, float timeInSeconds)
        {
            // ColorA and SizeX move linearly by their per-second deltas, and RenderSizeX mirrors
            // SizeX. Position is not changed, so RenderPosition stays the emit point plus the
            // spawn offset.
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // should be in base
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // should be in base
        }

        /// <summary>
        /// Advances the particle one keyframe and sets deltas so that ColorA and SizeX reach the
        /// new keyframe's values, with variance, at its start time. Returns false when the particle
        /// ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179648* particle)
        {
            // At the last keyframe the particle dies unless Loopback restarts it from keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                //reset in auto mode
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            //calc deltas
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // The keyframe being left supplies the flags, so it decides which attributes change on
            // the coming segment.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float invDelta, randomVariance, keyframeVariation;
            // invDelta is one over the seconds left until the new keyframe. For example, LifeTime
            // 2, StartTimePercent 0.5 and ElapsedTime 0.4 give 1 / 0.6.
            ref KeyFrame2 updatedKeyFrame = ref keyframes[particle->KeyFrameIndex];
            /*  between actual and over actual time */
            invDelta = 1.0f / (updatedKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //colorA
            if ((updateFlags & ParticlesFlags.ColorA) != 0) /*used*/
            {
                randomVariance = (1.0f - random.NextFloat() * 2.0f);
                keyframeVariation = updatedKeyFrame.Color.A;
                particle->DeltaColorA = ((keyframeVariation + updatedKeyFrame.ColorVariance.A * randomVariance - particle->ColorA) * invDelta);
            }
            else
            {
                // An unflagged attribute gets a zero delta and holds its value through the
                // segment, and no random value is drawn for it.
                particle->DeltaColorA = 0.0f;
            }

            //sizeX
            if ((updateFlags & ParticlesFlags.SizeX) != 0) /*used*/
            {
                randomVariance = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((updatedKeyFrame.Size.X + updatedKeyFrame.SizeVariance.X * randomVariance - particle->SizeX) * invDelta);
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }
}
