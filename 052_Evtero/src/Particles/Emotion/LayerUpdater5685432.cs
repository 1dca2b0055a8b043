/*
 * Advances one particle layer by one frame. Update converts the frame time from milliseconds to
 * seconds, ages and moves the live particles, and then lets each emitter context emit new ones
 * into the same raw buffer. Red, green and alpha color, a width, a rotation and a frame index
 * change linearly toward the next keyframe. NextKeyFrame sets the per-second rates, StepParticle
 * applies them together with gravity, and ProcessLifeTime reports whether the particle's age is
 * still short of the next keyframe's start. Live particles sit packed at indices 0 to
 * ParticlesCount - 1, and a new particle must pass through NextKeyFrame before it is stepped.
 */
#pragma warning disable CA1031 // Do not catch general exception types

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5685432 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one packed particle record; Update reads layer.ParticlesData as an array of
        /// these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5685256);

        #region Protected methods (Init particle)
        /// <summary>
        /// Sets only the birth state from the emitter and keyframe 0, each value as a base plus its
        /// variance times 1 - 2r for a fresh draw r, so with r between 0 and 1 it lands up to one
        /// variance either side of the base. The delta argument is the fraction of the frame by
        /// which the birth point is pulled back toward the emitter's previous position.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5685256* particle, float delta)
        {
            Vector2D emitDirection;
            ref Emitter emitter = ref layer.Emitter;
            float lifeTimeVariance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * lifeTimeVariance);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            // init position
            Vector2D sub = Vector2D.Zero;
            // EmitPosition = Position + delta * (PrevPosition - Position); with delta 0.25 the
            // particle is born a quarter of the way back along the emitter's path this frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out sub);
            Vector2D.Multiply(in sub, delta, out sub);
            Vector2D.Add(in emitterContext.Position, in sub, out particle->EmitPosition);
            // The emitter function's offset is jittered by up to PositionVariance per axis and
            // shifted by the emitter position minus origin. It then goes through the matrix rows
            // (A, B) and (C, D) with no translation.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitDirection);
            float x = random.NextFloat();
            emitDirection.X += ((x * 2f) - 1f) * emitter.PositionVariance.X;
            emitDirection.X += emitter.EmitterPosition.X - origin.X;
            float y = random.NextFloat();
            emitDirection.Y += ((y * 2f) - 1f) * emitter.PositionVariance.Y;
            emitDirection.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = (transform.A * emitDirection.X) + (transform.B * emitDirection.Y);
            particle->Position.Y = (transform.C * emitDirection.X) + (transform.D * emitDirection.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init direction
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            // Angle is in degrees with its own variance draw; the unit vector takes the same
            // matrix as the position and is then scaled by the speed draw, so Direction is a
            // velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * lifeTimeVariance)),
                out float cosine, out float sine);
            particle->Direction.X = (transform.A * cosine) + (transform.B * sine);
            particle->Direction.Y = (transform.C * cosine) + (transform.D * sine);
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            float speed = emitter.Speed + (emitter.SpeedVariance * lifeTimeVariance);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // init color
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            // Each channel gets a separate draw; e.g. Color.R 0.5 with ColorVariance.R 0.1 gives a
            // red between 0.4 and 0.6.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += (layer.KeyFrames[0].ColorVariance.R * lifeTimeVariance);
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += (layer.KeyFrames[0].ColorVariance.G * lifeTimeVariance);
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += (layer.KeyFrames[0].ColorVariance.A * lifeTimeVariance);

            // init size
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += (layer.KeyFrames[0].SizeVariance.X * lifeTimeVariance);

            // init rotate
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            particle->Rotate = layer.KeyFrames[0].Rotate
                + (layer.KeyFrames[0].RotateVariance * lifeTimeVariance);

            // init frame
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame
                + (layer.KeyFrames[0].FrameVariance * lifeTimeVariance);
            lifeTimeVariance = 1f - (random.NextFloat() * 2f);
            // NextKeyFrame, called right after this, overwrites FrameSpeed either way: with the
            // rate toward the next keyframe's frame when the Frame flag is set, or with a new
            // emitter draw otherwise.
            particle->FrameSpeed = emitter.FrameSpeed
                + (emitter.FrameSpeedVariance * lifeTimeVariance);
        }
        #endregion

        /// <summary>
        /// Existing particles are processed before emission, so particles born in this call are
        /// aged only by their own leftover time, not by the whole frame.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f; // milliseconds to seconds
            float deltaInv = 1f / delta;
            layer.ElapsedTime += delta;
            // current particles
            fixed (byte* dataPtr = layer.ParticlesData)
            {
                var particles = (Particle5685256*)dataPtr;
                // prepare physics for step
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // update particles
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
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
                        // Swap-remove: the last live particle is copied into this slot and the
                        // count drops, which keeps the buffer packed but changes the order. If
                        // this was the last slot, the loop simply ends.
                        particles[index] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back the frame time that the retry of ProcessLifeTime adds again,
                        // so the age is tested against the new keyframe without counting the frame
                        // twice. After a loop reset the age goes 0, then -delta, then 0 again.
                        particles[index].ElapsedTime -= delta;
                    }

                    // With the loop increment this revisits the same index, holding either the
                    // moved-in particle or the same one aimed at a later keyframe, so several
                    // keyframes can be crossed in one frame.
                    index--; // recounting
                }
                // setup function parameters
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                // emit particles
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // EmitterFunction.Prepare above runs once before any Emit call this frame. The
                // emission cap is the smaller of ParticleLimit and the buffer's Capacity.
                uint capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity) // just check
                {
                    capacity = layer.Capacity;
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                // EmissionRate acts as the interval in seconds between births. At zero or below
                // nothing is emitted, and the contexts' clocks are not advanced either.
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
                        if (environment.Duration != -1f && emitterContext.ElapsedTime > environment.Duration)
                        {
                            continue;
                        }
                        // The window is given as fractions of the context's LifeTime and is
                        // checked only when it is not the full 0 to 1 range. E.g. 0.2 and 0.8 with
                        // LifeTime 5 allow emission from 1 s to 4 s.
                        if (environment.StartEmitTimePercent != 0f ||
                            environment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        // emission step (by emission rate)
                        float deltaEmit = emitterContext.EmitCount + delta;
                        // Carried time plus this frame is spent one interval per birth. E.g.
                        // EmitCount 0.08 and delta 0.05 with rate 0.1 give 0.13, so one particle
                        // is born and 0.03 remains; a full layer also stops the loop.
                        while (deltaEmit >= emissionRate && layer.ParticlesCount < capacity)
                        {
                            deltaEmit -= emissionRate;
                            // After the subtraction deltaEmit is how long ago this particle was
                            // born, and 0.03 / 0.05 = 0.6 places it 60% of the way back toward the
                            // emitter's previous position.
                            InitParticle(random, layer, ref emitterContext, origin,
                                in transform, &particles[layer.ParticlesCount], deltaEmit * deltaInv);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // step new particle
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, deltaEmit);
                            // If the leftover age already passes a boundary, later keyframes are
                            // tried with zero added time. A particle not kept leaves
                            // ParticlesCount unchanged, so the next birth overwrites its slot.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(
                                    in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], deltaEmit);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only reached when the layer filled up; the backlog is cut below one
                        // interval so it cannot release a burst later, e.g. 0.35 with rate 0.1
                        // becomes 0.05.
                        if (deltaEmit >= emissionRate)
                        {
                            deltaEmit %= emissionRate;
                        }
                        emitterContext.EmitCount = deltaEmit;
                    }
                }
            }
        }

        #region Protected methods (Update)
        /// <summary>
        /// KeyFrameIndex names the keyframe being headed for, because NextKeyFrame increments it
        /// before use. E.g. LifeTime 2 and StartTimePercent 0.5 put the boundary at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5685256* particle, KeyFrame2[] keyFrames, float timeInSeconds)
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
        /// Keyframe values move by rate times time, then gravity updates the velocity before the
        /// velocity moves the position. E.g. gravity -10, velocity 0 and a step of 0.1 give
        /// velocity -1 and a move of -0.1.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5685256* particle, float timeInSeconds)
        {
            // update particle
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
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
        /// Returns false when the last keyframe is reached, unless Loopback is on, there are two or
        /// more keyframes and the particle has a lifetime; looping resets age and index to 0 but
        /// keeps the current color, size and rotation as the start.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5685256* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float delta, lifeTimeVariance, target;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next keyframe starts. E.g. LifeTime 2, next
            // StartTimePercent 0.75 and age 1 give 1 / 0.5 = 2, so red going from 0.2 to 0.8,
            // ignoring variance, changes at 1.2 per second.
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
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                lifeTimeVariance = 1f - random.NextFloat() * 2f;
                target = nextKeyFrame.Color.G;
                particle->DeltaColorG = (target
                    + (nextKeyFrame.ColorVariance.G * lifeTimeVariance) - particle->ColorG) * delta;
            }
            else
            {
                particle->DeltaColorG = 0f;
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
            // This draw is taken before the branch, so it is used whether the Frame flag is set or
            // not.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame
                    + (nextKeyFrame.FrameVariance * lifeTimeVariance)
                    - particle->Frame) * delta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed
                    + (emitter.FrameSpeedVariance * lifeTimeVariance);
            }
            return true;
        }
        #endregion
    }
}
