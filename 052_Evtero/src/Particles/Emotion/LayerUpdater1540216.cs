/*
 * Advances one layer's particles by a frame and emits new ones, for particles with G, B and A
 * color channels, an X size, a rotation, a speed and radial and tangential accelerations. Update
 * ages live particles. It steps those still before their next keyframe and lets NextKeyFrame
 * retarget or end the rest. Each emitter context then spawns particles through InitParticle,
 * spaced by EmissionRate seconds. StepParticle pushes each particle along and across the line from
 * its emit point, so its path bends with its offset; the physics context holds only elapsed time.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1540216 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; must match the struct Update casts the layer's byte buffer to.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1540168);

        /// <summary>
        /// Sets a new particle's age, emit point, offset, velocity, accelerations and starting
        /// keyframe-0 values. delta is the share of the frame between its emission moment and frame
        /// end.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1540168* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            float value = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D delta0;
            // Places the emit point between the context's current and previous positions by delta.
            // Example: delta 0.5 puts it halfway back.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta0);
            Vector2D.Multiply(in delta0, delta, out delta0);
            Vector2D.Add(in emitterContext.Position, in delta0, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            float varianceN = random.NextFloat();
            position.X += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            varianceN = random.NextFloat();
            position.Y += (varianceN * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Local offset through the 2x2 matrix [A B; C D]; it stays relative to EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            // Speed turns the unit direction into a velocity. Example: Speed 100 and SpeedVariance
            // 20 give between 80 and 120 units per second before the transform's own scaling.
            value = 1.0f - random.NextFloat() * 2.0f;
            float speed0 = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed0;
            particle->Direction.Y *= speed0;

            // Each particle keeps its own jittered radial and tangential accelerations for its
            // whole life; StepParticle reads them every step.
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Starting color, size and rotation come from keyframe 0 plus variance, each with a
            // fresh factor in the range -1 to 1.
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds; delta, the reciprocal of the step, turns leftover emission
        /// time into a share of the frame.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float delta = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pins the byte array so the particle pointer stays valid for the whole update.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1540168* particles = (Particle1540168*)particlesPtr;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                

                // Slot i is repeated via i-- whenever it crosses a keyframe or is replaced by the
                // last particle, so a particle may cross several keyframes in one frame and each
                // slot is still stepped once.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time the repeat of slot i adds back, so this frame's time
                            // counts once against the new keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                // Prepared once per frame before InitParticle calls Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // Caps growth at the smaller of ParticleLimit and Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                ref readonly EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate works as the gap in seconds between particles; zero or less means
                // no emission at all.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext currEmitterContext = ref emitters[i];

                        // Every context's clock advances each frame, even when it cannot emit.
                        float emitterCurrElapsedTime = currEmitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterCurrElapsedTime < 0) continue;

                        // -1 means no end; otherwise emission stops once the context's elapsed
                        // time passes Duration, leaving EmitCount unchanged.
                        if (emitterEnvironment.Duration == -1.0f || emitterCurrElapsedTime <= emitterEnvironment.Duration)
                        {
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float minEmitTime = emitterEnvironment.StartEmitTimePercent * currEmitterContext.LifeTime;
                                float maxEmitTime = emitterEnvironment.EndEmitTimePercent * currEmitterContext.LifeTime;
                                if (currEmitterContext.ElapsedTime < minEmitTime || currEmitterContext.ElapsedTime > maxEmitTime)
                                    continue;
                            }

                            // Leftover time from earlier frames plus this frame. Example: carry
                            // 0.004, frame 0.016 and rate 0.005 give three particles with
                            // leftovers 0.015, 0.010 and 0.005, and 0.005 carried.
                            float emitCount = currEmitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover doubles as how long ago within this frame the
                                // particle was born; it sets the emit-point fraction and its first
                                // aging step.
                                InitParticle(random, layer, ref currEmitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only after the limit stopped the loop; extra backlog is dropped to
                            // under one interval.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            currEmitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the age, then tells whether it is still before the target keyframe's start,
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected bool ProcessLifeTime(Particle1540168* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Nothing is derived from scale or the environment for this particle kind.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Animated values move by their rates, then acceleration changes velocity before velocity
        /// moves the position.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1540168* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D move = Vector2D.Zero;

            // A zero offset has no direction to push along, so such a particle gets no
            // acceleration this step.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D delta0, delta1;
                // delta0 is the unit vector from the emit point to the particle; delta1 is it
                // turned a quarter turn, (y, -x). Example: offset (3, 4) gives radial (0.6, 0.8)
                // and tangential (0.8, -0.6).
                Vector2D.Normalize(in particle->Position, out delta0);
                delta1 = new Vector2D(delta0.Y, -delta0.X);
                delta0.X *= particle->RadialAccel;
                delta0.Y *= particle->RadialAccel;
                delta1.X *= particle->TangentialAccel;
                delta1.Y *= particle->TangentialAccel;

                // Sum of the radial push, scaled by RadialAccel, and the sideways push, scaled by
                // TangentialAccel; a positive RadialAccel drives the particle away from its emit
                // point.
                move.X = delta0.X + delta1.X;
                move.Y = delta0.Y + delta1.Y;
            }
            
            // Velocity is updated first, so this step's acceleration already moves the particle.
            particle->Direction.X += move.X * timeInSeconds;
            particle->Direction.Y += move.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the particle to the next keyframe, giving each flagged value a rate that
        /// reaches that keyframe's value plus fresh variance as it starts. False means the particle
        /// ends.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1540168* particle)
        {
            // The particle ends at the last frame unless Loopback restarts it at frame 0 with its
            // age reset. With fewer than two frames, or no lifetime, it ends.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref readonly KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and decide which values animate until the
            // next one starts.
            var updateFlags = currKeyFrame.UpdateFlags;

            // KeyFrameIndex now names the keyframe approached, which ProcessLifeTime tests
            // against.
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // One over the time left until the new keyframe starts. Example: LifeTime 4, next
            // start 0.25, age 0.5 give 1/0.5 = 2, so ColorG 0.2 to 0.8 changes by 1.2 per second.
            float delta = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float value, color;
            // A random draw is taken only for a set flag, so flags change how many numbers each
            // call uses; an unset value gets rate 0 and holds.
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.G;
                particle->DeltaColorG = ((color + nextKeyFrame.ColorVariance.G * value) - particle->ColorG) * delta;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.B;
                particle->DeltaColorB = ((color + nextKeyFrame.ColorVariance.B * value) - particle->ColorB) * delta;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.A;
                particle->DeltaColorA = ((color + nextKeyFrame.ColorVariance.A * value) - particle->ColorA) * delta;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * value) - particle->SizeX) * delta;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * value) - particle->Rotate) * delta;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
