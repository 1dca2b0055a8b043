/*
 * Runs one frame of a particle layer whose particles carry G and B color channels, one size axis
 * and a rotation, along with position and velocity. In the first pass, Update ages each live
 * particle through ProcessLifeTime and then either moves it through StepParticle or hands it to
 * NextKeyFrame for new rates. If NextKeyFrame reports the particle finished, Update swaps it out
 * of the live range. In the second pass it calls Prepare on the emitter function and, per emitter
 * context, spawns particles from accumulated time, seeding each with InitParticle. The
 * ParticlesData bytes are read directly as packed particle structs, with ParticlesCount giving how
 * many leading slots are live.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1409144 : LayerUpdater
    {
        /// <summary>
        /// Size of one particle struct, used as the stride through ParticlesData, which fills at
        /// most Capacity slots.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1409096);

        /// <summary>
        /// Builds a new particle in a free slot. delta, the leftover share of the frame, sets the
        /// spawn point on the context's path from PrevPosition to Position. The random draws follow
        /// a fixed sequence, so changing the order of steps changes every later value.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle1409096* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // Turns NextFloat 0..1 into an offset from 1 to -1; LifeTime 1, variance 0.2 and
            // NextFloat 0.5 give r = 0 and exactly 1 s.
            float r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            //Calculate emitter render position
            Vector2D emitterTranslation = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; Position (4,4),
            // PrevPosition (0,0) and delta 0.5 give (2,2), halfway back along this frame's move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterTranslation);
            Vector2D.Multiply(in emitterTranslation, delta, out emitterTranslation);
            Vector2D.Add(in emitterContext.Position, in emitterTranslation, out (*particle).EmitPosition);

            //Call emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // Jitter of up to ±PositionVariance on each axis, plus the emitter's offset from
            // origin, both in local space.
            float rndVariance = random.NextFloat();
            position.X += (rndVariance * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            rndVariance = random.NextFloat();
            position.Y += (rndVariance * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            //Transform particle position to world space
            (*particle).Position.X = (transform.A * position.X + transform.B * position.Y);
            (*particle).Position.Y = (transform.C * position.X + transform.D * position.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            r = 1.0f - random.NextFloat() * 2.0f;
            // Degrees, converted here before the sine and cosine are taken.
            float angle = Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r);

            float cos, sin;
            // The 2x2 matrix turns the direction as it did the position; for the identity matrix,
            // Direction is simply (cos, sin).
            Utils.MathHelper.CosSin(angle, out cos, out sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // Scaled by speed, Direction becomes the velocity that StepParticle integrates.
            r = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * r;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // StepParticle applies these per particle, radially and tangentially to the offset
            // from EmitPosition.
            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

            // G, B, size and rotation start at keyframe 0 plus variance, so KeyFrames needs at
            // least one keyframe.
            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * r;

            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * r;

            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * r;

            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;
        }

        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds; 10 gives 0.01 s and an invDeltaTime of 100.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float invDeltaTime = 1.0f / deltaTimeInSeconds; //Emitter can use this parameter

            // Accumulated layer time, copied into the physics context.
            layer.ElapsedTime += deltaTimeInSeconds;

            // Pinned so that particlesPtr stays valid; all particle reads and writes in this block
            // go through it.
            fixed (byte* particlesPtrByte = layer.ParticlesData)
            {
                Particle1409096* particlesPtr = (Particle1409096*)particlesPtrByte;

                PhysicsEnvironmentContext* context1 = stackalloc PhysicsEnvironmentContext[1];
                (*context1).ElapsedTime = layer.ElapsedTime;
                // The method body is empty, so only ElapsedTime is set in the context.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context1);

                //Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before its keyframe start, so the particle simply moves by the full
                    // frame.
                    if (ProcessLifeTime(&particlesPtr[i], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context1, &particlesPtr[i], deltaTimeInSeconds);
                    }
                    else
                    {
                        // The keyframe time is reached, and NextKeyFrame decides between new rates
                        // and ending the particle.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[i]))
                        {
                            // Removal copies the last live particle into slot i, keeping live
                            // slots contiguous at the cost of their order.
                            layer.ParticlesCount--;
                            particlesPtr[i] = particlesPtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracts the frame again so the retry at slot i ages the particle
                            // once against its new keyframe.
                            particlesPtr[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        // Revisits slot i for either the swapped-in particle or the same one with
                        // new rates; repeated keyframe crossings within a frame are handled here.
                        i--;
                    }
                }

                // Called once per Update, between moving live particles and the Emit calls below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                //Update emitters
                EmitterContext[] emitters = layer.EmitterContexts;

                // A negative ParticleLimit turns into a large uint when cast, and the clamp then
                // caps it at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // Interval in seconds between spawns; zero or negative stops spawning entirely.
                if (emissionRate > 0)
                {
                    for (int l = 0; l < layer.EmittersCount; l++)
                    {
                        ref EmitterContext emitter = ref emitters[l];

                        float elapsedTime = emitter.ElapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // Duration -1 means unlimited; otherwise a context stops once its clock
                        // passes Duration.
                        if (emitterEnvironment.Duration != -1)
                        {
                            if (elapsedTime > emitterEnvironment.Duration)
                                continue; //Inactive emitter
                        }

                        // Skipped for the 0..1 default; with context LifeTime 2 and a window of
                        // 0.5 to 1.0, spawning runs from 1 s to 2 s of the context clock.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;

                            if (emitter.ElapsedTime < startEmitTime ||
                                emitter.ElapsedTime > endEmitTime)
                            {
                                continue; //Inactive emitter
                            }
                        }

                        // Leftover from the last frame plus this one; 0.001 + 0.01 gives 0.011 s.
                        float dt = emitter.EmitCount + deltaTimeInSeconds;
                        
                        // With emissionRate 0.004 and dt 0.011, two particles spawn with leftovers
                        // 0.007 and 0.003, and the final 0.003 is saved.
                        while (dt >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            dt -= emissionRate;
                            // The free slot at ParticlesCount is written, but it joins the live
                            // range only at the increment below.
                            InitParticle(random, layer, ref emitter, origin, transform, &particlesPtr[layer.ParticlesCount], dt * invDeltaTime);
                            // Rates toward keyframe 1 are computed from age 0, before the leftover
                            // aging.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, dt);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The leftover-time step keeps particles spawned in the same frame
                                // from overlapping at their start.
                                StepParticle(layer.PhysicsEnvironment, context1, &particlesPtr[layer.ParticlesCount], dt);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the limit stopped spawning; trimming to under one
                        // interval prevents a burst once room opens up.
                        if (dt >= emissionRate)
                            dt %= emissionRate;
                        emitter.EmitCount = dt;
                    }
                }
            }
        }

        /// <summary>
        /// The index is that of the keyframe being approached; with LifeTime 5 and StartTimePercent
        /// 0.2, this is true until age 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1409096* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Adds keyframe rates, then acceleration from RadialAccel and TangentialAccel; velocity
        /// changes first and the new velocity moves the position, and neither physicsEnvironment
        /// nor context is used.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1409096* particle, float timeInSeconds)
        {
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            //Physics
            
            Vector2D acceleration = Vector2D.Zero;

            //Radial and Tangential
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                // With the offset from EmitPosition at exactly zero there is nothing to normalize,
                // so the particle gets no acceleration.
                Vector2D r = default;
                Vector2D.Normalize(in (*particle).Position, out r);

                // A clockwise quarter turn of r in y-up axes; r (0,1) gives w (1,0).
                Vector2D w = new Vector2D(r.Y,-r.X);
                // A positive RadialAccel pushes the particle outward from its emit point, and a
                // negative one pulls it in.
                r.X *= (*particle).RadialAccel;
                r.Y *= (*particle).RadialAccel;
                w.X *= (*particle).TangentialAccel;
                w.Y *= (*particle).TangentialAccel;

                acceleration.X = r.X + w.X;
                acceleration.Y = r.Y + w.Y;
            }

            //Integrator
            //v = v + a * dt
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            //x = x + v * dt
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
        }

        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1409096* particle)
        {
            // With fewer than two keyframes, or no lifetime, it ends even with Loopback, since the
            // index is incremented and read.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // On loopback the particle starts over at keyframe 0 with age 0, and the code
                // below then sets rates toward keyframe 1.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;
                else
                {
                    //Loopback
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0;
                }
            }

            // The flags of the keyframe being left decide which values change; unflagged values
            // get a rate of zero.
            ref KeyFrame2 curKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = curKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // One over the time remaining until the next keyframe; LifeTime 5, next
            // StartTimePercent 0.6 and age 1 give 1 / 2 = 0.5.
            float invTimeDiff = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float rndVariance;
            float EndValue;

            // G from 0.4 toward 0.0 at factor 0.5 gives DeltaColorG = -0.2 per second, which
            // reaches 0.0 after the remaining 2 s.
            if ((flags & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;
            
                EndValue = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = ((EndValue + nextKeyFrame.ColorVariance.G * rndVariance) - (*particle).ColorG) * invTimeDiff;
            }
            else
                (*particle).DeltaColorG = 0;
            
            // B is handled the same way with its own random draw, taken after the one for G.
            if ((flags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;
            
                EndValue = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = ((EndValue + nextKeyFrame.ColorVariance.B * rndVariance) - (*particle).ColorB) * invTimeDiff;
            }
            else
                (*particle).DeltaColorB = 0;
            
            // The size target includes the next keyframe's SizeVariance, drawn fresh at each
            // keyframe change.
            if ((flags & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;
                
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rndVariance) - (*particle).SizeX) * invTimeDiff;
            }
            else
                (*particle).DeltaSizeX = 0;

            if ((flags & ParticlesFlags.Rotate) == ParticlesFlags.Rotate)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;

                (*particle).DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rndVariance) - (*particle).Rotate) * invTimeDiff;
            }
            else
                (*particle).DeltaRotate = 0;

            // Returns true when the particle continues with new rates; Update and the spawn loop
            // both rely on this result.
            return true;
        }
    }
}
