/*
 * Steps a particle layer whose particles carry red, blue and alpha channels, one width, a rotation
 * and a sprite frame. Update first ages every live particle by the frame in seconds, stepping it,
 * moving it to its next keyframe or dropping it. It then lets each emitter context fill free slots
 * with new particles. Values change at constant per-second rates that NextKeyFrame works out at
 * each keyframe boundary and StepParticle applies along with gravity, while ProcessLifeTime
 * detects the boundary. Only the first ParticlesCount records of the shared buffer are live.
 */
#pragma warning disable CA1031 // Do not catch general exception types

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5718200 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle record; the layer's buffer is read as a packed array of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5718024);


        #region Protected methods (Init particle)
        /// <summary>
        /// Fills lifetime, position, velocity and the keyframe 0 values, each as base plus variance
        /// times a fresh 1 - 2r draw. The keyframe rates stay unset until NextKeyFrame, which
        /// Update calls straight after this.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5718024* particle,
            float delta)
        {
            Vector2D emitDirection;
            ref Emitter emitter = ref layer.Emitter;
            float lifeTimeVariance = 1f - random.NextFloat() * 2f;
            // E.g. LifeTime 3 with LifeTimeVariance 1 yields a lifetime between 2 and 4 seconds
            // for r between 0 and 1.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * lifeTimeVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            // init position
            Vector2D sub = Vector2D.Zero;
            // delta is a fraction of the frame: 0.5 places the birth point halfway between the
            // emitter's current and previous positions.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out sub);
            Vector2D.Multiply(sub, delta, out sub);
            Vector2D.Add(emitterContext.Position, sub, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitDirection);
            float x = random.NextFloat();
            emitDirection.X += (x * 2f - 1f) * emitter.PositionVariance.X;
            emitDirection.X += emitter.EmitterPosition.X - origin.X;
            float y = random.NextFloat();
            emitDirection.Y += (y * 2f - 1f) * emitter.PositionVariance.Y;
            emitDirection.Y += emitter.EmitterPosition.Y - origin.Y;
            // The jittered offset, including the emitter position minus origin, goes through the
            // matrix rows (A, B) and (C, D) only. The emit point is added separately into
            // RenderPosition.
            particle->Position.X = (transform.A * emitDirection.X) + (transform.B * emitDirection.Y);
            particle->Position.Y = (transform.C * emitDirection.X) + (transform.D * emitDirection.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // init direction
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            // The angle in degrees becomes a direction through the same matrix and is multiplied
            // by a speed draw; e.g. speed 50 with variance 10 gives 40 to 60 units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * lifeTimeVariance), 
                out float cosine, out float sine);
            particle->Direction.X = (transform.A * cosine) + (transform.B * sine);
            particle->Direction.Y = (transform.C * cosine) + (transform.D * sine);
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * lifeTimeVariance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            // init color
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            // Red, blue and alpha each start from keyframe 0 with their own variance draw.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * lifeTimeVariance;
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * lifeTimeVariance;
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * lifeTimeVariance;
            // init size
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * lifeTimeVariance;
            // init rotate
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate
                + layer.KeyFrames[0].RotateVariance * lifeTimeVariance;
            // init frame
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame
                + layer.KeyFrames[0].FrameVariance * lifeTimeVariance;
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            // Replaced by NextKeyFrame straight afterwards, either by the rate toward the next
            // frame or by another emitter draw.
            particle->FrameSpeed = emitter.FrameSpeed
                + emitter.FrameSpeedVariance * lifeTimeVariance;
        }
        #endregion


        /// <summary>
        /// Called once per frame with frameTime in milliseconds. Existing particles are handled
        /// before emission, so particles born in this call are aged only by their own leftover
        /// time.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f; // milliseconds to seconds
            float deltaInv = 1f / delta;
            layer.ElapsedTime += delta;
            // current particles
            fixed (byte* dataPtr = layer.ParticlesData)
            {
                var particles = (Particle5718024*)dataPtr;
                // prepare physics for step
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                // Gravity is scaled once here, and the same context serves every step in this
                // call.
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // update particles
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
                    // Still short of the boundary of the keyframe it heads for, so it moves by the
                    // whole frame.
                    if (ProcessLifeTime(&particles[index], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[index], delta);
                        continue;
                    }
                    // die
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[index]))
                    {
                        // move backward
                        layer.ParticlesCount--;
                        // The last live particle fills the gap, keeping the live range packed at
                        // the cost of order.
                        particles[index] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // NextKeyFrame moved the target on, and removing the frame time lets the
                        // retry add it back once. An age of 1.2 becomes 1.2 - delta here and 1.2
                        // again on the retry, now tested against the new boundary.
                        particles[index].ElapsedTime -= delta;
                    }
                    // Undoes the increment so the same slot is examined again.
                    index--; // recounting
                }
                // setup function parameters
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                // emit particles
                var emitterContexts = layer.EmitterContexts;
                // Emission is capped at the lower of ParticleLimit and the buffer Capacity.
                uint capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity) // just check
                {
                    capacity = layer.Capacity;
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                // A positive EmissionRate is the spacing in seconds between births; otherwise no
                // context is updated or emits.
                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                        {
                            continue;
                        }
                        // Past its Duration a context stops emitting, but its clock keeps running;
                        // -1 removes the limit.
                        if (environment.Duration != -1f && emitterContext.ElapsedTime > environment.Duration)
                        {
                            continue;
                        }
                        // E.g. start 0 and end 0.5 with a context LifeTime of 4 permit emission
                        // only during the first 2 seconds.
                        if (environment.StartEmitTimePercent != 0f
                            || environment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        // emission step (by emission rate)
                        float deltaEmit = emitterContext.EmitCount + delta;
                        // Carry plus this frame is spent one spacing per birth. E.g. 0.02 carried
                        // plus 0.05 with spacing 0.03 gives two births, leaving 0.04 and then
                        // 0.01.
                        while (deltaEmit >= emissionRate && layer.ParticlesCount < capacity)
                        {
                            deltaEmit -= emissionRate;
                            // Remaining time over the frame length says how far back along the
                            // emitter's path to place the particle: 0.04 / 0.05 = 0.8 for the
                            // first birth in that example, 0.2 for the second.
                            InitParticle(random, layer, ref emitterContext, origin, in transform, &particles[layer.ParticlesCount], deltaEmit * deltaInv);
                            // Gives the newborn its rates toward keyframe 1.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // step new particle
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, deltaEmit);
                            // If the leftover time already reaches a boundary, keyframes advance
                            // with no added time until one fits or none is left. An unkept
                            // particle is not counted, and the next birth overwrites its slot.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], deltaEmit);
                                layer.ParticlesCount++;
                            }
                        }
                        // Happens when the cap stopped the loop; keeping only the remainder stops
                        // a backlog from building up while the layer is full.
                        if (deltaEmit >= emissionRate)
                        {
                            deltaEmit %= emissionRate;
                        }
                        // Saved so the next frame continues the spacing.
                        emitterContext.EmitCount = deltaEmit;
                    }
                }
            }
        }


        #region Protected methods (Update)
        /// <summary>
        /// Returns false once the age reaches StartTimePercent times LifeTime of the target
        /// keyframe; e.g. LifeTime 4 and StartTimePercent 0.25 end the first segment at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5718024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // update lifetime
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // scale gravity
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Rates times time update the keyframe values, then gravity updates velocity, then
        /// velocity updates position. The position step therefore already uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle5718024* particle,
            float timeInSeconds)
        {
            // update particle
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// False at the last keyframe unless Loopback is on, there are two or more keyframes and the
        /// particle has a lifetime; looping restarts from the particle's current values, not
        /// keyframe 0's values.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5718024* particle)
        {
            // Already at the last keyframe, so there is nothing to head for unless looping is
            // allowed.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            // The keyframe being left supplies the flags, and the incremented index names the new
            // target.
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float delta, lifeTimeVariance, target;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // One over the seconds left until the target starts. E.g. LifeTime 4, target
            // StartTimePercent 1 and age 3 give 1, so blue going from 0.9 to 0.3, with no
            // variance, changes by -0.6 per second.
            delta = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // color
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                target = nextKeyFrame.Color.R;
                particle->DeltaColorR = (target
                    + (nextKeyFrame.ColorVariance.R * lifeTimeVariance) - particle->ColorR) * delta;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                target = nextKeyFrame.Color.B;
                particle->DeltaColorB = (target
                    + (nextKeyFrame.ColorVariance.B * lifeTimeVariance) - particle->ColorB) * delta;
            }
            else
            {
                // A cleared flag freezes the channel for this segment.
                particle->DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                target = nextKeyFrame.Color.A;
                particle->DeltaColorA = (target
                    + (nextKeyFrame.ColorVariance.A * lifeTimeVariance) - particle->ColorA) * delta;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            // size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X
                    + (nextKeyFrame.SizeVariance.X * lifeTimeVariance)
                    - particle->SizeX) * delta;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            // rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate
                    + (nextKeyFrame.RotateVariance * lifeTimeVariance)
                    - particle->Rotate) * delta;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            // frame
            lifeTimeVariance = 1f - random.NextFloat() * 2f;
            // Frame speed heads toward the target frame when flagged, or is a new emitter draw
            // otherwise; the random value is taken before the branch either way.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame
                    + (nextKeyFrame.FrameVariance * lifeTimeVariance)
                    - particle->Frame) * delta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed
                    + emitter.FrameSpeedVariance * lifeTimeVariance;
            }
            return true;
        }
        #endregion
    }
}
