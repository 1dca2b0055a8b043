/*
 * Runs one layer's particles for a frame, with alpha, width and rotation driven by keyframes. Each
 * particle also gets radial and tangential acceleration, measured from its emit point, on top of
 * gravity. Update ages live particles, advances or removes those that reach a keyframe boundary,
 * then spawns new particles per emitter context from built-up time. Particles are structs packed
 * at the front of the layer's pinned byte buffer. New particles go through InitParticle,
 * NextKeyFrame, ProcessLifeTime and StepParticle in that order, since each step reads what the
 * previous one wrote.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1442040 : LayerUpdater
    {
        /// <summary>
        /// This size sets the stride Update uses over layer.ParticlesData, which must hold Capacity
        /// particles of this struct.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1441864);

        /// <summary>
        /// delta is the share of this frame since the particle was due. It places EmitPosition
        /// between the emitter's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441864* particle, float delta)
        {
            Vector2D variance;
            Vector2D position;

            ref Emitter emitter = ref layer.Emitter;

            // A 1 - 2 * NextFloat factor spreads each base value symmetrically by its variance,
            // covering -1 to 1 when NextFloat returns values from 0 to 1.
            float nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * nextValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D temp = new Vector2D();
            // The emit point is interpolated: Position plus delta times (PrevPosition - Position).
            // A delta of 0.5 puts it halfway back along the emitter's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The offset starts from the emitter function's sample and then gets per-axis jitter
            // plus the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            variance.X = random.NextFloat();
            position.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            position.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The offset and the direction below go through the same 2x2 matrix. EmitPosition is
            // left as is, and RenderPosition is always EmitPosition plus Position.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The angle in degrees becomes a unit vector, which is transformed and then scaled by
            // speed to give a velocity per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * nextValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * nextValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential acceleration are fixed per particle at spawn. StepParticle
            // applies them along and across the particle's offset from its emit point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * nextValue;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The starting alpha, width and rotation come from keyframe 0 plus variance.
            // NextKeyFrame measures its rates from these values.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * nextValue;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is milliseconds. deltaTime is one over the frame length in seconds, so
            // leftover seconds times deltaTime is a frame fraction; a 20 ms frame gives deltaTime
            // 50.
            float timeInSeconds = frameTime * 0.001f;
            float deltaTime = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The pin keeps the particle pointers valid until the block ends.
            fixed (byte* pointer = layer.ParticlesData)
            {
                var particles = (Particle1441864*)pointer;

                // Scaled gravity is computed once into this stack context and shared by every
                // StepParticle call this frame.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still before its segment end is integrated over the whole frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle fills slot i and the count drops, keeping
                            // live particles contiguous without keeping their order.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // After a keyframe advance the frame time is removed again, so the
                            // revisit adds it exactly once and integrates with the fresh rates.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is examined again, whether it now holds the moved-in particle or
                        // the same particle in its next segment.
                        i--;
                    }
                }

                // Prepare runs once per frame, before InitParticle calls Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The limit is the lower of ParticleLimit and Capacity; a negative ParticleLimit
                // cast to uint is huge and so falls back to Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the time between spawns, not a count per second. Values at or
                // below zero mean nothing is emitted.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 removes the time limit. Otherwise a context emits only
                        // while its elapsed time is at most Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // Unless the window is the full 0 to 1, emission is limited to that
                            // span of the context's LifeTime. Frames outside the window leave
                            // EmitCount as it was.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startRatio = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endRatio = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startRatio || emitterContext.ElapsedTime > endRatio)
                                {
                                    continue;
                                }
                            }

                            // For example, EmitCount 0.004, a 0.02 s frame and rate 0.01 give
                            // count 0.024. Two particles spawn, with leftovers 0.014 and 0.004
                            // (delta 0.7 and 0.2), and 0.004 carries over.
                            float count = emitterContext.EmitCount + timeInSeconds;
                            while (count >= emissionRate && layer.ParticlesCount < limit)
                            {
                                count -= emissionRate;
                                // The leftover count is also the particle's age. Scaled by
                                // deltaTime it becomes the interpolation fraction for the emit
                                // point.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], count * deltaTime);
                                // This moves KeyFrameIndex from 0 to 1 and sets the rates toward
                                // keyframe 1.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, count);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Physics is applied only for the leftover age, so particles
                                    // due earlier in the frame have moved further.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], count);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit stopped the loop. The backlog
                            // drops below one interval so freed slots do not release a burst; for
                            // example, 0.035 at rate 0.01 becomes 0.005.
                            if (count >= emissionRate)
                            {
                                count %= emissionRate;
                            }
                            emitterContext.EmitCount = count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the particle's clock and returns true while it is before StartTimePercent times
        /// LifeTime of keyframe KeyFrameIndex, the end of the current segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1441864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the scale and stored in the context once per frame.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Keyframe rates move alpha, width and rotation linearly, and width is mirrored into
        /// RenderSizeX. Acceleration is added to velocity before velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441864* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D gravityAcceleration = Vector2D.Zero;

            Vector2D normalized = new Vector2D();
            // The radial direction is undefined at the emit point itself, so a particle with a
            // zero offset gets gravity only.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out normalized);
                // The tangent is the unit offset turned a quarter turn: offset (3,4) normalizes to
                // (0.6,0.8), giving tangent (0.8,-0.6). With RadialAccel 10 the radial part is
                // (6,8).
                Vector2D tangential = new Vector2D(normalized.Y, -normalized.X);
                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                gravityAcceleration.X = normalized.X + tangential.X;
                gravityAcceleration.Y = normalized.Y + tangential.Y;
            }

            gravityAcceleration.X += context->Gravity.X;
            gravityAcceleration.Y += context->Gravity.Y;


            particle->Direction.X += gravityAcceleration.X * timeInSeconds;
            particle->Direction.Y += gravityAcceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;


            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Starts the next segment. The leaving keyframe's flags choose the properties, and each
        /// rate is (target plus variance minus current) over the time left until the next keyframe
        /// starts. Returns false only when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441864* particle)
        {
            // Past the final segment the particle dies unless the emitter loops, which restarts
            // its keyframe index and clock. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            KeyFrame2 keyframe = keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float invTime;
            float next;
            float variance;

            KeyFrame2 nextKeyframe = keyframes[particle->KeyFrameIndex];
            // For example, the next keyframe at 0.25 of a 4 s lifetime starts at 1 s. With
            // ElapsedTime 0.5, invTime is 2, so size 10 heading to 20 grows at 20 per second.
            invTime = (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            invTime = 1.0f / invTime;

            // A clear flag zeroes that rate so the property holds steady. Only set flags draw a
            // random number, so the flags shape the random sequence.
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                variance = nextKeyframe.Color.A;
                particle->DeltaColorA = (variance + nextKeyframe.ColorVariance.A * next - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * next - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                // Rotation is interpolated linearly toward the target plus variance, with no
                // wrapping of the angle.
                particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * next - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
