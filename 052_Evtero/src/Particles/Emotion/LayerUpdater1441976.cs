/*
 * Advances one particle layer by one frame for particles whose alpha, horizontal size and rotation
 * change across keyframes under scaled gravity. Update ages each live particle in the layer's
 * pinned byte buffer, stepping it or calling NextKeyFrame to pick new rates or end it. It then
 * emits new particles per emitter context at the buffer's end through InitParticle. NextKeyFrame
 * sets rates that StepParticle applies linearly, while scaled gravity, computed once per frame
 * into a stack context, bends each particle's velocity.
 */
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Update Layer that Update Rotate
    /// </summary>
    public unsafe class LayerUpdater1441976 : LayerUpdater
    {
        /// <summary>
        /// Get particle Size;
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                // Record size in bytes; Update treats ParticlesData as a packed array of this
                // struct.
                return sizeof(Particle1441800);
            }
        }

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441800* particle, float delta)
        {
            // Prepares a new particle with jittered values: lifetime, emit point, offset, launch
            // velocity, and keyframe 0 alpha, size and rotation.
            Vector2D linecenter, particleOrigin;
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2 × NextFloat runs from +1 at a draw of 0 to -1 at a draw of 1, placing each
            // value within base ± variance; e.g. LifeTime 3, variance 1 and a draw of 0.5 give 3.
            float v = 1.0f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D temp = default;
            // The emit point lies between the emitter's current and previous positions by delta,
            // the leftover frame fraction; delta 0 means the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The emitter function's offset gets ± PositionVariance jitter per axis and is moved
            // by the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particleOrigin);
            {
                linecenter.X = random.NextFloat();
                particleOrigin.X += (linecenter.X * 2 - 1) * emitter.PositionVariance.X;
            }
            particleOrigin.X += emitter.EmitterPosition.X - origin.X;

            {
                linecenter.Y = random.NextFloat();
                particleOrigin.Y += (linecenter.Y * 2 - 1) * emitter.PositionVariance.Y;
            }
            particleOrigin.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part of transform is used, so Position is an offset from EmitPosition
            // and RenderPosition is their sum.
            particle->Position.X = transform.A * particleOrigin.X + transform.B * particleOrigin.Y;
            particle->Position.Y = transform.C * particleOrigin.X + transform.D * particleOrigin.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1.0f - random.NextFloat() *  2;
            // The degree angle is converted, turned by the same matrix, and scaled by the jittered
            // speed to form the velocity.
            CosSin(ToRadians(emitter.Angle + (emitter.AngleVariance * v)), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            v = 1.0f - random.NextFloat() *  2;
            float speed = emitter.Speed + emitter.SpeedVariance * v;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            {
                v = 1.0f - random.NextFloat() * 2;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;
            }

            {
                v = 1.0f - random.NextFloat() * 2;
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            }

            {
                v = 1.0f - random.NextFloat() * 2;
                // Rotation starts at keyframe 0's value plus jitter, like alpha and size, and
                // NextKeyFrame blends from it.
                particle->Rotate = layer.KeyFrames[0].Rotate + (layer.KeyFrames[0].RotateVariance * v);
            }
        }

        /// <summary>
        /// Update the emitter
        /// </summary>
        /// <param name="layer">Target Emitter</param>
        /// <param name="random">Random Number Provider</param>
        /// <param name="origin">Origin of Emitter Scope</param>
        /// <param name="transform">Transform Matrix</param>
        /// <param name="scale">Instruction Scale</param>
        /// <param name="frameTime">Delta Time</param>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,  in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds become seconds: a 33 ms frame gives deltaTime 0.033.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1 / deltaTime;
            layer.ElapsedTime += deltaTime;
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle1441800* particles = (Particle1441800*)buffer;
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Gravity scaled once here is shared by every StepParticle call in this frame.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                {
                    //update particles
                    for (int i = 0; i < layer.ParticlesCount; i++)
                    {
                        if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                        {
                            StepParticle(in layer.PhysicsEnvironment, context, &particles[i], deltaTime);
                        }
                        else
                        {
                            // Once past the target keyframe, a particle with nowhere to go is
                            // overwritten by the last live record, keeping live particles packed
                            // at the front.
                            if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                            {
                                layer.ParticlesCount--;
                                particles[i] = particles[layer.ParticlesCount];
                            }
                            else
                            {
                                // Taking back deltaTime avoids counting it twice when the retry
                                // adds it again.
                                particles[i].ElapsedTime -= deltaTime;
                            }
                            // The slot is retried, now holding the moved particle or this one
                            // aimed at a new keyframe.
                            i--;//reprocess new particle
                        }
                    }
                }

                //emit new particles
                {
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                    EmitterContext[] contexts = layer.EmitterContexts;
                    uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    // The smaller of ParticleLimit and Capacity bounds emission so writes stay
                    // inside the buffer.
                    if (limit > layer.Capacity) limit = layer.Capacity;
                    ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;
                    // EmissionRate serves as the seconds per particle; EmitCount carries the
                    // remainder between frames.
                    float exterval = emitter.EmissionRate;
                    if (exterval > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref contexts[i];
                            float etime = emitterContext.ElapsedTime += deltaTime;
                            // A context that failed its probability roll never emits over time.
                            if (etime < 0) continue;
                            // Duration -1 means emit forever; otherwise emission stops after
                            // Duration seconds of context age.
                            if (emitter.Duration == -1 || etime <= emitter.Duration)
                            {
                                // A start and end share of the context's LifeTime limits when it
                                // may emit; outside that window EmitCount is kept.
                                if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                                {
                                    float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                    float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                    if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                    {
                                        continue;
                                    }
                                }
                                // Example: exterval 0.02, carried 0.015 and deltaTime 0.033 give v
                                // 0.048, two births with leftovers 0.028 and 0.008, and a stored
                                // 0.008.
                                var v = (emitterContext.EmitCount + deltaTime);
                                while (v >= exterval && layer.ParticlesCount < limit)
                                {
                                    v -= exterval;
                                    // The new record sits just past the live ones; v ×
                                    // invDeltaTime places its emit point within the frame.
                                    InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, v * invDeltaTime);
                                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                    // The new particle is aged by its leftover time. If that passes
                                    // a keyframe, it moves on to its next keyframe as a live
                                    // particle does, and it is not counted only when NextKeyFrame
                                    // ends it.
                                    bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, v);
                                    while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                        kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                    if (kept)
                                    {
                                        // Stepping by v gives the particle its motion since birth;
                                        // the count rises only for kept particles, so other slots
                                        // are reused.
                                        StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, v);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // If the limit halted emission, whole intervals are discarded so
                                // no burst follows when space returns.
                                if (v >= exterval)
                                {
                                    v %= exterval;
                                }
                                emitterContext.EmitCount = v;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update Particle by LifeTime
        /// </summary>
        /// <param name="particle">update target</param>
        /// <param name="keyFrames">keyframe</param>
        /// <param name="timeInSeconds">Delta time</param>
        /// <returns>Is in life-time boundary?</returns>
        protected unsafe bool ProcessLifeTime(Particle1441800* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // The segment lasts until the age reaches the target keyframe's StartTimePercent ×
            // LifeTime.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Trasform PhysicParamters to Puppet Scope
        /// </summary>
        /// <param name="environment">Original Values</param>
        /// <param name="scale">Puppet Scale</param>
        /// <param name="context">Target Outout</param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is multiplied by scale so it matches the puppet's scale.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Update Particle Position
        /// </summary>
        /// <param name="physicsEnvironment">physics Environment</param>
        /// <param name="context">Optical Context Data</param>
        /// <param name="particle">update target</param>
        /// <param name="timeInSeconds">Delta time</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441800* particle, float timeInSeconds)
        {
            // Alpha, size and, further down, rotation move linearly at the rates NextKeyFrame
            // chose.
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            Vector2D force = Vector2D.Zero;
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            // Gravity alters velocity before velocity moves position.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
        }

        /// <summary>
        /// Update Particle to next keyframe
        /// </summary>
        /// <param name="random">Random Number Provider</param>
        /// <param name="emitter">Emitter</param>
        /// <param name="keyframes">KeyFrames</param>
        /// <param name="particle">update target</param>
        /// <returns>Is successly?</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441800* particle)
        {
            // Without Loopback, or with no lifetime, the particle dies at the last keyframe; with
            // it, the particle restarts from keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                // Looping keeps the current alpha, size and rotation; the next segment starts from
                // them.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left decides which channels animate; unflagged channels get rate
            // 0.
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float invTime, var, end;
            ref KeyFrame2 nkeyframe = ref keyframes[particle->KeyFrameIndex];
            // Seconds left until the target keyframe start, inverted; e.g. rotating from 0 to 90
            // with 0.5 s left gives 180 per second.
            invTime = 1 / (nkeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var = 1.0f - random.NextFloat() * 2;
                end = nkeyframe.Color.A;
                particle->DeltaColorA = ((end + nkeyframe.ColorVariance.A * var) - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = ((nkeyframe.Size.X + nkeyframe.SizeVariance.X * var) - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var = 1.0f - random.NextFloat() * 2;
                particle->DeltaRotate = ((nkeyframe.Rotate + nkeyframe.RotateVariance * var) - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            return true;
        }
    }
}
