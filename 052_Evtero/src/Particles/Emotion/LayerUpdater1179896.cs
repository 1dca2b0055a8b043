/*
 * Advances one particle layer by one frame for particles whose alpha and horizontal size change
 * across keyframes and which are pushed by radial, tangential and gravity acceleration. Update
 * ages every live particle in the layer's pinned byte buffer: ProcessLifeTime checks the keyframe
 * boundary, StepParticle integrates motion, and NextKeyFrame sets new per-second rates or ends the
 * particle. It then spawns particles per emitter context through InitParticle. Gravity is scaled
 * once per frame into a stack context that StepParticle reads for every particle.
 */
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Update Layer that Update Alpha, Size and Radial/Tangential Acceleration
    /// </summary>
    public unsafe class LayerUpdater1179896 : LayerUpdater
    {
        /// <summary>
        /// Get particle Size;
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                // Byte size of one particle record, matching the pointer type Update casts
                // ParticlesData to.
                return sizeof(Particle1179720);
            }
        }

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179720* particle, float delta)
        {
            // Sets up a new record with jittered values: lifetime, emit point, offset from the
            // emitter, launch velocity, radial and tangential acceleration, and keyframe 0 alpha
            // and size.
            Vector2D linecenter, particleOrigin;
            ref Emitter emitter = ref layer.Emitter;
            // 1 - 2 × NextFloat maps a draw of 0 to +1 and of 1 to -1, so every jittered value
            // lies within base ± variance; e.g. Speed 100, variance 20 and a draw of 0.75 give 100
            // - 10 = 90.
            float v = 1.0f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D temp = default;
            // The emit point is placed between the emitter's current and previous positions by
            // delta, the leftover time as a fraction of the frame, so a fast emitter leaves a
            // trail instead of clumps.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The base offset from the emitter function gets ± PositionVariance jitter per axis
            // and is shifted by the emitter's position relative to origin.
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

            // Only the linear 2×2 part of transform applies, so Position stays an offset from
            // EmitPosition; StepParticle's radial and tangential directions are measured from that
            // anchor.
            particle->Position.X = transform.A * particleOrigin.X + transform.B * particleOrigin.Y;
            particle->Position.Y = transform.C * particleOrigin.X + transform.D * particleOrigin.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1.0f - random.NextFloat() *  2;
            // Angle is in degrees; the direction goes through the same matrix as the offset and is
            // then scaled by the jittered speed.
            CosSin(ToRadians(emitter.Angle + (emitter.AngleVariance * v)), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            v = 1.0f - random.NextFloat() *  2;
            float speed = emitter.Speed + emitter.SpeedVariance * v;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            {
                v = 1.0f - random.NextFloat() * 2;
                // Each particle keeps its own radial and tangential acceleration, rolled once at
                // birth and used on every step.
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;
            }

            {
                v = 1.0f - random.NextFloat() * 2;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;
            }

            {
                v = 1.0f - random.NextFloat() * 2;
                // Alpha and size start at keyframe 0 plus jitter; NextKeyFrame blends from these
                // values.
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;
            }

            {
                v = 1.0f - random.NextFloat() * 2;
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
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
            // frameTime is in milliseconds; 20 ms becomes deltaTime 0.02 s and invDeltaTime 50.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1 / deltaTime;
            layer.ElapsedTime += deltaTime;
            fixed (byte* buffer = layer.ParticlesData)
            {
                Particle1179720* particles = (Particle1179720*)buffer;
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Scaled gravity is computed once here and read by every StepParticle call this
                // frame, both for live and new particles.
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
                            // The particle has passed its target keyframe. If it cannot go on, the
                            // last live record replaces it and the count drops, which keeps live
                            // particles packed at the front.
                            if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                            {
                                layer.ParticlesCount--;
                                particles[i] = particles[layer.ParticlesCount];
                            }
                            else
                            {
                                // The retry through ProcessLifeTime adds deltaTime again, so it is
                                // taken off first to count this frame's time once.
                                particles[i].ElapsedTime -= deltaTime;
                            }
                            // The same slot is rerun, now holding the moved particle or this one
                            // aimed at a new keyframe; several keyframes can pass in one frame.
                            i--;//reprocess new particle
                        }
                    }
                }

                //emit new particles
                {
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                    EmitterContext[] contexts = layer.EmitterContexts;
                    uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    // Emission stops at the smaller of ParticleLimit and Capacity, so new records
                    // always fit in the buffer.
                    if (limit > layer.Capacity) limit = layer.Capacity;
                    ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;
                    // EmissionRate is used as the interval in seconds between particles; EmitCount
                    // holds time not yet spent on a particle.
                    float exterval = emitter.EmissionRate;
                    if (exterval > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref contexts[i];
                            float etime = emitterContext.ElapsedTime += deltaTime;
                            // A context that failed its probability roll never emits over time.
                            if (etime < 0) continue;
                            // A Duration of -1 means no end; otherwise the context stops emitting
                            // once its age exceeds Duration.
                            if (emitter.Duration == -1 || etime <= emitter.Duration)
                            {
                                // Emission is confined to the share of the context's LifeTime
                                // between the start and end percents; outside it EmitCount stays
                                // unchanged.
                                if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                                {
                                    float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                    float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                    if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                    {
                                        continue;
                                    }
                                }
                                // Example: exterval 0.005, carried 0.002 and deltaTime 0.02 give v
                                // 0.022, so four particles are born with leftovers 0.017, 0.012,
                                // 0.007 and 0.002.
                                var v = (emitterContext.EmitCount + deltaTime);
                                while (v >= exterval && layer.ParticlesCount < limit)
                                {
                                    v -= exterval;
                                    // The record is written just past the live particles, and v ×
                                    // invDeltaTime gives its birth point within the frame.
                                    InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, v * invDeltaTime);
                                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                    // The particle is first aged by its time since birth. If that
                                    // time passes a keyframe, the particle moves on to its next
                                    // keyframe as a live particle does, and it is not counted only
                                    // when NextKeyFrame ends it.
                                    bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, v);
                                    while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                        kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                    if (kept)
                                    {
                                        // Stepping by v moves the particle through the time since
                                        // its birth; only kept particles raise the count, so a
                                        // rejected slot is written again.
                                        StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, v);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // When the limit cut emission short, only the fraction of an
                                // interval is carried, so later frames do not emit the backlog in
                                // a burst.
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
        protected unsafe bool ProcessLifeTime(Particle1179720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // The segment ends when the age reaches the target keyframe's StartTimePercent ×
            // LifeTime; e.g. 0.25 of 4 s is 1 s.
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
            // Gravity is multiplied by scale so acceleration follows the puppet's scaling.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Update Particle Position
        /// </summary>
        /// <param name="physicsEnvironment">physics Environment</param>
        /// <param name="context">Optical Context Data</param>
        /// <param name="particle">update target</param>
        /// <param name="timeInSeconds">Delta time</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179720* particle, float timeInSeconds)
        {
            // Alpha and size change linearly at the rates set by NextKeyFrame.
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            Vector2D force = Vector2D.Zero;
            Vector2D pos = default;
            // Radial and tangential pushes need a direction from the anchor, so they are skipped
            // when the particle sits exactly on it, where normalizing would fail.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out pos);
                // (pos.Y, -pos.X) is perpendicular to the radial unit vector. E.g. Position (3, 4)
                // gives radial (0.6, 0.8) and tangential (0.8, -0.6); RadialAccel 10 and
                // TangentialAccel 5 give a force of (10, 5) before gravity.
                Vector2D tangential = new Vector2D(pos.Y, -pos.X);
                pos.X *= particle->RadialAccel;
                pos.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = pos.X + tangential.X;
                force.Y = pos.Y + tangential.Y;
            }
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            // Velocity takes the force before position takes the velocity, so acceleration affects
            // motion in the same step.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Update Particle to next keyframe
        /// </summary>
        /// <param name="random">Random Number Provider</param>
        /// <param name="emitter">Emitter</param>
        /// <param name="keyframes">KeyFrames</param>
        /// <param name="particle">update target</param>
        /// <returns>Is successly?</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179720* particle)
        {
            // The last keyframe has no next one. Without Loopback, or with no lifetime, the
            // particle dies; with it, the particle restarts from keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                // A loopback keeps the current alpha and size, so the next segment blends from
                // them toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // Flags of the keyframe being left choose which channels animate; unflagged ones get
            // rate 0 and hold steady.
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float invTime, var, end;
            ref KeyFrame2 nkeyframe = ref keyframes[particle->KeyFrameIndex];
            // Rates are value gaps divided by the seconds left before the target keyframe; e.g.
            // alpha 1 to 0 with 0.5 s left gives -2 per second.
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

            return true;
        }
    }
}
