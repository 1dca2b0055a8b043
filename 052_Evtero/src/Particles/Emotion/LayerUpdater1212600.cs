/*
 * Steps one particle layer each frame. Living particles are aged and then moved, handed to their
 * next keyframe or dropped, and then each emitter context spawns particles at a fixed period while
 * the particle limit allows. Particles are Particle1212424 structs packed in the layer's byte
 * buffer, which Update pins and indexes by pointer. ProcessLifeTime ages a particle, StepParticle
 * integrates colour G, colour A, X size and gravity motion, and NextKeyFrame computes per-second
 * deltas once a keyframe's start time is reached. A new slot is filled by InitParticle and aimed
 * at keyframe 1 by NextKeyFrame before it is counted.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1212600 : LayerUpdater
    {
        /// <summary>
        /// Stride of one particle: Update treats the layer's byte buffer as an array of
        /// Particle1212424, so this must match what the buffer holds.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1212424);

        /// <summary>
        /// Writes a new particle's random lifetime, emit point, offset, velocity and keyframe 0
        /// values into the slot; deltas are left to the NextKeyFrame call that follows. delta says
        /// how far back along the emitter's path, as a fraction of the frame, the spawn happened.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1212424* particle,
            float delta)
        {
            // generate random values
            float r1, r2;

            // save the emitter to reduce references count
            ref Emitter emitter = ref layer.Emitter;

            // generate lifetime
            r1 = 1.0f - random.NextFloat() * 2.0f;
            // Each 1 - 2·NextFloat() factor maps a value in [0,1] to [-1,1], so a variance is a
            // symmetric spread: a LifeTime of 3 with variance 1 gives 2 to 4.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r1;

            // init fields
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // generate start position using emit motion
            Vector2D emitPosition;
            // Interpolates from Position toward PrevPosition by delta: 0 gives Position and 0.5
            // the midpoint, so spawns within one frame are spread along the emitter's motion.
            emitPosition.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
            emitPosition.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;
            emitPosition.X *= delta;
            emitPosition.Y *= delta;
            particle->EmitPosition.X = emitterContext.Position.X + emitPosition.X;
            particle->EmitPosition.Y = emitterContext.Position.Y + emitPosition.Y;

            // generate start position using emitter function and add variance and origin
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);
            // Adds up to ±PositionVariance per axis to the emitter function's point and expresses
            // it relative to origin.
            r1 = random.NextFloat();
            position.X += (r1 * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            r2 = random.NextFloat();
            position.Y += (r2 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // transform position using matrix
            particle->Position.X = position.X * transform.A + position.Y * transform.B;
            particle->Position.Y = position.X * transform.C + position.Y * transform.D;

            // init render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // The drawn point is EmitPosition, which is not transformed, plus the offset mapped by
            // the matrix, where A and B give X and C and D give Y.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // generate angle and speed
            r1 = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r1),
                out float vx,
                out float vy);
            // The unit vector from the degree angle is mapped by the same matrix and then
            // multiplied by a random speed, so Direction is a velocity in units per second.
            particle->Direction.X = vx * transform.A + vy * transform.B;
            particle->Direction.Y = vx * transform.C + vy * transform.D;
            r1 = 1.0f - random.NextFloat() * 2.0f;
            float s = emitter.Speed + emitter.SpeedVariance * r1;
            particle->Direction.X *= s;
            particle->Direction.Y *= s;

            // init color g
            r1 = 1.0f - random.NextFloat() * 2.0f;
            // Starting colour G, colour A and size are read from keyframe 0 plus its spread, so
            // the layer needs at least one keyframe.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r1;

            // init color a
            r1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r1;

            // init size
            r1 = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r1;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds. Existing particles are stepped first and
        /// emission comes second, so fresh particles are aged only by their own leftover time.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // convert frame time from milliseconds to seconds
            float timeInSeconds = frameTime * 1e-3f;
            // Converts leftover spawn time into InitParticle's delta; a 20 ms frame gives 50, so
            // 0.01 s left gives 0.5.
            float spawnSecondsInv = 1.0f / timeInSeconds;

            // update elapsed time
            layer.ElapsedTime += timeInSeconds;

            // transform physics constants by scale
            fixed(byte* rawParticlesPointer = layer.ParticlesData)
            {
                // Indexing through this pointer is unchecked, so ParticlesCount has to stay inside
                // the buffer; emission keeps it below the capped limit.
                Particle1212424* particlesPointer = (Particle1212424*)rawParticlesPointer;

                // One stack context hands this frame's layer time and scaled gravity to every
                // StepParticle call.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for(int i = 0; i < layer.ParticlesCount; i++)
                    if(ProcessLifeTime(particlesPointer + i, layer.KeyFrames, timeInSeconds))
                        StepParticle(layer.PhysicsEnvironment, context, particlesPointer + i, timeInSeconds);
                    else
                    {
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + i))
                        {
                            // The last particle, not yet processed this frame, is copied over the
                            // dead one, and the i-- below makes the loop visit it in this slot;
                            // order is not preserved.
                            layer.ParticlesCount--;
                            particlesPointer[i] = particlesPointer[layer.ParticlesCount];
                        }
                        else
                        {
                            // The step is taken off so that the repeated ProcessLifeTime call
                            // restores the age while testing it against the new keyframe; after a
                            // Loopback the age goes from 0 to minus the step and back to 0.
                            particlesPointer[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Uses the smaller of ParticleLimit and Capacity; a negative ParticleLimit turns
                // into a large unsigned value here and so ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                var parameters = layer.EmitterEnvironment;
                float emissionRate = parameters.EmissionRate;
                // emissionRate is the time between spawns in seconds; at zero or below nothing is
                // emitted, though living particles are still updated.
                if(emissionRate > 0.0f)
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if(emitterElapsedTime < 0)
                            continue;

                        // A Duration of -1 disables the limit; otherwise a context stops emitting
                        // once its own time exceeds Duration.
                        if(parameters.Duration != -1.0f &&
                            emitterElapsedTime > parameters.Duration)
                            continue;

                        // The window is only checked when it is narrower than 0 to 1; 0.5 to 1
                        // with a LifeTime of 4 emits only from 2 s to 4 s.
                        if(parameters.StartEmitTimePercent != 0.0f ||
                            parameters.EndEmitTimePercent != 1.0f)
                        {
                            float minTime = parameters.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTime = parameters.EndEmitTimePercent * emitterContext.LifeTime;
                            if(emitterContext.ElapsedTime < minTime || emitterContext.ElapsedTime > maxTime)
                                continue;
                        }

                        // EmitCount holds time not yet spent on spawns. Example: 0.006 carried, a
                        // 16 ms frame and period 0.01 spawn at 0.012 left (delta 0.75) and 0.002
                        // left (delta 0.125), and 0.002 is stored.
                        float remainingTime = emitterContext.EmitCount + timeInSeconds;
                        while(remainingTime >= emissionRate &&
                            layer.ParticlesCount < particleLimit)
                        {
                            remainingTime -= emissionRate;
                            this.InitParticle(
                                random,
                                layer,
                                ref emitterContext,
                                origin,
                                transform,
                                particlesPointer + layer.ParticlesCount,
                                remainingTime * spawnSecondsInv);

                            this.NextKeyFrame(
                                random,
                                layer.Emitter,
                                layer.KeyFrames,
                                particlesPointer + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, remainingTime);
                            // The retest uses a step of 0 so no extra time is added. With a single
                            // keyframe starting at 0 and no Loopback, NextKeyFrame returns false
                            // and the slot is reused by the next spawn.
                            while (!kept && this.NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, 0);
                            if(kept)
                            {
                                // Stepping by the leftover time makes particles spawned earlier in
                                // the frame travel further, matching emit points further back
                                // along the path.
                                this.StepParticle(
                                    layer.PhysicsEnvironment,
                                    context,
                                    particlesPointer + layer.ParticlesCount,
                                    remainingTime);

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit stopped the loop; whole periods are
                        // discarded and the fraction kept, so 0.027 with period 0.01 becomes 0.007
                        // and spawns do not pile up while full.
                        if(remainingTime >= emissionRate)
                            remainingTime %= emissionRate;

                        emitterContext.EmitCount = remainingTime;
                    }
            }
        }

        /// <summary>
        /// Adds the step to the age and reports whether the particle is still before the start of
        /// its target keyframe: with LifeTime 4 and that keyframe at 0.25, true until the age
        /// reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle1212424* particle,
            KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is the only environment value used, scaled by the layer scale, and
            // StepParticle applies it as the only acceleration.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Colour and size change linearly by their deltas, then gravity updates the velocity
        /// before the position moves by the new velocity: gravity Y of 10 over 0.1 s gives a
        /// velocity of 1 and a move of 0.1.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle1212424* particle,
            float timeInSeconds)
        {
            // interpolate particle parameters
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // calculate acceleration
            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // update particle speed
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // update particle position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // update render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Hands the particle to the following keyframe, setting deltas so each flagged value lands
        /// on that keyframe's value plus a new random spread exactly at its start time.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1212424* particle)
        {
            // Last keyframe: die unless Loopback, which restarts at keyframe 0 with age 0. A
            // particle with no lifetime dies even with Loopback.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var prev = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and decide what animates over the coming
            // interval; an unflagged value gets a delta of 0 and stays put.
            ParticlesFlags mask = prev.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time until the next keyframe starts: LifeTime 4, next start 0.5
            // and age 1 give 1 s, so ColorG going from 0.2 to 0.8 gets 0.6 per second.
            float deltaTimeInv = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // interpolate color g
            if((mask & ParticlesFlags.ColorG) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                float v = next.Color.G;
                particle->DeltaColorG = (v + next.ColorVariance.G * r - particle->ColorG) * deltaTimeInv;
            }
            else
                particle->DeltaColorG = 0.0f;

            // interpolate color a
            if((mask & ParticlesFlags.ColorA) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                float v = next.Color.A;
                particle->DeltaColorA = (v + next.ColorVariance.A * r - particle->ColorA) * deltaTimeInv;
            }
            else
                particle->DeltaColorA = 0.0f;

            // interpolate size x
            if((mask & ParticlesFlags.SizeX) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * r - particle->SizeX) * deltaTimeInv;
            }
            else
                particle->DeltaSizeX = 0.0f;

            return true;
        }
    }
}
