/*
 * Advances one particle layer by a frame, with Particle1540168 structs kept in the layer's byte
 * buffer. ColorG, ColorB, ColorA, SizeX and Rotate move toward each next keyframe by per-second
 * deltas, and each particle also has its own radial and tangential acceleration and is pulled by
 * the environment's gravity. Update ages live particles with ProcessLifeTime, lets NextKeyFrame
 * open a new segment or end them, and moves survivors with StepParticle. It then emits from each
 * active emitter context through InitParticle, NextKeyFrame and a partial StepParticle. Gravity is
 * scaled once per call into a stack context that every StepParticle call of that frame reads.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1540344 : LayerUpdater
    {
        /// <summary>
        /// Update views ParticlesData as an array of this struct and writes up to Capacity entries,
        /// so the buffer must hold at least that many.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1540168);

        /// <summary>
        /// Rolls lifetime, placement, velocity, accelerations and the keyframe 0 values with
        /// variance; every Delta field is left to NextKeyFrame. delta, the share of the frame the
        /// particle has already lived, only places EmitPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle1540168* particle, float delta)
        {
            var position = new Vector2D(0f, 0f);
            Vector2D emitterPosition;
            ref var emitter = ref layer.Emitter;

            // A random fraction r becomes v = 1 - 2r, so r = 0.25 gives 0.5: LifeTime 2 with
            // variance 0.5 then yields 2.25 seconds.
            var v = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            particle->KeyFrameIndex = 0;

            particle->ElapsedTime = 0;

            Vector2D delta2;
            // EmitPosition moves from Position back toward PrevPosition by delta: Position (4, 6),
            // PrevPosition (0, 2) and delta 0.5 give (2, 4), spreading a frame's particles along
            // the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterPosition);

            // position only holds the random fraction; the shape offset is jittered by up to
            // PositionVariance per axis and shifted by the emitter's offset from origin.
            position.X = random.NextFloat();
            emitterPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;

            emitterPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitterPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;

            emitterPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is applied; Position is an offset from EmitPosition,
            // and that offset is what StepParticle uses as the radial direction.
            particle->Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
            particle->Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1f - random.NextFloat() * 2f;

            // Degrees become a unit vector, go through the same matrix and are scaled by speed, so
            // Direction is a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float x, out float y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            v = 1f - random.NextFloat() * 2f;

            var speed = emitter.Speed + emitter.SpeedVariance * v;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            v = 1f - random.NextFloat() * 2f;

            // These accelerations are not passed through the matrix; StepParticle applies them
            // along and across the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            v = 1f - random.NextFloat() * 2f;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            v = 1f - random.NextFloat() * 2f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            v = 1f - random.NextFloat() * 2f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v;

            v = 1f - random.NextFloat() * 2f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            v = 1f - random.NextFloat() * 2f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;

            v = 1f - random.NextFloat() * 2f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * v;
        }

        /// <summary>
        /// frameTime is in milliseconds: 20 ms gives 0.02 s, and invTimeInSeconds 50 later turns
        /// leftover emission seconds into a fraction of the frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* ptrParticles = layer.ParticlesData)
            {
                var particles = (Particle1540168*)ptrParticles;
                // The context lives only for this call; its Gravity, filled just below, is read by
                // every StepParticle call for live and new particles alike.
                var pPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                
                pPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pPhysicsEnvironmentContext);
                
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, pPhysicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // The last particle is copied into slot i and the count drops, so removal
                        // does not keep particle order.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The loop revisits this particle and ProcessLifeTime adds the frame
                            // time again; subtracting it here keeps the net advance to one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot i, which now holds either this particle in its new segment
                        // or the one moved from the end that has not been updated yet.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                var particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;

                ref var enviroment = ref layer.EmitterEnvironment;
                // The accumulator below subtracts this once per particle, so it acts as seconds
                // between emissions; zero or less turns emission off.
                var frequency = enviroment.EmissionRate;

                if (frequency > 0f)
                {
                    for (var emitter = 0; emitter < layer.EmittersCount; emitter++)
                    {
                        ref var emitterContext = ref emitters[emitter];

                        var duration = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (duration < 0)
                            continue;

                        if (enviroment.Duration != -1f && duration > enviroment.Duration)
                            continue;

                        // The window is a share of the context LifeTime; it is skipped for the
                        // full 0 to 1 range. Skipped contexts keep their EmitCount unchanged.
                        if (enviroment.StartEmitTimePercent != 0 || enviroment.EndEmitTimePercent != 1)
                        {
                            var startEmitTime = enviroment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = enviroment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // EmitCount carries unspent seconds: 0.015 carried plus a 0.02 frame with
                        // EmissionRate 0.01 emit three particles aged 0.025, 0.015 and 0.005
                        // seconds.
                        var emitTimeInSeconds = emitterContext.EmitCount + timeInSeconds;

                        while (emitTimeInSeconds >= frequency && layer.ParticlesCount < particlesLimit)
                        {
                            emitTimeInSeconds -= frequency;

                            InitParticle(random, layer, ref emitterContext, origin, transform,
                                &particles[layer.ParticlesCount], emitTimeInSeconds * invTimeInSeconds);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // When not kept, the count stays, so the next emission overwrites this
                            // slot.
                            if (kept)
                            {
                                StepParticle(
                                    layer.PhysicsEnvironment, pPhysicsEnvironmentContext,
                                    &particles[layer.ParticlesCount], emitTimeInSeconds
                                );

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit stopped the loop; the remainder drops
                        // the backlog below one interval so it cannot burst out later.
                        if (emitTimeInSeconds >= frequency)
                            emitTimeInSeconds %= frequency;

                        emitterContext.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Compares against the start time of the keyframe the particle heads toward: LifeTime 4
        /// and StartTimePercent 0.25 keep it true until 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1540168* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Gravity is multiplied by scale, so scaling the layer also scales how strongly
            // particles are pulled.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies each delta over the step, then updates velocity before position, so the new
        /// position already uses the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle1540168* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            var position = Vector2D.Zero;

            // Normalizing needs a nonzero offset, so a particle sitting on its emit point gets
            // only gravity. Example: offset (3, 4) gives direction (0.6, 0.8) and tangent (0.8,
            // -0.6); RadialAccel 10 and TangentialAccel 5 give acceleration (10, 5) before
            // gravity. Positive RadialAccel pushes away from EmitPosition.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(particle->Position, out var direction);
                var accelarationDirection = new Vector2D(direction.Y, -direction.X);

                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;

                accelarationDirection.X *= particle->TangentialAccel;
                accelarationDirection.Y *= particle->TangentialAccel;

                position.X = direction.X + accelarationDirection.X;
                position.Y = direction.Y + accelarationDirection.Y;
            }

            position.X += context->Gravity.X;
            position.Y += context->Gravity.Y;

            particle->Direction.X += position.X * timeInSeconds;
            particle->Direction.Y += position.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false at the last keyframe when looping is not allowed, which ends the particle.
        /// Otherwise each flagged value gets a delta that closes the gap to the next keyframe's
        /// value, with variance, by the time that keyframe starts.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle1540168* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime; the
                // particle restarts at keyframe 0 keeping its current values.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];

            // Flags from the keyframe being left decide which values change in the coming segment;
            // unflagged values get delta 0 and hold.
            var flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // Example: LifeTime 3, next StartTimePercent 0.5 and ElapsedTime 1 leave 0.5 s, so
            // invLifeTime is 2 and a ColorA going from 1 to 0 gets DeltaColorA -2 per second.
            var invLifeTime = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;
                var v2 = nextKeyframe.Color.G;

                particle->DeltaColorG = (v2 + nextKeyframe.ColorVariance.G * v - particle->ColorG) * invLifeTime;
            }
            else
                particle->DeltaColorG = 0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;
                var v2 = nextKeyframe.Color.B;

                particle->DeltaColorB = (v2 + nextKeyframe.ColorVariance.B * v - particle->ColorB) * invLifeTime;
            }
            else
                particle->DeltaColorB = 0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;
                var v2 = nextKeyframe.Color.A;

                particle->DeltaColorA = (v2 + nextKeyframe.ColorVariance.A * v - particle->ColorA) * invLifeTime;
            }
            else
                particle->DeltaColorA = 0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX =
                    (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * v - particle->SizeX) * invLifeTime;
            }
            else
                particle->DeltaSizeX = 0f;

            // As with the other values, the random draw happens only when the flag is set, so
            // flags change which random values later fields receive.
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate =
                    (nextKeyframe.Rotate + nextKeyframe.RotateVariance * v - particle->Rotate) * invLifeTime;
            }
            else
                particle->DeltaRotate = 0f;

            return true;
        }
    }
}
