/*
 * Advances one layer's particles each frame, keyframing alpha, width and rotation and also running
 * a sprite frame counter. Update ages every live particle, advances or drops those at a keyframe
 * boundary, then spawns new particles from each emitter context's built-up time. The frame counter
 * moves by FrameSpeed, which NextKeyFrame either aims at the next keyframe's frame or redraws from
 * the emitter. Particles are structs packed at the start of the pinned byte buffer, and only
 * ParticlesCount of them are live. A new particle needs InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle in that order.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater5636280 : LayerUpdater
    {
        /// <summary>
        /// Update strides layer.ParticlesData by this size for up to Capacity particles, so the
        /// buffer must be that large.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5636104);

        /// <summary>
        /// delta is the fraction of the frame since the particle was due. It sets how far back
        /// toward PrevPosition the emit point sits.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5636104* particle, float delta)
        {
            Vector2D variance;
            Vector2D position;

            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2 * NextFloat yields a symmetric factor, -1 to 1 when NextFloat returns values
            // from 0 to 1, that spreads each value by its variance.
            float nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * nextValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D temp = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.75 it lies
            // three quarters of the way back along the emitter's last step.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The emitter function gives the base offset. Per-axis jitter and the emitter position
            // relative to origin are added before the 2x2 transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            variance.X = random.NextFloat();
            position.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            position.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The same matrix later turns the direction. EmitPosition is untransformed, and
            // RenderPosition always equals EmitPosition plus Position.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The degree angle becomes a unit vector, which is transformed and then multiplied by
            // speed to give velocity per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * nextValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * nextValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // Alpha, width and rotation start from keyframe 0 plus variance, and NextKeyFrame
            // computes its rates from them.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * nextValue;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The frame starts from keyframe 0's frame plus variance. FrameSpeed starts from the
            // emitter and may be replaced once NextKeyFrame runs.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * nextValue;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds. deltaTime is the reciprocal of the frame in
            // seconds, so leftover seconds times deltaTime gives a frame fraction; a 25 ms frame
            // gives deltaTime 40.
            float timeInSeconds = frameTime * 0.001f;
            float deltaTime = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the pointers into the byte buffer valid for the duration of the block.
            fixed (byte* pointer = layer.ParticlesData)
            {
                var particles = (Particle5636104*)pointer;

                // The stack context carries gravity, scaled once, to every StepParticle call in
                // this frame.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still inside its segment is integrated for the full frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal copies the last live particle into slot i and shrinks the
                            // count, so the live range stays contiguous but unordered.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting the frame time undoes this pass's aging, so the revisit
                            // counts it once and steps with the new rates.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // The loop re-examines slot i, which holds either the moved particle or
                        // the same particle in its new segment.
                        i--;
                    }
                }

                // The emitter function is prepared once per frame, before any Emit call.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is min(ParticleLimit, Capacity); a negative ParticleLimit becomes huge
                // as a uint and so yields Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per spawn, counted down from EmitCount. Zero or a
                // negative value disables emission.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // -1 means unlimited Duration. Otherwise the context emits only while its
                        // elapsed time is within Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // A window other than the full 0 to 1 restricts emission to that part
                            // of the context's LifeTime. Skipped frames do not add to EmitCount.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startRatio = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endRatio = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startRatio || emitterContext.ElapsedTime > endRatio)
                                {
                                    continue;
                                }
                            }

                            // For example, EmitCount 0.001, a 0.025 s frame and rate 0.008 give
                            // count 0.026. Three spawns leave 0.018, 0.010 and 0.002 (delta 0.72,
                            // 0.4 and 0.08), and 0.002 is kept.
                            float count = emitterContext.EmitCount + timeInSeconds;
                            while (count >= emissionRate && layer.ParticlesCount < limit)
                            {
                                count -= emissionRate;
                                // The leftover count is both the particle's age and, times
                                // deltaTime, its interpolation fraction.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], count * deltaTime);
                                // The first call moves KeyFrameIndex to 1 and sets the rates
                                // toward keyframe 1.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                bool alive = true;
                                float age = count;
                                // The leftover age is applied only on the first check; later
                                // checks pass zero while keyframes advance. A particle that
                                // NextKeyFrame ends is not counted, so its slot is reused.
                                while (!ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, age))
                                {
                                    age = 0.0f;
                                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    {
                                        alive = false;
                                        break;
                                    }
                                }
                                if (alive)
                                {
                                    // The particle is integrated only for its leftover age, so
                                    // earlier-due particles end up further along.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], count);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit halted spawning. The backlog is
                            // cut to under one interval to prevent a later burst; for example,
                            // 0.03 at rate 0.008 becomes 0.006.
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
        /// Adds time to the particle's clock and reports whether it is before keyframe
        /// KeyFrameIndex's start time (StartTimePercent times LifeTime), which ends its segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5636104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the scale once per Update and held in the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the linear rates, mirrors width into RenderSizeX and advances the frame by
        /// FrameSpeed. Gravity is added to velocity before velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636104* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D gravityAcceleration = Vector2D.Zero;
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
        /// Begins the next segment. The flags of the keyframe being left pick the properties to
        /// animate, and each rate is (target plus variance minus current value) divided by the time
        /// until the next keyframe starts. Returns false only when the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636104* particle)
        {
            // At the final keyframe the particle dies unless the emitter loops back to keyframe
            // zero with its clock reset. A particle with no lifetime dies even with Loopback.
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
            // For example, the next keyframe at 0.75 of a 2 s lifetime starts at 1.5 s. With
            // ElapsedTime 1.0 the gap is 0.5 s and invTime is 2, so rotation from 0 to 90 turns at
            // 180 per second.
            invTime = (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            invTime = 1.0f / invTime;

            // With a flag clear the rate is zero and the value is held. Only set flags draw a
            // random number here, so they change later draws.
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
                particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * next - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }


            // This draw is taken before the flag test, so the frame step always uses exactly one
            // random value, whichever branch runs.
            next = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame exactly at the next keyframe's start.
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * next - particle->Frame) * invTime;
            }
            else
            {
                // Without the flag, FrameSpeed is redrawn from the emitter's speed and variance
                // for each new segment.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * next;
            }
            return true;
        }
    }
}
