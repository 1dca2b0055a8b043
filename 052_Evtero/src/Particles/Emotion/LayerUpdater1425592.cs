/*
 * Updates one particle layer per frame. Living particles are aged, then moved, passed to their
 * next keyframe or removed, and after that each emitter context spawns particles at a fixed period
 * until the particle limit is reached. Particles are Particle1425416 structs in the layer's byte
 * buffer, which Update pins and walks by pointer. ProcessLifeTime ages a particle, StepParticle
 * integrates colours R, G and B, X size, rotation and gravity motion, and NextKeyFrame sets
 * per-second deltas when a keyframe's start time arrives. A spawned slot gets InitParticle, then
 * NextKeyFrame toward keyframe 1, before it is counted.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1425592 : LayerUpdater
    {
        /// <summary>
        /// Stride of one particle: Update reads the layer's byte buffer as consecutive
        /// Particle1425416 structs, so this must match the struct the buffer holds.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1425416);

        /// <summary>
        /// Fills a fresh slot with a random lifetime, emit point, offset and velocity plus the
        /// keyframe 0 colour, size and rotation, leaving deltas to the NextKeyFrame call that
        /// follows. delta is the fraction of the frame by which the spawn lies back along the
        /// emitter's path.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle1425416* particle,
            float delta)
        {
            // generate random values
            float r1, r2;

            // save the emitter to reduce references count
            ref Emitter emitter = ref layer.Emitter;

            // generate lifetime
            r1 = 1.0f - random.NextFloat() * 2.0f;
            // Each 1 - 2·NextFloat() factor turns a value in [0,1] into [-1,1], so every variance
            // is a symmetric spread: LifeTime 2 with variance 0.5 gives 1.5 to 2.5.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r1;

            // init fields
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // generate start position using emit motion
            Vector2D emitPosition;
            // Moves from Position toward PrevPosition by delta: 0 gives Position and 0.25 a
            // quarter of the way back, so one frame's spawns line up along the emitter's path.
            emitPosition.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
            emitPosition.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;
            emitPosition.X *= delta;
            emitPosition.Y *= delta;
            particle->EmitPosition.X = emitterContext.Position.X + emitPosition.X;
            particle->EmitPosition.Y = emitterContext.Position.Y + emitPosition.Y;

            // generate start position using emitter function and add variance and origin
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);
            // The emitter function's point gets up to ±PositionVariance of jitter per axis and is
            // placed relative to origin.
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
            // The drawn point is the untransformed EmitPosition plus the offset mapped by the 2×2
            // matrix, where A and B give X and C and D give Y.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // generate angle and speed
            r1 = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r1),
                out float vx,
                out float vy);
            // The unit direction from the degree angle is mapped by the same matrix and then
            // scaled by a random speed, so Direction is a velocity in units per second.
            particle->Direction.X = vx * transform.A + vy * transform.B;
            particle->Direction.Y = vx * transform.C + vy * transform.D;
            r1 = 1.0f - random.NextFloat() * 2.0f;
            float s = emitter.Speed + emitter.SpeedVariance * r1;
            particle->Direction.X *= s;
            particle->Direction.Y *= s;

            // init color r
            r1 = 1.0f - random.NextFloat() * 2.0f;
            // All starting values come from keyframe 0 plus its spread, so the layer needs at
            // least one keyframe.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r1;

            // init color g
            r1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r1;

            // init color b
            r1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r1;

            // init size
            r1 = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r1;

            // init rotation
            r1 = 1.0f - random.NextFloat() * 2.0f;
            // Rotation starts at keyframe 0's value with its own spread; afterwards only keyframe
            // deltas change it, as StepParticle applies no angular physics.
            particle->Rotate = layer.KeyFrames[0].Rotate +
                layer.KeyFrames[0].RotateVariance * r1;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds. Particles already alive are handled before
        /// emission, so new ones are aged only by their own leftover time.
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
            // Maps leftover spawn time to InitParticle's delta: at 16 ms this is 62.5, so 0.004 s
            // left gives 0.25.
            float spawnSecondsInv = 1.0f / timeInSeconds;

            // update elapsed time
            layer.ElapsedTime += timeInSeconds;

            // transform physics constants by scale
            fixed(byte* rawParticlesPointer = layer.ParticlesData)
            {
                // Pointer access is unchecked, so ParticlesCount must stay within the buffer; the
                // emission loop keeps it below the capped limit.
                Particle1425416* particlesPointer = (Particle1425416*)rawParticlesPointer;

                // One stack context passes this frame's layer time and scaled gravity to every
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
                            // The last particle, not yet processed, replaces the dead one, and the
                            // i-- below makes the loop visit it in this slot; particle order is
                            // not kept.
                            layer.ParticlesCount--;
                            particlesPointer[i] = particlesPointer[layer.ParticlesCount];
                        }
                        else
                        {
                            // The step is subtracted so the repeated ProcessLifeTime call adds it
                            // back, testing the unchanged age against the new keyframe; after a
                            // Loopback the age goes from 0 to minus the step and back to 0.
                            particlesPointer[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The limit is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // becomes a large unsigned value in this cast and so ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                var parameters = layer.EmitterEnvironment;
                float emissionRate = parameters.EmissionRate;
                // emissionRate is the period between spawns in seconds; at zero or below no
                // context emits, while living particles still update.
                if(emissionRate > 0.0f)
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if(emitterElapsedTime < 0)
                            continue;

                        // A Duration of -1 means no limit; otherwise emission ends once the
                        // context's own time passes Duration.
                        if(parameters.Duration != -1.0f &&
                            emitterElapsedTime > parameters.Duration)
                            continue;

                        // The window is checked only when it is not the full 0 to 1 range; 0.2 to
                        // 0.8 with a LifeTime of 5 emits only between 1 s and 4 s.
                        if(parameters.StartEmitTimePercent != 0.0f ||
                            parameters.EndEmitTimePercent != 1.0f)
                        {
                            float minTime = parameters.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTime = parameters.EndEmitTimePercent * emitterContext.LifeTime;
                            if(emitterContext.ElapsedTime < minTime || emitterContext.ElapsedTime > maxTime)
                                continue;
                        }

                        // EmitCount carries unspent time between frames. Example: 0.006 carried, a
                        // 16 ms frame and period 0.01 spawn with 0.012 left (delta 0.75) and 0.002
                        // left (delta 0.125), then 0.002 is stored.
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

                            // The new particle is aged by its spawn offset at once. If that time
                            // passes a keyframe, the particle moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, remainingTime);
                            // The retest uses a step of 0 so no time is added twice. With a single
                            // keyframe starting at 0 and no Loopback, NextKeyFrame returns false
                            // and the slot is left for the next spawn to overwrite.
                            while (!kept && this.NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particlesPointer + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlesPointer + layer.ParticlesCount, layer.KeyFrames, 0);
                            if(kept)
                            {
                                // Stepping by the leftover time only makes earlier spawns in the
                                // frame travel further, matching their emit point further back.
                                this.StepParticle(
                                    layer.PhysicsEnvironment,
                                    context,
                                    particlesPointer + layer.ParticlesCount,
                                    remainingTime);

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the loop stopped at the limit; whole periods are dropped
                        // and the fraction kept, so 0.035 with period 0.01 becomes 0.005 and
                        // spawns do not pile up while the layer is full.
                        if(remainingTime >= emissionRate)
                            remainingTime %= emissionRate;

                        emitterContext.EmitCount = remainingTime;
                    }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of the keyframe it is
        /// heading to: with LifeTime 2 and that keyframe at 0.5, true until the age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle1425416* particle,
            KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Only gravity is taken from the environment, scaled by the layer scale; StepParticle
            // uses it as the only acceleration.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Colours, size and rotation change linearly by the deltas from NextKeyFrame, then gravity
        /// updates the velocity before the position uses it: gravity Y of 10 over 0.1 s gives a
        /// velocity of 1 and a move of 0.1.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle1425416* particle,
            float timeInSeconds)
        {
            // interpolate particle parameters
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotation advances by its keyframe delta only and is not tied to the particle's
            // direction of travel.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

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
        /// Aims the particle at the following keyframe, setting deltas so each flagged value
        /// reaches that keyframe's value plus a fresh spread exactly at its start time.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1425416* particle)
        {
            // The last keyframe has no successor. Without Loopback, or with no lifetime, the
            // particle dies; with it, it restarts at keyframe 0 with its age reset.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var prev = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which of the five values animate until
            // the next one; unflagged values get a delta of 0 and hold.
            ParticlesFlags mask = prev.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var next = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the next keyframe: LifeTime 2, next start 0.5 and
            // age 0 give 1 s, so ColorB going from 1 to 0 gets -1 per second.
            float deltaTimeInv = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // interpolate color r
            if((mask & ParticlesFlags.ColorR) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                float v = next.Color.R;
                particle->DeltaColorR = (v + next.ColorVariance.R * r - particle->ColorR) * deltaTimeInv;
            }
            else
                particle->DeltaColorR = 0.0f;

            // interpolate color g
            if((mask & ParticlesFlags.ColorG) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                float v = next.Color.G;
                particle->DeltaColorG = (v + next.ColorVariance.G * r - particle->ColorG) * deltaTimeInv;
            }
            else
                particle->DeltaColorG = 0.0f;

            // interpolate color b
            if((mask & ParticlesFlags.ColorB) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                float v = next.Color.B;
                particle->DeltaColorB = (v + next.ColorVariance.B * r - particle->ColorB) * deltaTimeInv;
            }
            else
                particle->DeltaColorB = 0.0f;

            // interpolate size x
            if((mask & ParticlesFlags.SizeX) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * r - particle->SizeX) * deltaTimeInv;
            }
            else
                particle->DeltaSizeX = 0.0f;

            // interpolate rotate
            if((mask & ParticlesFlags.Rotate) != 0)
            {
                float r = 1.0f - random.NextFloat() * 2.0f;
                // Rotation is interpolated like the other values: from 0 toward a target of 90
                // over 0.5 s gives a DeltaRotate of 180 per second.
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * r - particle->Rotate) * deltaTimeInv;
            }
            else
                particle->DeltaRotate = 0.0f;

            return true;
        }
    }
}
