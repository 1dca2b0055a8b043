/*
 * Runs one frame of a keyframed 2D particle layer. Particles live as fixed-size structs in the
 * layer's byte buffer, and Update runs four steps in order: it ages and moves live particles, it
 * runs burst emission from each emitter context, and then it runs rate-based emission.
 * NextKeyFrame turns the gap to the next keyframe into per-second deltas that StepParticle then
 * integrates. The layer's birth layer holds one emitter context per living particle at the same
 * index, refreshed each frame. The death layer gets a new context wherever a particle's life ends.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater2119681535 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle slot. Update reinterprets ParticlesData as an array of
        /// this struct, so the buffer holds Capacity slots of this size.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5750856);
        
        /// <summary>
        /// Sets up a new particle from emitter settings and keyframe 0. delta places its origin on
        /// the segment from the context's current position back toward its previous one: 0 gives
        /// the current position and 1 gives the previous one.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle5750856* particle,
            float delta)
        {
            ref var emitter = ref layer.Emitter;

            // Turns NextFloat into a signed factor: 0 gives 1, 0.5 gives 0, and values near 1 give
            // nearly -1. For example, LifeTime 2, variance 0.5 and NextFloat 0.25 give s = 0.5 and
            // a lifetime of 2.25.
            float s = 1f - random.NextFloat() * 2f;

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * s;

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.25 the
            // particle starts a quarter of the way back along last frame's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var lerp_direction);
            Vector2D.Multiply(in lerp_direction, delta, out lerp_direction);
            Vector2D.Add(in emitterContext.Position, in lerp_direction, out (*particle).EmitPosition);
           
            // The shape offset plus a uniform jitter of ±PositionVariance and the emitter offset
            // relative to origin, then mapped through the 2x2 transform (A B / C D). It becomes
            // Position, the particle's offset from EmitPosition.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var ranpos);
            float rand_x = random.NextFloat();
            ranpos.X += (rand_x * 2 - 1) * emitter.PositionVariance.X;
            ranpos.X += emitter.EmitterPosition.X - origin.X;
            float rand_y = random.NextFloat();
            ranpos.Y += (rand_y * 2 - 1) * emitter.PositionVariance.Y;
            ranpos.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * ranpos.X + transform.B * ranpos.Y;
            (*particle).Position.Y = transform.C * ranpos.X + transform.D * ranpos.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The angle is in degrees and is turned into a unit vector, then transformed the same
            // way as the position offset.
            s = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * s), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // Scaling the unit direction by speed makes Direction the particle's velocity in units
            // per second.
            s = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * s;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            
            // Radial and tangential accelerations are fixed per particle here. StepParticle
            // applies them along and across the particle's offset from EmitPosition.
            s = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * s;

            s = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * s;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Each channel blends keyframe 0 with the emitter context's value by ColorInheritance
            // and then adds variance. Key R 1, context R 0 and inheritance 0.25 give 0.75 before
            // the variance.
            s = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * s;

            s = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * s;

            s = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * s;

            s = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * s;

            // Only the X size is set. RenderSizeX mirrors SizeX so that child contexts copy a
            // value that is already up to date.
            s = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * s;
            (*particle).RenderSizeX = (*particle).SizeX;
      
            s = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * s;

            // The sprite frame starts from keyframe 0. FrameSpeed may be replaced by NextKeyFrame,
            // which Update calls right after this method.
            s = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * s;

            s = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
        }

        /// <summary>
        /// frameTime is in milliseconds. scale multiplies gravity and wind, and origin and
        /// transform place new particles.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {      
            // For example, 16 ms gives dt 0.016 s and rdt 62.5. rdt turns a time inside the frame
            // into a fraction of the frame for InitParticle.
            float dt = frameTime * 0.001f;
            float rdt = (1 / dt);
            layer.ElapsedTime += dt;

            // Pins the byte buffer so the particle pointer stays valid for the whole update.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5750856*)data;

                // The birth layer holds one context per live particle that follows it. The death
                // layer receives a context when a particle ends.
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                // One scratch context per update holds gravity and wind already scaled for this
                // frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                {
                    // index-- and continue below re-run the same slot. This happens after a swap
                    // removal, so the moved particle is processed, or after a keyframe advance, so
                    // the particle is checked against its new keyframe.
                    for (int index = 0; index < layer.ParticlesCount; index++)
                    {
                        // True while the particle is still short of its next keyframe's start
                        // time. In that case it simply moves by dt.
                        if (ProcessLifeTime(&particles[index], layer.KeyFrames, dt))
                        {
                            StepParticle(layer.PhysicsEnvironment, context, &particles[index], dt);
                        }
                        else
                        {
                            // The keyframe boundary was reached. Either the particle heads for the
                            // next keyframe or, when NextKeyFrame returns false, its life ends.
                            if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[index]))
                            {
                                // The particle's birth context is removed at the same index as the
                                // particle itself.
                                birthLayer.RemoveEmitter(index);

                                {
                                    ref var subEmitterContext = ref deathLayer.AddEmitter();
                                    subEmitterContext.Position = particles[index].RenderPosition;
                                    subEmitterContext.PrevPosition = subEmitterContext.Position;
                                    subEmitterContext.Direction = particles[index].Direction;
                                    subEmitterContext.Color.R = particles[index].ColorR;
                                    subEmitterContext.Color.G = particles[index].ColorG;
                                    subEmitterContext.Color.B = particles[index].ColorB;
                                    subEmitterContext.Color.A = particles[index].ColorA;
                                    subEmitterContext.Size.X = particles[index].RenderSizeX;
                                    // The death context starts with a full InitialParticleCount
                                    // burst at the particle's final position, direction, colour
                                    // and size.
                                    subEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                                    subEmitterContext.EmitCount = 0;
                                    // The particle's lifetime becomes the context's lifetime,
                                    // which the start and end emit window scales against.
                                    subEmitterContext.LifeTime = particles[index].LifeTime;
                                    // float.MinValue acts as a never-reached elapsed time. A
                                    // failed EmitProbability roll therefore leaves this emitter
                                    // below zero, so the rate loop skips it, while it still
                                    // counts as a context.
                                    subEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                }
                         
                                // Swap removal: the last particle moves into this slot, which the
                                // re-run then processes.
                                layer.ParticlesCount--;
                                particles[index] = particles[layer.ParticlesCount];
                            }
                            else
                            {
                                // Undoes this frame's dt so that the re-run of ProcessLifeTime
                                // adds it back exactly once.
                                particles[index].ElapsedTime -= dt;
                            }
                            // Decrementing here with the for loop's increment keeps index
                            // unchanged for the next pass.
                            index--;
                            continue;
                        }

                        {ref var emitterContext = ref birthLayer.EmitterContexts[index];
                        // Shifting Position into PrevPosition gives child emitters the segment
                        // this particle moved along this frame, for their in-between placement.
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Position = particles[index].RenderPosition;
                        emitterContext.Direction = particles[index].Direction;
                        emitterContext.Color.R = particles[index].ColorR;
                        emitterContext.Color.G = particles[index].ColorG;
                        emitterContext.Color.B = particles[index].ColorB;
                        emitterContext.Color.A = particles[index].ColorA;
                        emitterContext.Size.X = particles[index].RenderSizeX;}
                    }
                }

                // Called once before any Emit call in this frame's emission.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The smaller of ParticleLimit and Capacity. A negative ParticleLimit becomes a
                // huge uint and is therefore capped at Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                // Burst pass: each context spends its EmitParticleCount one particle at a time.
                // Whatever the limit blocks stays for a later frame.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref var emitterContext = ref emitterContexts[emitterIndex];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        // delta 0 spawns at the context's current position. The particle is then
                        // given its first keyframe target and its own birth context.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        ref var subEmitterContext = ref birthLayer.AddEmitter();
                        subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        subEmitterContext.PrevPosition = subEmitterContext.Position;
                        subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        subEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        subEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        subEmitterContext.EmitCount = 0;
                        subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // The birth context for the new particle is appended, so it sits at the
                        // particle's index once ParticlesCount++ runs.
                        subEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds between particles, and 0 or less turns rate
                // emission off.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emitterContexts[emitterIndex];

                        float nextElapsedTime;
                        // The tuple below advances ElapsedTime by dt in place and keeps the old
                        // value in nextElapsedTime.
                        ref float currentElapsedTime = ref emitterContext.ElapsedTime;
                        (currentElapsedTime, nextElapsedTime) = (nextElapsedTime = currentElapsedTime + dt, currentElapsedTime);
                        // A context that failed its probability roll never emits over time.
                        if (currentElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        // Otherwise it stops once its age passes Duration.
                        if (emitterEnvironment.Duration == -1f || currentElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check runs only when it is narrower than the default 0 to
                            // 1. Start 0.2, End 0.8 and LifeTime 5 allow emission only from 1 s to
                            // 4 s of age.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries leftover time between frames. With rate 0.01, a
                            // carry of 0.004 and dt 0.016, elapsedTime is 0.02. Two particles
                            // follow, born 0.01 s and 0 s before the frame's end.
                            float elapsedTime = emitterContext.EmitCount + dt;
                            while (elapsedTime >= emissionRate && layer.ParticlesCount < limit)
                            {
                                elapsedTime -= emissionRate;

                                // elapsedTime * rdt is how far back in the frame this particle was
                                // born, as a fraction of the frame, so it starts back along the
                                // context's path.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], (elapsedTime) * rdt);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by the time it has already existed this
                                // frame. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref var subEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before the catch-up step, so the child
                                    // context's segment covers that step.
                                    subEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // Moves the particle by the time it has already existed this
                                    // frame, so particles born earlier in the frame are further
                                    // along.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], elapsedTime);

                                    subEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    subEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    subEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    subEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    subEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    subEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    subEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    subEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Storing elapsedTime - dt means that adding dt in a rate loop
                                    // brings the child's accumulator back to the time this
                                    // particle has lived.
                                    subEmitterContext.EmitCount = elapsedTime - dt;
                                    subEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    subEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // elapsedTime stays at or above the rate only when the limit stopped
                            // the loop. The modulo drops whole periods so the backlog cannot grow:
                            // 0.035 with rate 0.01 becomes 0.005.
                            if (elapsedTime >= emissionRate)
                            {
                                elapsedTime %= emissionRate;
                            }

                            emitterContext.EmitCount = elapsedTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age. KeyFrameIndex already points at the keyframe being
        /// approached, so the result is true until age reaches its StartTimePercent * LifeTime. For
        /// example, 0.5 * 2 s gives a boundary at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale once per update, and StepParticle reads them
        /// through the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit integration step of timeInSeconds. Keyframe deltas change colour, size,
        /// rotation and frame, then acceleration updates velocity and velocity updates the offset
        /// from EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Sums this step's acceleration.
            var a2 = Vector2D.Zero;

            // Radial and tangential acceleration need a direction from EmitPosition, so a particle
            // sitting exactly on it gets none.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                var tmpp = particle->Position;
                Vector2D.Normalize(in tmpp, out var tmp);
                // (y, -x) is the normalized offset turned by a right angle, which gives the
                // tangential direction.
                var tmp2 = new Vector2D(tmp.Y, -tmp.X);
                tmp.X *= particle->RadialAccel;
                tmp.Y *= particle->RadialAccel;
                tmp2.X *= particle->TangentialAccel;
                tmp2.Y *= particle->TangentialAccel;
                a2.X = tmp.X + tmp2.X;
                a2.Y = tmp.Y + tmp2.Y;
            }

            a2.X += context->Gravity.X;
            a2.Y += context->Gravity.Y;

            // Pulls toward MagneticPoint in proportion to the particle's distance from it.
            a2.X += (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            a2.Y += (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            // Air resistance adds -Direction * AirResistance, so it grows with speed and points
            // against the motion.
            Vector2D.Multiply(particle->Direction, physicsEnvironment.AirResistance, out var tmpmultiplyv);
            Vector2D.Subtract(Vector2D.Zero, tmpmultiplyv, out var tmpaddv);
            Vector2D.Add(a2, tmpaddv, out a2);

            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Direction.X += a2.X * timeInSeconds;
            particle->Direction.Y += a2.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and does not change the stored velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position on every step, so the blend
            // and curve offsets below do not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of the particle's lifetime spent, times
            // BlendAlphaMultiplier.
            var alphaBlend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alphaBlend, out particle->RenderPosition);

            // Age as a fraction of lifetime picks a point on the cubic Bezier, which is added as
            // an offset.
            var delta_x = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, delta_x, out var delata_point);
            Vector2D.Add(particle->RenderPosition, delata_point, out particle->RenderPosition);
        }

        /// <summary>
        /// Sets the per-second deltas that carry the particle from its current values to the next
        /// keyframe. It returns false only when the life ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // When a particle reaches the last keyframe it either wraps to keyframe 0 with its age
            // reset to zero, or reports the end of its life. A particle with no lifetime ends even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than two keyframes there is no next keyframe to head for, so the
                // particle cannot wrap.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Restarting at keyframe 0 with age 0 lets the increment below target keyframe 1
                // again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change on the way to
            // the next one. Any property whose flag is off gets a zero delta.
            var _updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float rand;
            float t;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // l is 1 / time left until the next keyframe, so each delta reaches its target exactly
            // at that keyframe. For example, R 0 to 1 with 0.8 s left gives DeltaColorR 1.25 per
            // second.
            var l = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((_updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                t = nextKeyFrame.Color.R;
                particle->DeltaColorR = (t + nextKeyFrame.ColorVariance.R * rand - particle->ColorR) * l;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((_updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                t = nextKeyFrame.Color.G;
                particle->DeltaColorG = (t + nextKeyFrame.ColorVariance.G * rand - particle->ColorG) * l;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((_updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                t = nextKeyFrame.Color.B;
                particle->DeltaColorB = (t + nextKeyFrame.ColorVariance.B * rand - particle->ColorB) * l;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((_updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                t = nextKeyFrame.Color.A;
                particle->DeltaColorA = (t + nextKeyFrame.ColorVariance.A * rand - particle->ColorA) * l;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((_updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand - particle->SizeX) * l;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((_updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rand - particle->Rotate) * l;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances by the same amount either way.
            rand = 1f - random.NextFloat() * 2f;
            if ((_updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed is the rate that reaches the next keyframe's
                // frame on time. Otherwise it is a fresh emitter speed.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand - particle->Frame) * l;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
