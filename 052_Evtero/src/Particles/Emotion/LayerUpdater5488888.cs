/*
 * Advances one particle layer each frame. It ages live particles, moves them through their
 * keyframes, applies radial, tangential and gravity accelerations, drops those that end, and lets
 * every emitter context emit new particles at a fixed interval. Update runs ProcessLifeTime,
 * NextKeyFrame and StepParticle over the live particles, then for each emission runs InitParticle,
 * NextKeyFrame, ProcessLifeTime and StepParticle in that order. The layer's byte buffer is pinned
 * and read as Particle5488712 records, and ParticlesCount marks how many are live. New particles
 * start with a velocity scaled by a randomized emitter speed.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5488888 : LayerUpdater
    {
        /// <summary>
        /// This size is what lets Update read the layer's byte buffer as Particle5488712 records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Sets every starting field of the particle at the given slot, but not the per-second
        /// rates that NextKeyFrame fills afterwards. delta is the fraction of the frame already
        /// gone when the particle was due, where 1 means the frame's start.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D rawDir;
            ref Emitter emitter = ref layer.Emitter;
            // A draw v maps to 1 - 2v, a factor from 1 down to -1 as v goes from 0 to 1. For
            // example, v = 0.75 gives -0.5, so LifeTime 3 with variance 2 becomes 2 seconds.
            float invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;

            // Get the random lifetime within the range

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * invRandMaxTimesTwoMinusOne;

            // Starting at keyframe 0 with zero age is what ProcessLifeTime and NextKeyFrame expect
            // from a new particle.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Compute the catch up emit position between the previous and the current emitter position

            Vector2D timeVector;

            // The emit point is moved back toward PrevPosition by delta. With Position (0,8),
            // PrevPosition (0,0) and delta 0.25, it is (0,6).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out timeVector);
            Vector2D.Multiply(in timeVector, delta, out timeVector);

            Vector2D.Add(in emitterContext.Position, in timeVector, out particle->EmitPosition);

            // Get the position and direction of particle which is position/direction of emitter + position/direction of emitter function

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out rawDir);

            // The offset on each axis is drawn separately and spans plus or minus
            // PositionVariance.
            float randValue = random.NextFloat();

            rawDir.X += (randValue * 2 - 1) * emitter.PositionVariance.X;
            // Making the emitter position relative to origin here means the transform below
            // rotates and scales about origin.
            rawDir.X += emitter.EmitterPosition.X - origin.X;

            randValue = random.NextFloat();

            rawDir.Y += (randValue * 2 - 1) * emitter.PositionVariance.Y;
            rawDir.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only A to D are used, so the result is an offset added to EmitPosition rather than a
            // world position.
            particle->Position.X = transform.A * rawDir.X + transform.B * rawDir.Y;
            particle->Position.Y = transform.C * rawDir.X + transform.D * rawDir.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // The angle plus or minus its variance is given in degrees and converted before cos
            // and sin are taken.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * invRandMaxTimesTwoMinusOne), out float cosine, out float sine);

            // The unit direction is transformed by the same matrix as the offset.
            particle->Direction.X = transform.A * cosine + transform.B * sine;
            particle->Direction.Y = transform.C * cosine + transform.D * sine;

            // Get the random speed of the particle

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Scaling the transformed direction by this speed gives the starting velocity. For
            // example, speed 50 with variance 10 and a factor of 0.5 gives 55.
            float speed = emitter.Speed + emitter.SpeedVariance * invRandMaxTimesTwoMinusOne;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Get the random acceleration of the particle

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // StepParticle applies these along and across the offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * invRandMaxTimesTwoMinusOne;

            // Get the random color, size and the frame of the particle

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Each value below takes its own random draw in a fixed sequence, so adding or
            // reordering a draw changes every later value.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // Only X size exists per particle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            // NextKeyFrame overwrites FrameSpeed straight after this, either with a rate toward
            // the next keyframe's frame or with a fresh emitter-based speed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * invRandMaxTimesTwoMinusOne;

            invRandMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * invRandMaxTimesTwoMinusOne;
        }

        /// <summary>
        /// First updates the live particles, then emits new ones per emitter context, sharing one
        /// random generator and one physics context for the frame.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // The 0.001 scale gives seconds. Its reciprocal is used only to turn an emission's
            // leftover time into a fraction of the frame.
            float timeInSeconds = frameTime * 0.001f;
            float inverseLifeTime = 1f / timeInSeconds;

            // The layer's running time is stored in the physics context.
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                // Gravity is scaled once here for every particle stepped this frame.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still before its next keyframe is moved by the whole frame time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Once past a keyframe, the particle either advances or, when NextKeyFrame
                        // returns false, is removed.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle fills slot i, so removal is constant time but
                            // changes particle order.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting the frame time cancels the add that the repeated
                            // ProcessLifeTime call makes.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is rechecked, so a swapped-in particle is not skipped and a
                        // particle that crossed more than one keyframe advances through each.
                        i--;
                    }
                }

                // The emitter function is prepared once before any context emits this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // Capping at Capacity keeps every write to particles[ParticlesCount] below
                // Capacity.
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // With no positive interval, contexts do not advance their time at all.
                if (emissionRate > 0)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        float time = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;

                        // A Duration of -1 disables the time limit.
                        if (emitterEnvironment.Duration == -1f || time <= emitterEnvironment.Duration)
                        {
                            // When the window is not the full 0 to 1, its bounds are seconds taken
                            // from the context's LifeTime. Skipped frames leave EmitCount
                            // unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float minEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float maxEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
                                    continue;
                            }

                            // With 0.004 carried, a 0.016 s frame and an interval of 0.005, temp
                            // is 0.020, which emits four particles and leaves 0.
                            float temp = emitterContext.EmitCount + timeInSeconds;

                            while (temp >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                temp -= emissionRate;

                                // The leftover temp is both the new particle's age and, over the
                                // frame time, its delta. The first particle above gets 0.015, a
                                // delta of about 0.94.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], temp * inverseLifeTime);
                                // Gives the new particle its rates toward keyframe 1 before it is
                                // aged.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that reaches
                                // its keyframe, it advances as a live particle would, with zero
                                // extra time on each retry.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, temp);
                                // The loop stops when the particle is kept or NextKeyFrame ends
                                // it, and an ended particle is not counted.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Only a kept particle is stepped and counted. Otherwise its
                                    // slot is reused by the next emission.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], temp);
                                    layer.ParticlesCount++;
                                }
                            }

                            // True only when the particle limit cut the loop short, and the
                            // remainder then drops below one interval. For example, 0.023 with an
                            // interval of 0.005 keeps 0.003.
                            if (temp >= emissionRate)
                                temp %= emissionRate;

                            emitterContext.EmitCount = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the particle is before its next keyframe. For example, LifeTime 4 and
        /// StartTimePercent 0.25 put that keyframe at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is the only physics value adjusted by scale.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Moves the particle by one time step, applying NextKeyFrame's rates to its values, then
        /// accelerations to velocity and velocity to position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // Update values

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Fixed rates make each channel arrive at its target at the next keyframe, as long as
            // the steps add up to the time NextKeyFrame used.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size is copied from SizeX after each step.
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Update directions and positions

            Vector2D forceOfSuction = Vector2D.Zero;
            Vector2D direction;

            // The offset from EmitPosition defines the radial axis. At zero offset, only gravity
            // acts.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out direction);

                // (y, -x) is the offset turned a quarter turn. For example, (0,1) gives (1,0).
                Vector2D tangent = new Vector2D(direction.Y, -direction.X);

                // Positive values push outward from EmitPosition, and negative ones pull inward.
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                forceOfSuction.X = direction.X + tangent.X;
                forceOfSuction.Y = direction.Y + tangent.Y;
            }

            forceOfSuction.X += context->Gravity.X;
            forceOfSuction.Y += context->Gravity.Y;

            // Velocity changes before position, so the position uses this frame's new velocity.
            particle->Direction.X += forceOfSuction.X * timeInSeconds;
            particle->Direction.Y += forceOfSuction.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and the offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to the next keyframe and computes the rates that bring each flagged
        /// property to that keyframe's value, with variance, in the time left. It returns false
        /// when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe, the particle is either reported for removal or restarted at
            // keyframe 0 with its elapsed time reset. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // The restart keeps current values and at once sets rates toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, not the one being entered.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float inverseLifeTime, randMaxTimesTwoMinusOne, value, g, b, a;

            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
            // These are seconds still to go. With LifeTime 3, StartTimePercent 1 and ElapsedTime
            // 2.5, 0.5 remain.
            float remainTimeInPercent = nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            inverseLifeTime = 1.0f / remainTimeInPercent;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                value = nextFrame.Color.R;

                // In that example, red rising from 0.2 to 0.7 gets a rate of 1 per second.
                particle->DeltaColorR = (value + nextFrame.ColorVariance.R * randMaxTimesTwoMinusOne - particle->ColorR) * inverseLifeTime;
            }
            else
            {
                // An unflagged channel keeps its value until the next keyframe.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                g = nextFrame.Color.G;

                particle->DeltaColorG = (g + nextFrame.ColorVariance.G * randMaxTimesTwoMinusOne - particle->ColorG) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randMaxTimesTwoMinusOne = 1f - random.NextFloat() * 2f;
                b = nextFrame.Color.B;

                particle->DeltaColorB = (b + nextFrame.ColorVariance.B * randMaxTimesTwoMinusOne - particle->ColorB) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;
                a = nextFrame.Color.A;

                particle->DeltaColorA = (a + nextFrame.ColorVariance.A * randMaxTimesTwoMinusOne - particle->ColorA) * inverseLifeTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * randMaxTimesTwoMinusOne - particle->SizeX) * inverseLifeTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This draw is consumed on every call, flagged or not.
            randMaxTimesTwoMinusOne = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // The frame is driven to the next keyframe's frame plus variance.
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * randMaxTimesTwoMinusOne - particle->Frame) * inverseLifeTime;
            }
            else
            {
                // Without the flag, the emitter's frame speed applies again with new variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randMaxTimesTwoMinusOne;
            }

            return true;
        }
    }
}
