/*
 * Steps one particle layer forward a frame, where each particle carries R and B color channels,
 * one size axis and a rotation besides its position and velocity. Update ages each live particle
 * with ProcessLifeTime and then moves it with StepParticle. When the particle reaches its
 * keyframe's start time, Update instead asks NextKeyFrame for new per-second rates, or drops the
 * particle. Next, per emitter context, it turns accumulated time into new particles that
 * InitParticle seeds from the layer's Emitter and keyframe 0. The particles live as packed structs
 * inside the ParticlesData byte array, and ParticlesCount marks how many leading slots are in use.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1392760 : LayerUpdater
    {
        /// <summary>
        /// Byte size of a slot; ParticlesData is walked at this stride, up to Capacity slots.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1392712);

        /// <summary>
        /// Seeds a new particle. delta is the leftover fraction of the frame and sets where along
        /// the context's move from PrevPosition to Position it spawns. Each property takes its
        /// random draw in a fixed sequence, so moving a step reshuffles the values.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle1392712* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;

            // NextFloat in 0..1 becomes an offset from 1 to -1; LifeTime 3, variance 1 and
            // NextFloat 0.75 give r = -0.5 and a lifetime of 2.5 s.
            float r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            //Calculate emitter render position
            Vector2D emitterTranslation = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (0,8),
            // PrevPosition (0,0) and delta 0.25, it is (0,6), a quarter of the way back along the
            // move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterTranslation);
            Vector2D.Multiply(in emitterTranslation, delta, out emitterTranslation);
            Vector2D.Add(in emitterContext.Position, in emitterTranslation, out (*particle).EmitPosition);

            //Call emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // Per-axis jitter of up to ±PositionVariance plus the emitter offset from origin,
            // still in local space before the matrix.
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
            // The emitter angle and its variance are given in degrees.
            float angle = Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r);

            float cos, sin;
            // The unit vector is turned by the same 2x2 matrix as the position; at Angle 0, cos 1
            // and sin 0 give Direction (A, C) before speed.
            Utils.MathHelper.CosSin(angle, out cos, out sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // Multiplying by speed turns Direction into a velocity in units per second.
            r = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * r;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // These accelerations act along and across the offset from EmitPosition in
            // StepParticle.
            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

            // R, B, size and rotation start from keyframe 0 plus variance, so KeyFrames must not
            // be empty.
            r = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * r;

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
            // Milliseconds to seconds: a frameTime of 20 gives 0.02 s and an invDeltaTime of 50.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float invDeltaTime = 1.0f / deltaTimeInSeconds; //Emitter can use this parameter

            // The layer clock, handed to the physics context.
            layer.ElapsedTime += deltaTimeInSeconds;

            // The buffer stays pinned while particlesPtr is used, and every particle access goes
            // through that pointer.
            fixed (byte* particlesPtrByte = layer.ParticlesData)
            {
                Particle1392712* particlesPtr = (Particle1392712*)particlesPtrByte;

                PhysicsEnvironmentContext* context1 = stackalloc PhysicsEnvironmentContext[1];
                (*context1).ElapsedTime = layer.ElapsedTime;
                // Empty body, so the context holds only the ElapsedTime set above.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context1);

                //Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Still before its keyframe's start time, so the particle just advances by the
                    // whole frame.
                    if (ProcessLifeTime(&particlesPtr[i], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context1, &particlesPtr[i], deltaTimeInSeconds);
                    }
                    else
                    {
                        // The keyframe time is reached: either new rates toward the next keyframe,
                        // or the particle is finished.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[i]))
                        {
                            // The final live particle fills slot i and the count shrinks, which
                            // keeps live slots contiguous but reorders them.
                            layer.ParticlesCount--;
                            particlesPtr[i] = particlesPtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Rolls back this frame's aging so the retry at slot i applies it once
                            // against the new keyframe.
                            particlesPtr[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        // Slot i is visited again, covering both the swapped-in particle and a
                        // particle that crossed a keyframe; several crossings can happen in one
                        // frame.
                        i--;
                    }
                }

                // One Prepare per Update, after live particles move and before the spawn loop
                // calls Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                //Update emitters
                EmitterContext[] emitters = layer.EmitterContexts;

                // Casting a negative ParticleLimit yields a large uint that this clamp brings down
                // to Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // Seconds between spawns; a value of zero or below disables spawning for all
                // contexts.
                if (emissionRate > 0)
                {
                    for (int l = 0; l < layer.EmittersCount; l++)
                    {
                        ref EmitterContext emitter = ref emitters[l];

                        float elapsedTime = emitter.ElapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // -1 means no end; any other Duration stops the context once its clock
                        // passes it.
                        if (emitterEnvironment.Duration != -1)
                        {
                            if (elapsedTime > emitterEnvironment.Duration)
                                continue; //Inactive emitter
                        }

                        // For the default 0..1 window nothing is tested; with context LifeTime 10
                        // and a window of 0.1 to 0.3, spawning happens only from 1 s to 3 s.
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

                        // Carry-over from the previous frame plus this frame; 0.004 + 0.02 = 0.024
                        // s available.
                        float dt = emitter.EmitCount + deltaTimeInSeconds;
                        
                        // With emissionRate 0.01 and dt 0.024, two particles spawn with leftovers
                        // 0.014 and 0.004, and 0.004 carries over.
                        while (dt >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            dt -= emissionRate;
                            // The slot at ParticlesCount is filled but counts as live only after
                            // the increment below.
                            InitParticle(random, layer, ref emitter, origin, transform, &particlesPtr[layer.ParticlesCount], dt * invDeltaTime);
                            // Rates toward keyframe 1 are set from age 0 before the leftover time
                            // is applied.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, dt);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particlesPtr[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particlesPtr[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Moving over the leftover time spreads the particles spawned in
                                // one frame apart.
                                StepParticle(layer.PhysicsEnvironment, context1, &particlesPtr[layer.ParticlesCount], dt);
                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the limit ended the loop early; the remainder is cut
                        // below one interval so no backlog builds up.
                        if (dt >= emissionRate)
                            dt %= emissionRate;
                        emitter.EmitCount = dt;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being approached; LifeTime 4 with StartTimePercent
        /// 0.25 keeps this true until age 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1392712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Adds the keyframe rates, then radial and tangential acceleration, changing velocity
        /// first and moving the position by the new velocity; physicsEnvironment and context go
        /// unread.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1392712* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            //Physics
            
            Vector2D acceleration = Vector2D.Zero;

            //Radial and Tangential
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                // At a zero offset from EmitPosition no direction exists, so the particle gets no
                // acceleration.
                Vector2D r = default;
                Vector2D.Normalize(in (*particle).Position, out r);

                // r rotated a quarter turn clockwise in y-up axes; r (1,0) gives w (0,-1).
                Vector2D w = new Vector2D(r.Y,-r.X);
                // A positive RadialAccel drives the particle outward from its emit point, and a
                // negative one draws it back.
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

        /// <summary>
        /// Sets per-second rates so each flagged channel lands on the next keyframe's value plus
        /// variance exactly at that keyframe's start. Which channels change is decided by the flags
        /// of the keyframe being left; the others get a rate of zero and stay fixed.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1392712* particle)
        {
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the final keyframe the particle is done unless Loopback is set, there are at
                // least two keyframes and LifeTime is positive; looping restarts it at keyframe 0
                // with age 0.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;
                else
                {
                    //Loopback
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0;
                }
            }

            ref KeyFrame2 curKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = curKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // One over the time left to the next keyframe; LifeTime 4, next StartTimePercent 0.5
            // and age 1.5 give 1 / 0.5 = 2.
            float invTimeDiff = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float rndVariance;
            float EndValue;

            // From R 0.0 toward 0.6 with that factor of 2, DeltaColorR = 1.2 per second, reaching
            // 0.6 after 0.5 s.
            if ((flags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;
            
                EndValue = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = ((EndValue + nextKeyFrame.ColorVariance.R * rndVariance) - (*particle).ColorR) * invTimeDiff;
            }
            else
                (*particle).DeltaColorR = 0;

            // The B channel follows the same scheme with its own random draw.
            if ((flags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                rndVariance = 1.0f - random.NextFloat() * 2.0f;
            
                EndValue = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = ((EndValue + nextKeyFrame.ColorVariance.B * rndVariance) - (*particle).ColorB) * invTimeDiff;
            }
            else
                (*particle).DeltaColorB = 0;
            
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

            // True means the particle goes on with new rates; Update keeps or removes it based on
            // this.
            return true;
        }
    }
}
