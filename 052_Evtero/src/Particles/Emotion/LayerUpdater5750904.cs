/*
 * Advances one particle layer by one frame, for particles that carry full RGBA color, an x size, a
 * rotation, an animation frame and their own radial and tangential acceleration. Update ages the
 * live particles first, moving each on to its next keyframe or dropping it by swapping in the last
 * live one. It then lets every emitter context spawn particles at a fixed interval into the
 * buffer's free tail, each aged by the time left after its spawn point in the frame. Visual
 * properties change by per-second deltas that NextKeyFrame sets so that each keyframe's values
 * land at its start time, while StepParticle bends velocity by the two accelerations. A fresh
 * particle must go through InitParticle and then NextKeyFrame before ProcessLifeTime and
 * StepParticle read its target index and deltas.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5750904 : LayerUpdater
    {
        /// <summary>
        /// Byte stride Update uses when it reads the layer's byte buffer as an array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle5750856); }

        /// <summary>
        /// Builds a new particle from the emitter and keyframe 0; delta is the share of this frame
        /// that has passed since its spawn moment, and it places the particle between the emitter's
        /// current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D radialLocation = default, pos;
            ref Emitter emitter = ref layer.Emitter;
            // Each variance is scaled by 1 - 2r; a draw of 0.75 gives -0.5, so a base of 3 with
            // variance 2 becomes 2.
            float var = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D deltaMoveEmitPosition = default;
            // Interpolates back along the emitter's movement this frame: delta 0.5 puts
            // EmitPosition halfway between Position and PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaMoveEmitPosition);
            Vector2D.Multiply(in deltaMoveEmitPosition, delta, out deltaMoveEmitPosition);
            Vector2D.Add(in emitterContext.Position, in deltaMoveEmitPosition, out particle->EmitPosition);
            // The emitter shape picks the base offset; jitter and the emitter's offset from origin
            // are added before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);
            radialLocation.X = random.NextFloat();
            pos.X += (radialLocation.X * 2f - 1f) * emitter.PositionVariance.X;
            pos.X += (emitter.EmitterPosition.X - origin.X);
            radialLocation.Y = random.NextFloat();
            pos.Y += (radialLocation.Y * 2f - 1f) * emitter.PositionVariance.Y;
            pos.Y += (emitter.EmitterPosition.Y - origin.Y);
            // The 2x2 transform rotates or scales the offset without translating it;
            // RenderPosition is then EmitPosition plus this offset.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            var = 1f - random.NextFloat() * 2f;
            // Degrees are converted to radians; the resulting unit vector is transformed like the
            // position and then scaled by speed into a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float ca, out float sa);
            particle->Direction.X = transform.A * ca + transform.B * sa;
            particle->Direction.Y = transform.C * ca + transform.D * sa;
            var = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            var = 1f - random.NextFloat() * 2f;
            // Each particle draws its own radial and tangential acceleration once here, and
            // StepParticle uses them for its whole life.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;
            var = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;
            var = 1f - random.NextFloat() * 2f;
            // Each color channel starts from keyframe 0's color plus its own variance draw, so
            // channels vary independently.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;
            var = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;
            var = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            var = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;
            var = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            var = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;
            var = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
            var = 1f - random.NextFloat() * 2f;
            // Starting FrameSpeed is random from the emitter; NextKeyFrame, called right after
            // spawn, replaces it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds; every rate and time below is per second.
            float timeInSeconds = frameTime * 0.001f;
            // Turns a spawn's leftover time into a fraction of this frame for InitParticle.
            float rateInv = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                // The first ParticlesCount entries are live; later slots up to the layer's
                // capacity are free for spawns.
                Particle5750856* particles = (Particle5750856*)particlesDataPtr;
                // prepare physics
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                // update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still short of its target keyframe's start time steps by the
                    // whole frame with its current deltas.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // destroy the particle
                            layer.ParticlesCount--;
                            // Swap removal keeps the live entries packed; the particle moved in
                            // from the end has not been updated yet, so the slot is processed
                            // again.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time the repeat ProcessLifeTime call adds, so the same
                            // age is tested against the newly chosen target.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Repeats this slot, so one particle may pass several keyframes within a
                        // single frame.
                        i--;
                    }
                }
                // prepare emitter
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                // update emitter contexts
                var emitterContexts = layer.EmitterContexts;
                // The cast wraps a negative limit into a large value, which the Capacity clamp
                // then replaces.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // The interval in seconds between spawns; when it is zero or below, no context
                // emits.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    // update emitters and on emit
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Each context runs its own clock, advanced here whether or not it emits.
                        var layerElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (layerElapsedTime < 0) continue;
                        // Duration -1 means no time limit for the context.
                        if (emitterEnvironment.Duration != -1 && layerElapsedTime > emitterEnvironment.Duration)
                        {
                            // stop this emitter, update on nothing
                            continue;
                        }
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            var startEmitTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            // With StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and a context
                            // LifeTime of 10, emission happens only between 2 and 8 seconds.
                            if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
                            {
                                // stop this emitter, update on nothing
                                continue;
                            }
                        }
                        // update particles
                        var emitCount = emitterContext.EmitCount + timeInSeconds;
                        // Spawns one particle per whole interval in the accumulated time, stopping
                        // early when the layer reaches its limit.
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * rateInv);
                            // Gives the new particle its first target keyframe and deltas before
                            // it is aged.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // After the first call the age is not advanced again; each new target
                            // is tested against the same age until one lies ahead or NextKeyFrame
                            // ends the particle.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // Only kept particles are counted; a rejected one's slot is
                            // overwritten by the next spawn.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only a limit-stopped loop leaves a full interval or more; the remainder
                        // keeps the phase and drops the backlog.
                        if (emitCount >= emissionRate) emitCount %= emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// Adds the time step and returns true while the particle has not reached the start time of
        /// the keyframe it is heading toward.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            ref KeyFrame2 currentKeyFrame = ref keyFrames[particle->KeyFrameIndex];
            return particle->ElapsedTime < currentKeyFrame.StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Has no body here, so the context holds only the ElapsedTime Update set.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// One integration step: visual properties move by their per-second deltas, then
        /// accelerations change the velocity and the updated velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances at FrameSpeed, which NextKeyFrame sets either to land on the target
            // frame or to a random emitter speed.
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D physVelocity = Vector2D.Zero;
            Vector2D radialAcceleration = default;
            // Position is the offset from EmitPosition, so radial and tangential directions are
            // measured around the spawn point; a zero offset has no direction, and the particle
            // then gets no acceleration this step.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out radialAcceleration);
                // (y, -x) is the radial unit vector turned a quarter turn; radial (1, 0) gives
                // tangential (0, -1).
                Vector2D tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);
                radialAcceleration.X *= particle->RadialAccel;
                radialAcceleration.Y *= particle->RadialAccel;
                tangentialAcceleration.X *= particle->TangentialAccel;
                tangentialAcceleration.Y *= particle->TangentialAccel;
                // Positive RadialAccel pushes away from the spawn point and negative pulls toward
                // it; the sum is an acceleration in spite of its name.
                physVelocity.X = radialAcceleration.X + tangentialAcceleration.X;
                physVelocity.Y = radialAcceleration.Y + tangentialAcceleration.Y;
            }
            // Velocity is updated before position, so the position step already uses the
            // accelerated velocity.
            particle->Direction.X += physVelocity.X * timeInSeconds;
            particle->Direction.Y += physVelocity.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Moves the particle's target to the following keyframe and sets per-second deltas that
        /// reach the new keyframe's values at its start time. Returns false with the particle
        /// unchanged when the last keyframe is already the target and looping can't happen.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Needs Loopback, at least two keyframes and a positive LifeTime; with LifeTime 0
                // or below every keyframe would be passed at once and the callers' retry loops
                // would spin forever.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;

                particle->KeyFrameIndex = 0;
                // A loop restarts the age at 0 and heads for keyframe 1 from the particle's
                // present values, not from keyframe 0's.
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change during this
            // segment; unflagged ones get a zero delta.
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // One over the seconds left until the next keyframe: start 0.75, LifeTime 4 and
            // elapsed 1 give 1 / 2 = 0.5.
            float timeInv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float var, varr, varg, varb, vara;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                varr = nextKeyFrame.Color.R;
                // Example: red at 0.4 with target 0.9 and timeInv 0.5 gives 0.25 per second,
                // reaching 0.9 after 2 seconds.
                particle->DeltaColorR = (varr + nextKeyFrame.ColorVariance.R * var - particle->ColorR) * timeInv;
            }
            else particle->DeltaColorR = 0f;
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                varg = nextKeyFrame.Color.G;
                particle->DeltaColorG = (varg + nextKeyFrame.ColorVariance.G * var - particle->ColorG) * timeInv;
            }
            else particle->DeltaColorG = 0f;
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                varb = nextKeyFrame.Color.B;
                particle->DeltaColorB = (varb + nextKeyFrame.ColorVariance.B * var - particle->ColorB) * timeInv;
            }
            else particle->DeltaColorB = 0f;
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                vara = nextKeyFrame.Color.A;
                // Alpha works like the other channels, so a fade happens only when the departing
                // keyframe flags ColorA.
                particle->DeltaColorA = (vara + nextKeyFrame.ColorVariance.A * var - particle->ColorA) * timeInv;
            }
            else particle->DeltaColorA = 0f;
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * var - particle->SizeX) * timeInv;
            }
            else particle->DeltaSizeX = 0f;
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * var - particle->Rotate) * timeInv;
            }
            else particle->DeltaRotate = 0f;
            // Drawn whatever the flags say, so the random sequence is the same with and without
            // the Frame flag.
            var = 1f - random.NextFloat() * 2f;
            // With the Frame flag, FrameSpeed becomes the rate that lands on the target frame at
            // the keyframe; without it, a fresh random emitter speed.
            if ((flags & ParticlesFlags.Frame) != 0) particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * var - particle->Frame) * timeInv;
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            return true;
        }
    }
}
