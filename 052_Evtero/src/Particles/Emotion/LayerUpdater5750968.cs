/*
 * Runs a layer of keyframed particles that carry red, green, blue and alpha, one size axis, a
 * rotation and an animation frame, packed as records in a byte buffer. Each Update first ages the
 * live particles. It steps those still inside a keyframe segment, moves the rest to their next
 * keyframe, and swap-removes the ones that have run out of keyframes. Then each emitter context
 * releases particles at a fixed spacing in seconds. InitParticle gives a particle its starting
 * values and a velocity of a random angle and speed. NextKeyFrame turns the gap to the next
 * keyframe into per-second rates, ProcessLifeTime reports when a segment is over, and StepParticle
 * applies rates and gravity. All draws share one generator, so changing the order of draws changes
 * every later value.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5750968 : LayerUpdater
    {
        /// <summary>
        /// Size of one record. Update reads ParticlesData as an array of these, so the buffer must
        /// hold records of exactly this size.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5750792);

        /// <summary>
        /// Fills the record at particle from the emitter and keyframe 0. delta is how far back in
        /// the frame the particle was due, from 0 (now) to 1 (a full frame ago). Rates toward
        /// keyframe 1 are left to NextKeyFrame, which Update calls next.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750792* particle, float delta)
        {
            Vector2D worldPosition;
            ref var emitter = ref layer.Emitter;

            // For a draw r between 0 and 1, 1 - 2r lies between -1 and 1, so a value falls within
            // its variance around the base. LifeTime 3 with variance 1 gives 2 to 4 seconds.
            var randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomNumber;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // position
            Vector2D emitterTraveling;
            // The step back along the emitter's last move depends on delta. delta 0.5 puts the
            // particle halfway between Position and PrevPosition, where the emitter was when the
            // particle was due.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterTraveling);
            Vector2D.Multiply(in emitterTraveling, delta, out emitterTraveling);
            // EmitPosition does not move afterwards. StepParticle moves only the Position offset
            // and rebuilds RenderPosition as their sum.
            Vector2D.Add(in emitterContext.Position, in emitterTraveling, out (*particle).EmitPosition);

            // - emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out worldPosition);

            // - emitter position variance
            randomNumber = random.NextFloat();
            // The 2r - 1 form spreads X by up to PositionVariance.X either way, just like 1 - 2r
            // would.
            worldPosition.X += ((randomNumber * 2.0f) - 1.0f) * emitter.PositionVariance.X;

            // - local position
            worldPosition.X += emitter.EmitterPosition.X - origin.X;

            // - emitter position variance
            randomNumber = random.NextFloat();
            // The separate draw for Y lets the two offsets vary independently.
            worldPosition.Y += ((randomNumber * 2.0f) - 1.0f) * emitter.PositionVariance.Y;

            // - local position
            worldPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * worldPosition.X + transform.B * worldPosition.Y;
            (*particle).Position.Y = transform.C * worldPosition.X + transform.D * worldPosition.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // direction
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            // The angle, in degrees, is turned into a unit vector and passed through the 2x2
            // matrix A B C D, the same matrix used for the local offset, which has no translation.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomNumber), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            // Speed scales the transformed direction into a velocity: Speed 100 with variance 20
            // gives a length of 80 to 120 for a unit vector the matrix leaves unchanged.
            float speed = emitter.Speed + emitter.SpeedVariance * randomNumber;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // color R
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * randomNumber;

            // color G
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * randomNumber;

            // color B
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * randomNumber;

            // color A
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomNumber;

            // size X
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomNumber;

            // rotate
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomNumber;

            // frame
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomNumber;

            // frame speed
            randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomNumber;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds. Live particles are handled first, so that
        /// particles emitted below are aged only by their time since birth.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Converts milliseconds to seconds: 20 ms is 0.02 s.
            var timeInSeconds = frameTime * 0.001f;
            // Lets a new particle's age become a fraction of the frame: 0.005 s of a 0.02 s frame
            // gives 0.25.
            var deltaTimeInv = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Keeps the buffer pinned for as long as records are written through the pointer.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5750792*)ptr;
                // One stack context per frame. Gravity is scaled into it once and shared by every
                // StepParticle call, for both old and new particles.
                var context = stackalloc PhysicsEnvironmentContext[1];
                (*context).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                // ParticlesCount is checked anew on each pass because removals lower it mid-loop.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // The frame time is added to the particle's clock by this call, whatever it
                    // returns.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    else
                    {
                        // The particle has passed its segment's end. It is removed if NextKeyFrame
                        // has nothing left, or placed in its next segment and checked again.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount -= 1;
                            // The last record fills slot i, keeping live records packed in 0 to
                            // ParticlesCount - 1 at the cost of their order.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Removes the time just added, because reprocessing after i-- adds it
                            // once more; otherwise the particle would age by two frames.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is handled again. It holds either the moved-in record, not yet
                        // updated this frame, or the same particle in its new segment, so several
                        // keyframes can be crossed in one frame.
                        i--;
                    }
                }

                // Prepared once per frame, before any Emit call for this layer.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a very large uint here and is then clamped to
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Emission writes only to slots below this cap: limit 1000 with capacity 512 gives
                // 512.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the spacing in seconds between particles. Each emission
                // spends one EmissionRate from the seconds collected in emitCount.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        // The context clock runs on even in frames that emit nothing.
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 lets a context emit without end. Otherwise it stops once its
                        // clock is past Duration.
                        if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window applies only when it is narrower than 0 to 1. With 0.5 to
                            // 1 of a 2 s LifeTime, the context emits from 1 s to 2 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                var emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                    continue;
                            }

                            // A carried EmitCount of 0.01, a 0.02 s frame and EmissionRate 0.01
                            // make 0.03 s. Three particles follow, with 0.02, 0.01 and 0 s left,
                            // and each left value is that particle's age when the frame ends.
                            var emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The remaining emitCount is the new particle's age; divided by
                                // the frame length it gives the delta for InitParticle.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * deltaTimeInv);
                                // Has to follow InitParticle: it leaves keyframe 0 for keyframe 1
                                // and sets the rates StepParticle will use.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The particle is aged and stepped by its time since birth. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // Later checks pass 0 because the age was already added; the loop
                                // ends in a segment not yet passed, or when NextKeyFrame declines.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // An uncounted particle's slot is reused by the next emission in
                                // this loop.
                                if (kept)
                                {
                                    // Moving the particle by its age alone means earlier-emitted
                                    // particles of the frame have travelled further.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Only true when the particle limit ended the loop. The modulo cuts
                            // the stored time to under one interval and drops the rest.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;
                            // Unspent seconds are kept for the next frame.
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns whether its clock is still before the start of keyframe
        /// KeyFrameIndex, the target NextKeyFrame set. LifeTime 4 with StartTimePercent 0.25 ends
        /// the segment at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750792* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Writes gravity multiplied by scale into the context once per Update, for every
        /// StepParticle call of that frame.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
        }

        /// <summary>
        /// Applies each per-second rate over timeInSeconds to the colour channels, size, rotation
        /// and frame; RenderSizeX takes the updated SizeX.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750792* particle, float timeInSeconds)
        {
            // color R
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            // color G
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            // color B
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            // color A
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            // size X
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            // rotate
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            // frame
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Gravity is the only force. The velocity changes first and the changed velocity moves
            // the particle: gravity Y of -20 over 0.05 s lowers Direction.Y by 1 before the
            // position moves by the new Direction times 0.05.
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
        /// Advances the particle into the segment ending at the next keyframe, with rates that
        /// arrive at that keyframe's values when it starts. It returns false and changes nothing
        /// when the particle is on the last keyframe and either looping is off, fewer than two
        /// keyframes exist, or LifeTime is zero or less.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750792* particle)
        {
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // When looping, index and clock go back to 0 and the particle keeps its present
                // values as the start of the next pass.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref var currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // Rates are enabled by the flags of the keyframe being left.
            ParticlesFlags particlesFlags = currentKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // Inverse of the time left until the next keyframe starts. StartTimePercent 0.75 of
            // LifeTime 2 at elapsed 1 leaves 0.5 s, so red going from 0.4 to 0.9 changes by 1.0
            // per second.
            float timeInv = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float randomNumber, value;

            // color R
            if ((particlesFlags & ParticlesFlags.ColorR) != 0)
            {
                // A fresh draw per channel and per segment lets each target vary on its own.
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                value = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = ((value + nextKeyFrame.ColorVariance.R * randomNumber) - (*particle).ColorR) * timeInv;
            }
            else
                (*particle).DeltaColorR = 0.0f;

            // color G
            if ((particlesFlags & ParticlesFlags.ColorG) != 0)
            {
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                value = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = ((value + nextKeyFrame.ColorVariance.G * randomNumber) - (*particle).ColorG) * timeInv;
            }
            else
                (*particle).DeltaColorG = 0.0f;

            // color B
            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                value = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = ((value + nextKeyFrame.ColorVariance.B * randomNumber) - (*particle).ColorB) * timeInv;
            }
            else
                (*particle).DeltaColorB = 0.0f;

            // color A
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                value = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = ((value + nextKeyFrame.ColorVariance.A * randomNumber) - (*particle).ColorA) * timeInv;
            }
            else
                (*particle).DeltaColorA = 0.0f;

            // size X
            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                // As with the colours, the rate covers the gap from the current SizeX to the
                // varied target in the time left.
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomNumber) - (*particle).SizeX) * timeInv;
            }
            else
                (*particle).DeltaSizeX = 0.0f;

            // rotate
            if ((particlesFlags & ParticlesFlags.Rotate) != 0)
            {
                // The rotation rate reaches the varied target angle exactly at the next keyframe's
                // start.
                randomNumber = 1.0f - ((random.NextFloat()) * 2.0f);
                (*particle).DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randomNumber) - (*particle).Rotate) * timeInv;
            }
            else
                (*particle).DeltaRotate = 0.0f;

            // The frame branches share this one draw, so a number is used up whether or not the
            // Frame flag is set.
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
