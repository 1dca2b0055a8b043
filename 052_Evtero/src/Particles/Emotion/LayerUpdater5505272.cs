/*
 * Advances a keyframed particle layer whose Particle5505096 records, packed in the ParticlesData
 * byte buffer, move under their own velocity, radial and tangential acceleration and gravity.
 * Meanwhile SizeX, Rotate and Frame change between keyframes. Update ages each live particle,
 * moving it to its next keyframe or dropping it by copying the last record into its slot. It then
 * lets emitter contexts spawn particles at a fixed time interval, up to the particle limit.
 * TransformPhysicsParameters must fill the shared physics context before any StepParticle call,
 * because each step reads gravity from it.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Variation description: Direction, Position, Rotate, Size
    /// </summary>
    public class LayerUpdater5505272 : LayerUpdater
    {
        public unsafe override int ParticleSize
        {
            get { return sizeof(Particle5505096); }
        }

        /// <summary>
        /// Sets up a record at spawn: lifetime, emit position, offset, velocity, per-particle
        /// accelerations and keyframe-0 SizeX, Rotate and Frame. NextKeyFrame then adds the deltas.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5505096* particle, float delta)
        {
            //Life time calculation
            ref Emitter emitter = ref layer.Emitter;
            float randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            //Position calculation
            Vector2D variance = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D emitterPosition);
            Vector2D.Multiply(in emitterPosition, delta, out emitterPosition);
            Vector2D.Add(in emitterContext.Position, in emitterPosition, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D p);
            variance.X = random.NextFloat();
            p.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;
            variance.Y = random.NextFloat();
            p.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = (transform.A * p.X + transform.B * p.Y);
            particle->Position.Y = (transform.C * p.X + transform.D * p.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // should be in base
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // should be in base

            //Another calculation. Generate emitter angle. https://prog.world/emissions-of-particles-recipe/
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            // The emission angle is Angle plus up to plus or minus AngleVariance, in degrees since
            // it goes through ToRadians. Its (cos, sin) vector is turned by the transform's 2x2
            // part, so Angle 90 with no variance gives (0, 1) before the transform.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomVariance), out float cos, out float sin);
            particle->Direction.X = (transform.A * cos + transform.B * sin);
            particle->Direction.Y = (transform.C * cos + transform.D * sin);

            //Another calculation
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            // Scaling the turned direction by Speed plus or minus SpeedVariance makes Direction a
            // velocity. StepParticle changes it by the accelerations and adds it to Position.
            float direction = emitter.Speed + emitter.SpeedVariance * randomVariance;
            particle->Direction.X *= direction;
            particle->Direction.Y *= direction;

            //Another calculation
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            // RadialAccel and TangentialAccel are fixed per particle at spawn. StepParticle
            // applies them along and across the particle's offset from EmitPosition.
            particle->RadialAccel = (emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance);

            //Another calculation
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;

            //Another calculation - keyframe part
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;

            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->Rotate = layer.KeyFrames[0].Rotate;
            particle->Rotate += layer.KeyFrames[0].RotateVariance * randomVariance;

            //Another calculation - keyframe part
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            // Frame starts at keyframe 0's Frame plus variance, and FrameSpeed at the emitter's
            // rate. StepParticle adds FrameSpeed per second until NextKeyFrame replaces it.
            particle->Frame = layer.KeyFrames[0].Frame;
            particle->Frame += layer.KeyFrames[0].FrameVariance * randomVariance;

            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
        }

        /// <inheritdoc />
        public unsafe override void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaSeconds = frameTime * 0.001f;
            float period = 1.0f / deltaSeconds;
            layer.ElapsedTime += deltaSeconds;
            fixed (byte* pData = layer.ParticlesData)
            {
                Particle5505096* particles = (Particle5505096*)pData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity has to be in physicsContext before the aging loop, since every
                // StepParticle call below, for old and new particles alike, reads
                // context->Gravity.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int k = 0; k < layer.ParticlesCount; k++)
                {
                    //Step: check timeout
                    if (ProcessLifeTime(&particles[k], layer.KeyFrames, deltaSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[k], deltaSeconds);
                    }
                    else
                    {
                        // Past its target keyframe, the particle either moves on to the next one
                        // or, when NextKeyFrame returns false, is removed by copying the last live
                        // record into its slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[k]))
                        {
                            layer.ParticlesCount--;
                            particles[k] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking off deltaSeconds cancels the amount the retry adds again. The
                            // step back through k makes the loop process this slot once more,
                            // possibly crossing further keyframes.
                            particles[k].ElapsedTime -= deltaSeconds;
                        }
                        k--;
                    }
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] contexts = layer.EmitterContexts;
                uint totalParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (totalParticleLimit > layer.Capacity)
                {
                    totalParticleLimit = (uint)layer.Capacity;
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int k = 0; k < layer.EmittersCount; k++)
                    {
                        ref EmitterContext context = ref contexts[k];
                        float time = (context.ElapsedTime += deltaSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;
                        if (environment.Duration == -1.0f || time <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1.0f)
                            {
                                float lifeTimeMin = environment.StartEmitTimePercent * context.LifeTime;
                                float lifeTimeMax = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < lifeTimeMin || context.ElapsedTime > lifeTimeMax)
                                {
                                    continue;
                                }
                            }
                            // EmitCount is carried time in seconds. With a rate of 0.05, 0.03
                            // carried and a 0.04 s frame, 0.07 is available, so one particle
                            // spawns and 0.02 is carried on.
                            float lastLoopTime = context.EmitCount + deltaSeconds;
                            while (lastLoopTime >= emissionRate &&
                                layer.ParticlesCount < totalParticleLimit)
                            {
                                lastLoopTime -= emissionRate;
                                Particle5505096* particle = &particles[layer.ParticlesCount];
                                InitParticle(random, layer, ref context, in origin, in transform, particle, lastLoopTime * period);
                                // NextKeyFrame aims the record at keyframe 1 with its deltas and a
                                // FrameSpeed. Its result goes unchecked because the loop below
                                // settles whether the record is kept.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);
                                // The particle is advanced by its age within the frame. If that
                                // passes a keyframe, it moves on to its next keyframe as a live
                                // particle does, and the slot is not committed only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle, layer.KeyFrames, lastLoopTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
                                    kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particle, lastLoopTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Only when the particle limit ended the loop can the carry still be
                            // one interval or more. The modulo cuts it down so the backlog does
                            // not spawn in a burst later.
                            if (lastLoopTime >= emissionRate)
                            {
                                lastLoopTime %= emissionRate;
                            }
                            context.EmitCount = lastLoopTime;
                        }
                    }
                }
            }
        }

        //--FUNCTION KEYFRAME--
        protected unsafe bool ProcessLifeTime(Particle5505096* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // The threshold is the target keyframe's StartTimePercent times this particle's
            // LifeTime, so 0.75 of 2 s ends the segment at an age of 1.5 s.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        //--FUNCTION MAIN--
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // context->Gravity is environment.Gravity combined with scale through
            // Vector2D.Multiply. StepParticle uses this value and never reads
            // physicsEnvironment.Gravity itself.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5505096* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotate moves linearly by the DeltaRotate that NextKeyFrame set for the current
            // segment.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances by FrameSpeed per second, with no wrap or clamp here.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            //Step: Update particle vector data
            Vector2D accel = Vector2D.Zero;
            Vector2D radial = default;
            // Radial and tangential acceleration need the direction of the particle's offset, so
            // they are skipped when the offset is exactly zero, leaving only gravity.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                // (radial.Y, -radial.X) is perpendicular to the radial direction, so tangential
                // acceleration pushes across the offset rather than along it.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            // Velocity is updated before position, so the new Direction moves the particle. For
            // example, Direction (0, 10), gravity (0, -10) and a 0.1 s step give Direction (0, 9)
            // and a move of 0.9 on Y.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // should be in base
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // should be in base
        }

        /// <summary>
        /// Sets up the segment to the next keyframe: per-second deltas for flagged SizeX and
        /// Rotate, and a FrameSpeed in every case. Returns false only when the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5505096* particle)
        {
            // At the last keyframe the particle dies unless Loopback restarts it from keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                //reset in auto mode
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            //calc deltas
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // Flags are read from the keyframe being left and choose what changes on the coming
            // segment. Values are not reset on Loopback, so a looped particle moves from its
            // current values toward keyframe 1.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            float invDelta, randomVariance;
            // invDelta is one over the time to the new keyframe, so multiplying a remaining change
            // by it gives a per-second rate.
            ref KeyFrame2 updatedKeyFrame = ref keyframes[particle->KeyFrameIndex];
            /*  between actual and over actual time */
            invDelta = 1.0f / (updatedKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //sizeX
            if ((updateFlags & ParticlesFlags.SizeX) != 0) /*used*/
            {
                randomVariance = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeX = ((updatedKeyFrame.Size.X + updatedKeyFrame.SizeVariance.X * randomVariance - particle->SizeX) * invDelta);
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            //rotate
            if ((updateFlags & ParticlesFlags.Rotate) != 0) /*used*/
            {
                randomVariance = (1.0f - random.NextFloat() * 2.0f);
                // DeltaRotate is the remaining change in Rotate over the seconds to the new
                // keyframe, so going from 0 to 90 over 0.5 s gives 180 per second.
                particle->DeltaRotate = ((updatedKeyFrame.Rotate + updatedKeyFrame.RotateVariance * randomVariance - particle->Rotate) * invDelta);
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            //frames
            randomVariance = (1.0f - random.NextFloat() * 2.0f);
            // The random value for frames is drawn before this check, so one draw is used whether
            // or not Frame is flagged.
            if ((updateFlags & ParticlesFlags.Frame) != 0) /*used*/
            {
                // With Frame flagged, FrameSpeed is set like the other deltas so that Frame
                // reaches the new keyframe's Frame, with variance, at its start time.
                particle->FrameSpeed = ((updatedKeyFrame.Frame + updatedKeyFrame.FrameVariance * randomVariance - particle->Frame) * invDelta);
            }
            else
            {
                // Without the flag, FrameSpeed is rolled again from the emitter's FrameSpeed and
                // FrameSpeedVariance, so the frame keeps advancing at a fresh rate instead of
                // stopping.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;
            }

            return true;
        }
    }
}
