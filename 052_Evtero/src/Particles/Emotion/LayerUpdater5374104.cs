/*
 * Simulates one layer of keyframed particles that carry an alpha value, one size axis and an
 * animation frame, stored as packed records in a byte buffer. Update first ages every live
 * particle. It steps those still inside their keyframe segment, moves the others to their next
 * keyframe, and swap-removes any that have no keyframe left. It then emits new particles from each
 * emitter context at a fixed interval of seconds, placing each one where the emitter was when that
 * particle was due. InitParticle seeds a particle, NextKeyFrame sets per-second rates toward the
 * next keyframe, ProcessLifeTime finds where a segment ends, and StepParticle integrates those
 * rates and gravity. Every random draw comes from one shared generator, so the order of calls
 * decides which values each particle receives.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5374104 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reads ParticlesData as an array of these
        /// records, so the buffer's layout has to match this size.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5373960);

        /// <summary>
        /// Seeds the record at particle. delta is the share of the current frame that has passed
        /// since the particle was due: 0 means now and 1 means a whole frame ago. Only emitter and
        /// keyframe 0 values are set here. The rates toward the next keyframe come from
        /// NextKeyFrame, which Update calls straight after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5373960* particle, float delta)
        {
            Vector2D worldPosition;
            ref var emitter = ref layer.Emitter;

            // For a draw r between 0 and 1, 1 - 2r is a factor between -1 and 1, so each value
            // lands within its variance on either side of the base. For example, LifeTime 2 with
            // variance 0.5 gives 1.5 to 2.5 seconds.
            var randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomNumber;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // position
            Vector2D emitterTraveling;
            // Steps back along the emitter's last move: with delta 0.8 the particle starts 80% of
            // the way from Position toward PrevPosition. This spreads one frame's particles along
            // the emitter's path instead of stacking them on one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterTraveling);
            Vector2D.Multiply(in emitterTraveling, delta, out emitterTraveling);
            // EmitPosition stays fixed as the particle's anchor. Position is the offset that
            // StepParticle moves, and RenderPosition is always their sum.
            Vector2D.Add(in emitterContext.Position, in emitterTraveling, out (*particle).EmitPosition);

            // - emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out worldPosition);

            // - emitter position variance
            randomNumber = random.NextFloat();
            // 2r - 1 here mirrors the 1 - 2r used elsewhere; both spread the point by up to
            // PositionVariance.X on either side.
            worldPosition.X += ((randomNumber * 2.0f) - 1.0f) * emitter.PositionVariance.X;

            // - local position
            worldPosition.X += emitter.EmitterPosition.X - origin.X;

            // - emitter position variance
            randomNumber = random.NextFloat();
            // Y takes its own draw after X, so the two offsets vary independently.
            worldPosition.Y += ((randomNumber * 2.0f) - 1.0f) * emitter.PositionVariance.Y;

            // - local position
            worldPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * worldPosition.X + transform.B * worldPosition.Y;
            (*particle).Position.Y = transform.C * worldPosition.X + transform.D * worldPosition.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // direction
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            // The angle is in degrees, with variance on either side. As with the local offset
            // above, the unit vector from cos and sin goes through the 2x2 matrix A B C D, which
            // has no translation. The result is the velocity StepParticle applies, so its length
            // is whatever the matrix makes of a unit vector.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomNumber), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // color A
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomNumber;

            // size X
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomNumber;

            // frame
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomNumber;

            // frame speed
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomNumber;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds. Existing particles are processed before
        /// emission, so new particles age only by their time since birth and not by the whole
        /// frame.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 16 ms becomes 0.016 s.
            var timeInSeconds = frameTime * 0.001f;
            // Turns a new particle's age into a fraction of this frame for InitParticle, for
            // example 0.008 s of a 0.016 s frame gives 0.5.
            var deltaTimeInv = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pins the buffer so the pointer stays valid while both loops write records through
            // it.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5373960*)ptr;
                // A single context serves the whole frame: gravity is scaled once here and read by
                // every StepParticle call below, including those for new particles.
                var context = stackalloc PhysicsEnvironmentContext[1];
                (*context).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                // ParticlesCount is read again on each pass because removals shrink it inside the
                // loop.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime has already added the frame time whether it returns true or
                    // false.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    else
                    {
                        // The segment has ended. The particle either has no keyframe left and is
                        // removed, or it moves into its next segment and is checked again.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount -= 1;
                            // The last live record is copied into slot i, so order is not kept and
                            // live records stay packed from 0 to ParticlesCount - 1.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime added, because the retry after
                            // i-- adds it again; without this the particle would age twice in one
                            // frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is processed again. It holds either the record moved in from the
                        // end, which has not been updated this frame, or the same particle in its
                        // new segment, which may cross more than one keyframe in one frame.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of the configured limit and Capacity: limit 500 with
                // capacity 256 gives 256. A negative limit turns into a very large uint and is
                // clamped to Capacity too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the number of seconds between two particles, not a count per
                // second: emitCount gathers seconds and each particle spends one EmissionRate of
                // them.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        // Each context keeps its own clock, advanced even in frames where it does
                        // not emit.
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means no end. Otherwise the context emits only while
                        // its clock is at most Duration seconds.
                        if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped when it spans 0 to 1. With 0.25 to 0.75
                            // of a 4 s LifeTime, the context emits only from 1 s to 3 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                var emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                    continue;
                            }

                            // With EmissionRate 0.1, a carried EmitCount of 0.05 and a 0.25 s
                            // frame, the sum is 0.3 s. The loop then emits three particles with
                            // 0.2, 0.1 and 0 s left, and each left value is that particle's age at
                            // the end of the frame.
                            var emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * deltaTimeInv);
                                // This call must follow InitParticle: it moves the index from
                                // keyframe 0 to 1 and sets the rates StepParticle applies.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // A particle whose segment already ends within its birth
                                // offset moves on to its next keyframe as a live particle
                                // does, and it is dropped only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // Each retry ages by 0 because the age was already added once. The
                                // loop ends at a segment the particle has not yet passed, or when
                                // NextKeyFrame refuses.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept is not counted, so the next emission
                                // overwrites the same slot.
                                if (kept)
                                {
                                    // Stepped only by its own age, so particles emitted earlier in
                                    // the frame have moved further.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit stopped the loop. This reduces
                            // the backlog to less than one interval, so the extra time is dropped.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;
                            // The leftover seconds carry into the next frame.
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's clock and reports whether it is still before the start of
        /// keyframe KeyFrameIndex, which after NextKeyFrame is the segment's target. With LifeTime
        /// 2 and StartTimePercent 0.5, the segment ends at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5373960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Stores environment gravity multiplied by scale in the frame context, once per Update,
        /// for StepParticle to read.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
        }

        /// <summary>
        /// Moves every keyframed value by its per-second rate over timeInSeconds; RenderSizeX
        /// copies the new SizeX.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5373960* particle, float timeInSeconds)
        {
            // color A
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            // size X
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            // frame
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Gravity is the only acceleration. Velocity is updated before position: gravity Y of
            // -10 over 0.1 s first lowers Direction.Y by 1, and the new velocity times 0.1 then
            // moves the position.
            var acceleration = new Vector2D(0, 0);
            acceleration.X += context->Gravity.X * 1;
            acceleration.Y += context->Gravity.Y * 1;

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        }

        /// <summary>
        /// Moves the particle into the segment that ends at the next keyframe and sets rates that
        /// reach that keyframe's values at its start time. It returns false with the particle
        /// unchanged in three cases: it is at the last keyframe and looping is off, there are fewer
        /// than two keyframes, or LifeTime is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5373960* particle)
        {
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // On a loop the particle restarts at keyframe 0 with its clock at 0, and its
                // current values become the start of the new pass.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref var currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags come from the keyframe being left, not the one being approached.
            ParticlesFlags particlesFlags = currentKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // Inverse of the seconds left before the next keyframe starts. With StartTimePercent
            // 0.5 of LifeTime 2 at elapsed 0.4, 0.6 s remain; an alpha of 0.2 heading for 0.8 then
            // changes by 1.0 per second.
            float timeInv = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float randomNumber, value;

            // color A
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                // Each segment takes a fresh variance draw, so targets vary per particle and per
                // keyframe.
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                value = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = ((value + nextKeyFrame.ColorVariance.A * randomNumber) - (*particle).ColorA) * timeInv;
            }
            else
                (*particle).DeltaColorA = 0.0f;

            // size X
            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                // Same rule as alpha: the rate closes the gap from the current SizeX to the varied
                // target over the remaining time.
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomNumber) - (*particle).SizeX) * timeInv;
            }
            else
                (*particle).DeltaSizeX = 0.0f;

            // One draw serves both frame branches, so it is taken whether or not the Frame flag is
            // set.
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);

            // frame
            if ((particlesFlags & ParticlesFlags.Frame) != 0)
                (*particle).FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomNumber) - (*particle).Frame) * timeInv;
            else
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomNumber;

            return true;
        }
    }
}
